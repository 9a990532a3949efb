using UnityEngine;
using DG.Tweening;

public class DayCycle : MonoBehaviour
{
    public GameObject background;
    Material material;
    public Gradient colGradient;
    float colorTime;
    float time;
    
    public float rotationSpeed = 1;
    public float rotationOffset = 270;
    [Range(0,24)] public float testMinutes;

    public GameObject stars;
    public GameObject sun;
    public Light sunLight;

    // Start is called before the first frame update
    void Start()
    {
        material = background.GetComponent<MeshRenderer>().material;
       
    }

    // Update is called once per frame
    void Update()
    {
        // Only the hour is used, so the gradient moves once per hour; at 18:00 it is sampled at
        // 0.75.
        time = System.DateTime.Now.Hour;
        material.color = colGradient.Evaluate(time/24);

        // Stars show from hour 20 through hour 6 and the sun from hour 7 through hour 19.
        if(time >= 20 ){
            sun.SetActive(false);
            stars.SetActive(true);
        }

         if(time >= 0 && time <= 6){
            sun.SetActive(false);
            stars.SetActive(true);
         }

         else if(time > 6 && time < 20){
            sun.SetActive(true);
            stars.SetActive(false);
        }

        int hour = System.DateTime.Now.Hour;
        float startingOffset;

        // With the default 270, hours 0 and 12 aim at 270 degrees and all other hours at -90.
        if(hour == 0 || hour == 12) startingOffset = rotationOffset;
        else startingOffset = rotationOffset-360;
        
        Vector3 offset = new Vector3(startingOffset , 0, 0);
        // Each frame blends the light's own rotation toward the target by rotationSpeed times
        // deltaTime, so it settles there.
        sunLight.transform.rotation = Quaternion.Lerp(sunLight.transform.rotation, Quaternion.Euler(offset), rotationSpeed * Time.deltaTime);

    }

    
}
