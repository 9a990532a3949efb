/*
 * Plays the attached AudioSource, shows the ipod object and flashes two spotlights in time with
 * bpm. StartMusic and StopMusic switch all of these on or off together, and Update runs the beat
 * timer only while playing.
 */
using UnityEngine;

public class MusicPlayer : MonoBehaviour
{
    public float bpm = 80;
    public Light spotlight1;
    public Light spotlight2;
    public float intensity1 = 1;
    public float intensity2 = 1;

    public Color color1 = Color.white;
    public Color color2 = Color.white;

    /// <summary>
    /// The flags start opposite, so at each beat one light turns off as the other turns on, and
    /// they alternate.
    /// </summary>
    bool isOn1 = true;
    bool isOn2;

    public Transform ipod;

    float timePerBeat;
    
    float timer;

    AudioSource src;
    bool playing = false;
    // Start is called before the first frame update
    void Start()
    {
        src = GetComponent<AudioSource>();
    }

    public void StartMusic()
    {
        print("yo");
        ipod.gameObject.SetActive(true);
        src.Play();
        spotlight1.gameObject.SetActive(true);
        spotlight2.gameObject.SetActive(true);
        playing = true;
    }

    public void StopMusic()
    {
        ipod.gameObject.SetActive(false);
        src.Stop();
        spotlight1.gameObject.SetActive(false);
        spotlight2.gameObject.SetActive(false);
        playing = false;
    }


    // Update is called once per frame
    void Update()
    {
        if(playing)
        {
            // Recomputed every frame so bpm edits take effect at once; 80 bpm gives 0.75 s per
            // beat.
            timePerBeat = 60f / bpm;

            timer += Time.deltaTime;
            if (timer >= timePerBeat)
            {
                // Subtracting keeps the overshoot, so beats don't drift with frame time.
                timer -= timePerBeat;
                if(isOn1)
                {
                    spotlight1.intensity = 0f;
                    spotlight1.color = color2;
                    isOn1 = false;
                }
                else
                {
                    // Light 1 is lit in color1 and light 2 in color2; each light's off state takes
                    // the other color at zero intensity.
                    spotlight1.intensity = intensity1;
                    spotlight1.color = color1;
                    isOn1 = true;
                }

                if(isOn2)
                {
                    spotlight2.intensity = 0f;
                    spotlight2.color = color1;
                    isOn2 = false;
                }
                else
                {
                    spotlight2.intensity = intensity2;
                    spotlight2.color= color2;
                    isOn2 = true;
                }
            }
        }
    }
}
