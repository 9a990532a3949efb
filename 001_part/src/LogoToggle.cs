using UnityEngine;

/// <summary>
/// Expects at least two logos: index 0 is driven by ToggleValmevex and index 1 by ToggleLKG.
/// </summary>
public class LogoToggle : MonoBehaviour {
    public GameObject[] logos;
    public AudioClip toggleSound;
    private AudioSource audioSource;
    private bool logosActive;

    // Start is called before the first frame update
    void Start() {
        foreach (GameObject go in logos) {
            go.SetActive(false);
        }

        audioSource = this.GetComponent<AudioSource>();
    }

    private void HideLKG() {
        logos[1].SetActive(false);
    }

    public void ToggleLKG() {
        // Invoke finds HideLKG by name, so renaming that method silently stops the 60-second
        // auto-hide.
        Invoke("HideLKG", 60.0f);
        logos[1].SetActive(true);
        PlayToggleSound();
    }

    private void HideValmevex() {
        logos[0].SetActive(false);
    }

    public void ToggleValmevex() {
        Invoke("HideValmevex", 60.0f);
        logos[0].SetActive(true);
        PlayToggleSound();
    }

    public void ToggleLogo() {
        foreach (GameObject go in logos) {
            go.SetActive(!go.activeSelf);
        }
        // The sound plays only when the first logo goes from hidden to shown.
        if (!logosActive && logos[0].activeSelf) {
            PlayToggleSound();
        }

        logosActive = logos[0].activeSelf;
    }

    public void PlayToggleSound() {
        audioSource.PlayOneShot(toggleSound);
    }
}
