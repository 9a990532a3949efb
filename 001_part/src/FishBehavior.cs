/*
 * Forwards the listening, thinking and speaking states to an optional FishManager, and adds two
 * replacers that start or stop its song.
 */
using UnityEngine;

public class FishBehavior : BaseCharacterBehavior
{
    public FishManager fishMan;

    public void TakeMeToTheRiver(StringWrapper userInput, StringWrapper response)
    {
        userInput.str = "";
        response.str = "";
        fishMan.PlaySong();
    }

    public void StopSinging(StringWrapper userInput, StringWrapper response)
    {
        fishMan.StopSong();
    }

    public override void SetStateListening()
    {
        base.SetStateListening();

        // The state overrides skip fishMan when it is unassigned.
        if (fishMan != null)
        {
            fishMan.Listening();
        }
    }
    
    public override void SetStateThinking()
    {
        // Unlike the listening override, this one does not call the base method; it plays
        // thinkingChime itself.
        thinkingChime.Play();

        if (fishMan != null)
        {
            fishMan.Thinking();
        }
    }
    
    public override void SetStateSpeaking()
    {
        if (fishMan != null)
        {
            fishMan.Speaking();
        }
    }
}
