/*
 * Provides keyword matchers and prompt rewriters for one character. Each CustomMatcher method
 * cleans the user input and only ever sets the shared BoolWrapper to true, so when nothing
 * matches, the caller's original value stands. Each Replacer method rewrites userInput.str in
 * place into a prompt, pulling the current time, a name or a location out of the original text.
 */
using UnityEngine;

public class AndiBehavior : BaseCharacterBehavior {
    public void CustomMatcherMireVioHologram(string userInput, BoolWrapper matchWrapper) {
        string cleanInput = TextUtil.CleanString(userInput);
        if (cleanInput.Contains("mirevio") && cleanInput.Contains("hologram")) {
            matchWrapper.val = true;
        }
    }

    public void CustomMatcherWeatherRain(string userInput, BoolWrapper matchWrapper) {
        string cleanInput = TextUtil.CleanString(userInput);
        // One of the trigger phrases must appear along with "rain". For example, "make it rain"
        // and "rain in the weather" match, but "rain" alone does not. These are plain substring
        // tests, so a word such as "rainbow" also counts.
        if (cleanInput.Contains("make it") || cleanInput.Contains("weather")) {
            if (cleanInput.Contains("rain")) {
                matchWrapper.val = true;
            }
        }
    }

    public void CustomMatcherWeatherSun(string userInput, BoolWrapper matchWrapper) {
        string cleanInput = TextUtil.CleanString(userInput);
        if (cleanInput.Contains("make it") || cleanInput.Contains("weather")) {
            // This uses the same substring rule as the rain matcher, so "sunny" or "sunday" also
            // satisfy the "sun" check.
            if (cleanInput.Contains("sun")) {
                matchWrapper.val = true;
            }
        }
    }

    public void ReplacerWhatTimeIsIt(StringWrapper userInput, StringWrapper response) {
        int currentHour = System.DateTime.Now.Hour;
        string amPm;
        // Converts to a 12-hour clock. Hour 15 becomes 3 with "pm", hour 12 drops to 0 and is then
        // shown as 12pm, and hour 0 becomes 12am.
        if (currentHour >= 12) {
            currentHour -= 12;
            amPm = "pm";
        }
        else {
            amPm = "am";
        }

        if (currentHour == 0) {
            currentHour = 12;
        }

        // The "00" format pads the minute, giving "9:05am" rather than "9:5am".
        userInput.str = string.Format("tell me that the time is {0}:{1}{2}", currentHour, System.DateTime.Now.Minute.ToString("00"), amPm);
    }

    public void ReplacerMyNameIs(StringWrapper userInput, StringWrapper response) {
        string oldInput = userInput.str;

        string name = "";
        if (oldInput.Contains("my name is ", System.StringComparison.OrdinalIgnoreCase)) { // "my name is" can appear anywhere in the string, in any case
            // The name is everything after the phrase up to the end of the input. For example,
            // "Hi, my name is Sam Lee" yields "Sam Lee".
            name = oldInput.Substring(oldInput.IndexOf("my name is ", System.StringComparison.OrdinalIgnoreCase) + "my name is ".Length);
        }
        else if (oldInput.Contains("please call me ", System.StringComparison.OrdinalIgnoreCase)) {
            name = oldInput.Substring(oldInput.IndexOf("please call me ", System.StringComparison.OrdinalIgnoreCase) + "please call me ".Length);
        }

        userInput.str = "generate a happy reaction to learning that you're now talking to somebody named " + name;
    }

    public void ReplacerUncleRobert(StringWrapper userInput, StringWrapper response) {
        // String.Replace here is case-sensitive, so only the all-lowercase form is rewritten.
        userInput.str = userInput.str.Replace("uncle robert", "uncle rabbit");
    }

    public void ReplacerWeather(StringWrapper userInput, StringWrapper response) {
        string[] prefixes = {"what's the weather in", "what is the weather in", "what's the forecast in", "what is the forecast in", "tell me the weather in" };

        string location = "";
        // Every prefix is tried, and a later match in the array overwrites an earlier one. In
        // "what's the weather in Paris or what's the forecast in Rome", the location ends up as
        // "Rome". With no match, the location stays empty.
        foreach (string s in prefixes) {
            if (userInput.str.Contains(s, System.StringComparison.OrdinalIgnoreCase)) {
                int startPoint = userInput.str.IndexOf(s, System.StringComparison.OrdinalIgnoreCase) + s.Length; // "what's the weather in" can appear anywhere in the string, in any case
                location = userInput.str.Substring(startPoint).Trim();
            }
        }
        userInput.str = "Generate a weather forecaster style report with clever jokes and tell me the weather is like in " + location;
    }
}
