/*
 * Shows one line of response text at a time in a TextMeshPro label and lets the user toggle the
 * subtitle panel with the Space key. Start loads SubtitleConfig from JSON in StreamingAssets, but
 * only in builds; the editor keeps the inspector values. It then applies the position, scale,
 * colours and the break time that SpeechSynthesis uses as its shortest subtitle duration. Each
 * ShowSubtitle call replaces any running display coroutine, so a new sentence cuts the previous
 * one short instead of queueing. In builds, toggling writes the config back to the same file.
 */
using System.Collections;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ResponseSubtitles : MonoBehaviour
{
    public TMP_Text textUI;
    private Coroutine coroutine;
    
    public SubtitleConfig subtitleConfig;
    private const string subtitleConfigFilename = "subtitle_config.txt";
    
    public RectTransform subtitleTransform;
    public RawImage subtitleBackground;
    
    public SpeechSynthesis speechSynthesis;
    public float addlTime = 0.2f;
    
    [System.Serializable]
    public class SubtitleConfig
    {
        public bool active;
        public float yPosition;
        public float subtitleBreakTime;
        public float subtitleSize;
        public Color textColor;
        public Color backgroundColor;
    }
    
    private string SubtitleConfigPath => Path.Combine(Application.streamingAssetsPath, subtitleConfigFilename);
    
    void Start()
    {
        if (speechSynthesis == null)
        {
            speechSynthesis = FindObjectOfType<SpeechSynthesis>();
        }
        
        if (File.Exists(SubtitleConfigPath) && !Application.isEditor)
        {
            string jsonString = File.ReadAllText(SubtitleConfigPath);
            subtitleConfig = JsonUtility.FromJson<SubtitleConfig>(jsonString);
        }
        
        // Only y comes from the config; x keeps the anchored value set in the scene.
        subtitleTransform.anchoredPosition = new Vector2(subtitleTransform.anchoredPosition.x, subtitleConfig.yPosition);
        UpdateActive();
        
        textUI.color = subtitleConfig.textColor;
        subtitleBackground.color = subtitleConfig.backgroundColor;
        speechSynthesis.shortestSubtitleDur = subtitleConfig.subtitleBreakTime;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            subtitleConfig.active = !subtitleConfig.active;

            UpdateActive();
            
            if (!Application.isEditor)
            {
                File.WriteAllText(SubtitleConfigPath, JsonUtility.ToJson(subtitleConfig, true));
            }
        }
    }

    private void UpdateActive()
    {
        // Hiding is done by scaling to zero rather than disabling the object, so text updates and
        // the coroutine keep running; for example, a size of 1.5 gives a scale of (1.5, 1.5, 1.5)
        // when active.
        subtitleTransform.localScale  = subtitleConfig.active ? Vector3.one * subtitleConfig.subtitleSize : Vector3.zero;
    }
    
    /// <summary>
    /// Called by the OnCharacterResponded for each sentence passed to OpenAIProxy
    /// </summary>
    /// <param name="text"></param>
    /// <param name="duration"></param>
    public void ShowSubtitle(string text, float duration)
    {
        if (coroutine != null)
        {
            StopCoroutine(coroutine);
        }
        
        coroutine = StartCoroutine(ShowSubtitleRoutine(text, duration));
    }
    
    private IEnumerator ShowSubtitleRoutine(string text, float duration)
    {
        textUI.text = text;
        // With a duration of 2 and the default addlTime of 0.2, the text clears after 2.2 seconds
        // unless a newer subtitle stops this coroutine first.
        yield return new WaitForSeconds(duration + addlTime);
        textUI.text = "";
    }
}
