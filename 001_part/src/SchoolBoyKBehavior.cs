using UnityEngine;

public class SchoolBoyKBehavior : BaseCharacterBehavior
{
    public SchoolBoyKWorld world;
    public HologramZoom zoom;

    public override string ProcessMessage(string message)
    {
        print("message in " + message);

        // Matching runs on lowercase text, and the returned message stays lowercase except for the
        // inserted name.
        string lowercaseMessage = message.ToLower();
        
        // The surrounding spaces keep the name apart from neighbouring words, e.g. "hey school
        // boy, q" becomes "hey  Schoolboy K ".
        string transformedName = " Schoolboy K ";

        string[] baseNames = {"school","schoolboy","school boy" };

        string[] lookalikes = { "ok", "kane", "q", "cat", "care" };

        string[] delimiters = { " ", ", ", ". " }; // these are the possible punctuations or spaces between a name and the word that it's confused as (i.e. the space in "schoolboy K")

        // iterate through each base name and each of the punctuation/space marks in that name (i.e. "schoolboy" and "schoolboy, ")...
        foreach (string baseName in baseNames)
        {
            // ...to compare them to the lookalikes + punctuation/space combinations, like "schoolboy ok" vs. "school boy, q". When the base name + delimiter matches any lookalikes at the end, it's replaced with the canonical name
            foreach (string delimiter in delimiters)
            {
                foreach(string lookalike in lookalikes)
                {
                    // Replace works on substrings, so a lookalike at the start of a longer word
                    // also matches, e.g. "schoolboy quiet".
                    lowercaseMessage = lowercaseMessage.Replace(baseName + delimiter + lookalike, transformedName);
                }
            }

            // "ki" is handled separately: the name is followed by "I" rather than swallowing it.
            lowercaseMessage = lowercaseMessage.Replace(baseName + " ki", transformedName + " I ");
        }

        Debug.Log("<color=red>schoolboy k processed</color>");
        print(lowercaseMessage);
        return lowercaseMessage;
    }
    
    public override void SetStateThinking()
    {
        // Thinking stops the scrolling world and zooms out; speaking restarts the scrolling and
        // restores the zoom.
        base.SetStateThinking();
        world.StopMoving();
        zoom.ZoomOut();
    }
    public override void SetStateSpeaking()
    {
        base.SetStateSpeaking();
        world.StartMoving();
        zoom.ZoomDefault();
    }
}
