/*
 * Drives a rabbit character: it moves emotion blendshape weights toward their targets each physics
 * step and passes listening, thinking and speaking states on to a RabbitAnimancer. Its handlers
 * take the user's input in a StringWrapper and rewrite it into a prompt, and its matchers set a
 * BoolWrapper flag. Emotions run through a single coroutine kept in emotionCoroutine, and starting
 * a new emotion stops the old one. Gifts take two steps: Gift stores the named gift in
 * currentGift, then SpawnGift passes it to GiftManager and keeps the result, which decides whether
 * SetEmotionJoyCustomDuration shows joy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

public class UncleRabbitBehavior : BaseCharacterBehavior
{
	[Header("Emotion Blendshapes")]
	public BlendshapeLerper emotionLerper;
	public float emotionDuration;
	public RabbitAnimancer rabbit;
	public GiftManager giftManager;
	public GameObject gloves;
	public float gloveDuration = 9f;
	public string currentGift = "";
	/// <summary>
	/// Set from the GiftManager result in SpawnGift and cleared when joy is shown, so one
	/// successful gift gives at most one joy reaction.
	/// </summary>
	private bool giftAvailable;
	/// <summary>
	/// Holds the running SetEmotionThenReset; it is non-null while an emotion is held.
	/// </summary>
	private Coroutine emotionCoroutine;
	
	protected override void Awake()
	{
		base.Awake();
		// Both references are looked up in the scene here, replacing any value assigned in the
		// inspector.
		rabbit = GameObject.FindObjectOfType<RabbitAnimancer>();
		giftManager = GameObject.FindObjectOfType<GiftManager>();
		emotionLerper.InitDefaults();
	}

	public void ShowGloves()
	{
		gloves.SetActive(true);
		// Each call schedules its own HideGloves and does not cancel a pending one, so an earlier
		// call's timer can hide gloves that a later call showed.
		Invoke("HideGloves", gloveDuration);
	}

	void HideGloves()
	{
		gloves.SetActive(false);
	}

	public void SetAngery(float val)
	{
		// While an emotion runs, the value is applied after that emotion's reset, so the reset
		// does not wipe it.
		if (emotionCoroutine != null)
		{
			StartCoroutine(WaitToBecomeAngery(val));
			return;
		}
		
		emotionLerper.targets["angery"] = val;
	}

	/// <summary>
	/// Checks once per frame until SetEmotionThenReset clears emotionCoroutine at its end.
	/// </summary>
	IEnumerator WaitToBecomeAngery(float _val)
	{
		while (emotionCoroutine != null)
		{
			yield return null;
		}
		
		emotionLerper.targets["angery"] = _val;
	}

	public void Spin()
	{
		// Adds a full turn around Y over 3 seconds as a blendable tween, so it combines with other
		// rotation tweens on this transform.
		transform.DOBlendableRotateBy(Vector3.up * 360, 3, RotateMode.FastBeyond360).SetEase(Ease.InOutSine);
	}

	// get the prompted gift from the user input string
	public void Gift(StringWrapper userInput, StringWrapper response)
	{
		string[] triggerPhrases = {
			"here's a",
			"here's the",
			"here is the",
			"here is a",
			"here is an",
			"here's an",
			"give you a",
			"give you an",
			"give you some",
			"have a",
			"have an",
			"have some",
			"here's some",
		};
		
		string gift = "";
		
		foreach (string phrase in triggerPhrases)
		{
			// The first phrase in list order found anywhere in the input wins, not the earliest
			// one in the sentence, so the order of this list decides which phrase is used. A phrase
			// counts only before a space, so "here's a" does not take the "n" of "here's an apple".
			int phraseIndex = userInput.str.IndexOf(phrase + " ", StringComparison.OrdinalIgnoreCase);
			
			if (phraseIndex >= 0)
			{
				// Calculate the index where the string after the trigger phrase begins
				int startIndex = phraseIndex + phrase.Length;
				
				// Extract the substring after the trigger phrase
				gift = userInput.str.TrimEnd('.');
				
				// Example: "Here's an apple." skips "here's a", because "n" follows it, and
				// matches "here's an" at 0, so startIndex is 9 and the gift is "apple".
				gift = gift.Substring(startIndex).Trim();
				gift = gift.TrimEnd('?');

				currentGift = gift;
				
				break;
			}
		}
		
		// With no phrase matched, the input stays as it is and currentGift keeps its earlier
		// value.
		if (gift != "")
		{
			userInput.str =
				$"generate a happy response to receiving [{gift}]";
		}
	}
	
	public void SpawnGift(StringWrapper userInput, StringWrapper response)
	{
		print("spawn " + currentGift);
		// Uses whatever the most recent Gift call stored.
		giftAvailable = giftManager.GiveGift(currentGift);
	}
	
	private void FixedUpdate()
	{
		emotionLerper .Lerp(Time.fixedDeltaTime);
	}

	public override void SetStateListening()
	{
		base.SetStateListening();
		rabbit.SetListening();
	}

	/// <summary>
	/// Only SetStateListening calls the base; this override and the speaking one replace it.
	/// </summary>
	public override void SetStateThinking()
	{
		thinkingChime.Play();
		rabbit.SetThinking();
	}

	public override void SetStateSpeaking()
	{
		rabbit.SetSpeaking();
	}

	public IEnumerator SetEmotionThenReset(string emotion, float duration)
	{
		Debug.Log("setting emotion to " + emotion);
		overrideSpeakingStyle = "";
		// Resetting first matters because an emotion stopped during its wait never reached its own
		// reset.
		emotionLerper.ResetToDefaults();
		
		// A name matching no case leaves the default targets and no speaking style for the whole
		// duration.
		switch (emotion)
		{
			case "Joy":
				overrideSpeakingStyle = "cheerful";
				emotionLerper.targets["Joy"] = 65;
				emotionLerper.targets["angery"] = 5;
				break;
			
			case "angery":
				overrideSpeakingStyle = "unfriendly";
				emotionLerper.targets["angery"] = 80;
				break;
			
			case "sorrow":
				overrideSpeakingStyle = "sad";
				emotionLerper.targets["angery"] = 30;
				emotionLerper.targets["sorrow"] = 80;
				break;
			
			case  "fun":
				overrideSpeakingStyle = "excited";
				emotionLerper.targets["fun"] = 70;
				emotionLerper.targets["angery"] = 10;
				break;
		}

		yield return new WaitForSeconds(duration);
		
		Debug.Log("setting emotion back to default for this character");
		overrideSpeakingStyle = "";
		emotionLerper.ResetToDefaults();
		// Cleared so that SetAngery, which waits for no emotion to run, applies again.
		emotionCoroutine = null;
	}
	
	public void SetEmotionJoyCustomDuration(float duration)
	{
		// Joy is shown only after a gift that GiftManager accepted.
		if (giftAvailable)
		{
			giftAvailable = false;
			if (emotionCoroutine != null)
			{
				Debug.Log("cancelling emotion countdown");
				StopCoroutine(emotionCoroutine);
			}
			
			emotionCoroutine = StartCoroutine(SetEmotionThenReset("Joy", duration));
		}
	}
	
	public void SetEmotion(string emotion)
	{
		if (emotionCoroutine != null)
		{
			Debug.Log("cancelling emotion countdown");
			StopCoroutine(emotionCoroutine);
		}
		
		emotionCoroutine = StartCoroutine(SetEmotionThenReset(emotion, emotionDuration));
	}

	public void CustomMatcherMireVioHologram(string userInput, BoolWrapper matchWrapper)
	{
		string lower = TextUtil.CleanString(userInput);
		if (lower.Contains("mirevio") && lower.Contains("hologram"))
		{
			// Matchers only ever set the flag to true, never back to false.
			matchWrapper.val = true;
		}
	}
	
	public void CustomMatcherWeatherRain(string userInput, BoolWrapper matchWrapper)
	{
		string lower = TextUtil.CleanString(userInput);
		// Example: "make it rain" matches, and so does "weather" with any word containing "rain",
		// such as "training".
		if (lower.Contains("make it") || lower.Contains("weather"))
		{
			if (lower.Contains("rain"))
			{
				matchWrapper.val = true;
			}
		}
	}
	
	public void CustomMatcherWeatherSun(string userInput, BoolWrapper matchWrapper)
	{
		string lower = TextUtil.CleanString(userInput);
		if (lower.Contains("make it") || lower.Contains("weather"))
		{
			if (lower.Contains("sun"))
			{
				matchWrapper.val = true;
			}
		}
	}

	public void ReplacerWhatTimeIsIt(StringWrapper userInput, StringWrapper response)
	{
		int hour = System.DateTime.Now.Hour;
		string ampm;
		if (hour >= 12)
		{
			hour -= 12;
			ampm = "pm";
		}
		else
		{
			ampm = "am";
		}

		// Examples: hour 0 becomes 12am, hour 12 becomes 0 and then 12pm, and hour 13 becomes 1pm.
		if (hour == 0)
		{
			hour = 12;
		}
		
		userInput.str = $"tell me that the time is {hour}:{System.DateTime.Now.Minute.ToString("00")}{ampm}";
	}
	
	public void ReplacerMyNameIs(StringWrapper userInput, StringWrapper response)
	{
		string name = "";
		
		string[] prefixes = { "my name is ", "please call me ", "refer to me as " };

		// If no prefix matches, name stays empty and the prompt ends in "named ".
		name = StringAfter(userInput.str, prefixes);
		
		userInput.str = "generate a happy reaction to learning that you're now talking to somebody named " + name;
	}
	
	public void ReplacerUncleRobert(StringWrapper userInput, StringWrapper response)
	{
		// string.Replace here is case-sensitive, so only the lowercase form is changed.
		userInput.str = userInput.str.Replace("uncle robert", "uncle rabbit");
	}
	
	public void ReplacerWeather(StringWrapper userInput, StringWrapper response)
	{
		string[] triggerPhrases = {
			"what's the weather in",
			"what is the weather in",
			"what's the forecast in",
			"what is the forecast in",
			"tell me the weather in"
		};
		
		string placeName = string.Empty;

		foreach (string phrase in triggerPhrases)
		{
			// Unlike Gift, no trailing space is needed. Example: "What's the weather in Paris?"
			// gives startIndex 21, then " Paris?", and after trimming "Paris".
			int phraseIndex = userInput.str.IndexOf(phrase, StringComparison.OrdinalIgnoreCase);

			if (phraseIndex >= 0)
			{
				// Calculate the index where the string after the trigger phrase begins
				int startIndex = phraseIndex + phrase.Length;

				// Extract the substring after the trigger phrase
				placeName = userInput.str.Substring(startIndex).Trim();
				placeName = placeName.TrimEnd('?');
				placeName = placeName.TrimEnd('.');

				break;
			}
		}

		print(placeName);
		
		// The prompt is replaced even when no phrase matched, in which case placeName is empty.
		userInput.str = "Generate a weather forecaster style report with clever jokes and tell me the weather is like in " + placeName;
	}
	
	/// <summary>
	/// Returns the text after the first listed phrase found, trimmed of whitespace only, or an
	/// empty string.
	/// </summary>
	private static string ExtractPlaceName(string inputString)
	{
		string[] triggerPhrases = {
			"what's the weather in",
			"what is the weather in",
			"what's the forecast in",
			"what is the forecast in",
			"tell me the weather in"
		};
		
		string placeName = string.Empty;

		foreach (string phrase in triggerPhrases)
		{
			int phraseIndex = inputString.IndexOf(phrase, StringComparison.OrdinalIgnoreCase);

			if (phraseIndex >= 0)
			{
				// Calculate the index where the string after the trigger phrase begins
				int startIndex = phraseIndex + phrase.Length;

				// Extract the substring after the trigger phrase
				placeName = inputString.Substring(startIndex).Trim();

				break;
			}
		}

		return placeName;
	}
	
	/// <summary>
	/// Keywords are tried in array order and the first one found wins. Example: "Please call me
	/// Sam." matches at 0 with length 15 and returns "Sam". The result is empty when none match.
	/// </summary>
	public string StringAfter(string input, string[] keywords)
	{
		string str = "";
		
		foreach (string keyword in keywords)
		{
			int phraseIndex = input.IndexOf(keyword, StringComparison.OrdinalIgnoreCase);

			if (phraseIndex >= 0)
			{
				// Calculate the index where the string after the trigger phrase begins
				int startIndex = phraseIndex + keyword.Length;

				// Extract the substring after the trigger phrase
				str = input.TrimEnd('.');
				
				str = str.Substring(startIndex).Trim();
				str = str.TrimEnd('?');

				return str;
			}
		}

		return str;
	}
}
