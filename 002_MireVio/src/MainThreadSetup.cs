using UnityEngine;

using PimDeWitte.UnityMainThreadDispatcher;


public class MainThreadSetup : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Instance() throws when no dispatcher exists in the scene, so the catch adds one to this
        // object so main-thread callbacks have a host.
        try
        {
            UnityMainThreadDispatcher.Instance();
        }
        catch
        {
            gameObject.AddComponent<UnityMainThreadDispatcher>();
        }



    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
