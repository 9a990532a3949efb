/*
 * Drives a day cycle from a timeOfDay value between 0 and 1. Each frame it slides two transforms
 * apart, spins a spotlight pivot and the sun, and blends the sky color and sun light by that
 * value. The value follows the system clock until SetTime fixes it; after that, only further
 * SetTime calls change it.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class DayNightCycle : MonoBehaviour
{
    public MeshRenderer skyRenderer;
    public Transform sunTransform;
    public Light sunLight;
    public Transform transformA;
    public Transform transformB;

    public Color middayColor = new Color(0f, 0.96f, 1f);
    public Color eveningColor = new Color(0.75f, 0.4f, 0.15f);
    public Color nightColor = Color.black;

    public Color lightColorNight = new Color(0f, 0.96f, 1f);
    public Color lightColorDay = new Color(0f, 0.96f, 1f);

    public float dayLength = 120f; // Length of a day in seconds
    public float debugSpeed = 0.1f;

    public AnimationCurve intensityCurve = AnimationCurve.Linear(0f, 0.3f, 1f, 1.2f);

    public float lerpDistance = 1;
    private Vector3 initL;
    private Vector3 initR;

    public bool flop;

    public float debug;
    public float timeOfDay = 0f;
    bool stopUpdating;



    public Transform mainSpotLightPivot;
    void Start()
    {
        UpdateSunRotation();
        initL = transformA.position;
        initR = transformB.position;
    }

    /// <summary>
    /// Stops the clock sync for good, since nothing in this class sets stopUpdating back to false.
    /// </summary>
    public void SetTime(float time)
    {
        stopUpdating = true;
        timeOfDay = time;
    }
    void Update()
    {
        float evaluatedTime = timeOfDay;
        if(flop){
            evaluatedTime = 1f - timeOfDay;
        }
        // A starts from B's original position and B from A's, and each moves lerpDistance along X
        // as time goes from 0 to 1; flop reverses that. The positions and the pivot use the value
        // from before this frame's refresh below.
        transformA.position = Vector3.Lerp(initR, initR+Vector3.right*lerpDistance, evaluatedTime);
        transformB.position = Vector3.Lerp(initL, initL-Vector3.right*lerpDistance, evaluatedTime);


        // Rotate spotLight around
        mainSpotLightPivot.rotation = Quaternion.Euler(Vector3.up * 360 * timeOfDay);

        // Update time based on elapsed time
        if(!stopUpdating)
            timeOfDay = GetTimeOfDay();
        UpdateSunRotation();

        // Update sky color based on time
        Color skyColor;
        if (timeOfDay < 0.5f)
        {
            // Dividing by 0.33 reaches midday at 0.33, and Color.Lerp clamps t, so the sky holds
            // the midday color from 0.33 to 0.5. At 0.165, t is 0.5.
            float t = timeOfDay / 0.33f;
            skyColor = Color.Lerp(nightColor, middayColor, t);
        }
        else if (timeOfDay < 0.75f)
        {
            float t = (timeOfDay - 0.5f) / 0.25f;
            skyColor = Color.Lerp(middayColor, eveningColor, t);
        }
        else
        {
            float t = (timeOfDay - 0.75f) / 0.25f;
            skyColor = Color.Lerp(eveningColor, nightColor, t);
        }
        skyRenderer.material.color = skyColor;

        // Update light color and intensity based on time
        float intensity = intensityCurve.Evaluate(timeOfDay);
        float intensityScaler = 0f;
        // After noon, the color blend is pulled toward the night color. At 0.75 the default curve
        // gives an intensity of 0.975; subtracting 0.25 gives a color factor of 0.725.
        if(timeOfDay > 0.5f){
            intensityScaler = timeOfDay - 0.5f;     
        }

        
        sunLight.color = Color.Lerp(lightColorNight, lightColorDay, intensity - intensityScaler);
        sunLight.intensity = intensity;
    }
    void UpdateSunRotation()
    {
        float angle = timeOfDay * 360f; // Sun moves in a full circle over the course of a day

        sunTransform.localRotation = Quaternion.Euler(0f, 0f, angle);
    }

    float GetTimeOfDay()
    {
        // Divides the seconds since local midnight by 86400, so 18:00 gives 0.75.
        return (float)System.DateTime.Now.TimeOfDay.TotalSeconds / 86400f; // Convert system time to a value between 0 and 1
    }
}
