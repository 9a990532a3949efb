/*
 * Fills a dropdown that picks which character, if any, starts at launch, and stores the pick in
 * PlayerPrefs. On each enable a coroutine waits for the remote config. It then lists None, the
 * preset characters the user's tier allows, and the user's custom characters, and selects the
 * saved entry. Presets are saved by name and custom characters by numeric id, so the saved string
 * is read back by trying an integer parse first.
 */
using System.Collections;
using System.Collections.Generic;
using MireVio;
using MireVio.Blocks;
using TMPro;
using UnityEngine;

public class LaunchOnStartToggleHandler : MonoBehaviour
{
    TMP_Dropdown dropdown;
    public const string KEY = "LaunchOnStart";
    public const string DEFAULT = "None";
    public static string savedOption { get { return PlayerPrefs.GetString(KEY, DEFAULT); } }

    int presetCharaterCount;
    private void Awake()
    {
        dropdown = GetComponentInChildren<TMP_Dropdown>();
        dropdown.onValueChanged.AddListener(UpdatePlayerPref);
        dropdown.ClearOptions();
        dropdown.AddOptions(new List<string>() { DEFAULT });
    }

    private void UpdatePlayerPref(int value)
    {
        var option = dropdown.options[value].text;
        // Index 0 is None and presets fill indexes 1 to presetCharaterCount. With 3 presets, index
        // 4 is the first custom character and is saved by its id.
        if (value > presetCharaterCount) //custom characters
        {
            // find it's id
            PlayerPrefs.SetString(KEY, RentadexUser.GetCharacter(option).Id.ToString());
        }
        else
        {
            // save preset character naem
            PlayerPrefs.SetString(KEY, option);
        }
    }

    // need to get from remote config to ensure up todate
    IEnumerator InitDropdown()
    {
        if (dropdown == null)
        {
            Debug.LogError("Launch on drop down is missing");
            yield break;
        }
        // The count drops after each frame waited, so the manager gets up to eleven frames to
        // appear before the coroutine gives up.
        var tries = 10;
        while (RemoteConfigManager.instance == null)
        {
            yield return null;
            if (--tries < 0)
            {
                Debug.LogError("Reach max try and cant find RemoteConfigManager instance");
                yield break;
            }
        }
        var task = RemoteConfigManager.instance.FetchConfigs();
        // Continues once the fetch task finishes, whether or not it succeeded.
        yield return new WaitUntil(() => { return task.IsCompleted; });
        var presetChars = new List<string>() { DEFAULT };
        var availableChars = RemoteConfigManager.instance.CurrentUserTierAccess.AvailableCharacters;
        presetChars.AddRange(availableChars);
        presetCharaterCount = availableChars.Length;


        foreach (var character in RentadexUser.CustomCharacters)
        {
            presetChars.Add(character.Name);
        }
        dropdown.ClearOptions();
        dropdown.AddOptions(presetChars);
        //if saved is custom character (id), use the id to find its name and set as value, else default to None

        if (int.TryParse(savedOption, out int customId))
        {
            var find = RentadexUser.isCustomCharacterValid(customId);
            // if can find the character with the saved id , set value to the char name
            if (find)
            {
                var chosenName = RentadexUser.GetCharacterById(customId).Name;
                int index = System.Array.FindIndex(presetChars.ToArray(), element => element == chosenName);
                // Setting value raises onValueChanged, which saves the same choice again through
                // UpdatePlayerPref.
                dropdown.value = index;
            }
            else // else set the value to 0 - Default
            {
                Debug.LogWarning("Failed to find the last custom character assigned on launch start: " + customId);
                dropdown.value = 0;
            }
        }
        else
        {
            int index = System.Array.FindIndex(presetChars.ToArray(), element => element == savedOption);
            if (index > -1)
            {
                dropdown.value = index;
            }
            else
            {
                // The dropdown keeps its current index when the saved name is no longer offered.
                Debug.LogWarning("Failed to find the last preset character assigned on launch start: " + savedOption);
            }

        }
    }

    private void OnEnable()
    {
        // Restarting here rebuilds the list on every enable and keeps two fills from running
        // together.
        StopAllCoroutines();
        StartCoroutine(InitDropdown());
    }
}
