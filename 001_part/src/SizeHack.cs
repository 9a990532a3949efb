using UnityEngine;

public class SizeHack : MonoBehaviour
{
    public float portraitScale = 1.77f;
    public float landscapeScale = 0.77f;

    // Start is called before the first frame update
    void Start()
    {
        // Any device type whose name lacks "Portrait" gets landscapeScale.
        if (MireVio.HologramCamera.Instance.DeviceType.ToString().Contains("Portrait")){
            MireVio.HologramCamera.Instance.CameraProperties.Size = portraitScale;
        }
        else {
            MireVio.HologramCamera.Instance.CameraProperties.Size = landscapeScale;
        }

    }

    // Update is called once per frame
    void Update()
    {
    }
}
