/*
 * Splits text into the remainder outside delimiter pairs and the pieces found inside them, using a
 * lazy regex. The bracket-and-asterisk variant runs the bracket pass first and the asterisk pass
 * on what remains. CleanString normalizes text for comparison.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

public static class TextUtil
{
    public static List<string> ExtractTextBetween(string input, string start, string end)
    {
        // The lazy (.*?) pairs each start with the nearest end, and '.' does not cross line
        // breaks. When the same "*" is used for both, pairs go left to right: "*a* b *c*" yields a
        // and c.
        string pattern = Regex.Escape(start) + "(.*?)" + Regex.Escape(end);
        MatchCollection matches = Regex.Matches(input, pattern);
        List<string> lst = new List<string>();
        foreach (Match match in matches)
        {
            lst.Add(match.Groups[1].Value);
            // Replace removes every copy of the matched text: "Hi [x] yo [x]" leaves "Hi  yo ",
            // with "x" listed twice.
            input = input.Replace(match.Value, "");
        }
        lst.Insert(0, input);
        return lst;
    }

    public static List<string> ExtractTextBetweenParens(string input)
    {
        return ExtractTextBetween(input, "(", ")");
    }
    public static List<string> ExtractTextBetweenBrackets(string input)
    {
        return ExtractTextBetween(input, "[", "]");
    }

    public static List<string> ExtractTextBetweenAsterisks(string input)
    {
        return ExtractTextBetween(input, "*", "*");
    }

    //returns out list like:
    //[0]: main body of text (no brackets or asterisks)
    //[1-x]: actions (text extracted from inside brackets)
    //[x-end] actions (text extracted from inside asterisks)
    public static List<string> ExtractTextBetweenBracketsAndAsterisks(string input)
    {
        // Brackets go first, so asterisks inside brackets stay in the bracket content.
        List<string> bracketedText = ExtractTextBetweenBrackets(input);
        List<string> asteriskText = ExtractTextBetweenAsterisks(bracketedText[0]);

        List<string> combinedList = new List<string>();
        combinedList.Add(asteriskText[0]);
        bracketedText.RemoveAt(0);
        asteriskText.RemoveAt(0);

        combinedList.AddRange(bracketedText);
        combinedList.AddRange(asteriskText);

        return combinedList;
    }

    public static string CleanString(string str)
    {
        // For example, "Hello, World!" becomes "hello world"; other punctuation is kept.
        return str.ToLower().Replace(".", "").Replace(",", "").Replace("?", "").Replace("!", "").Trim();
    }
}
