/*
 * Sets the app up when this object wakes. It attaches the analytics and remote configuration
 * components, makes sure a main-thread dispatcher exists, and places the CurrentVersion prefab
 * under the canvas named "DMA Canvas".
 */
using MireVio;
using MireVio.Blocks;
using PimDeWitte.UnityMainThreadDispatcher;
using UnityEngine;
using TMPro;
using System.Net.WebSockets;
using System.Runtime.Serialization.Json;
using Microsoft.CognitiveServices.Speech.Audio;
using UnityEngine.Networking;
using UnityEngine.Serialization;
using Voice = MireVio.Voice;

public class AppSetup : MonoBehaviour
{
    GameObject canvas;

    private void Awake()
    {
        canvas = GameObject.Find("DMA Canvas");
        gameObject.AddComponent<Analytics>();

        try
        {
            // Instance() is called only to test whether a dispatcher already exists. If it throws,
            // the catch adds one to this object.
            UnityMainThreadDispatcher unityMainThreadDispatcher = UnityMainThreadDispatcher.Instance();
        }
        catch
        {
            gameObject.AddComponent<UnityMainThreadDispatcher>();
        }

        gameObject.AddComponent<RemoteConfigManager>();

        InitCanvasPrefab("CurrentVersion");
    }

    private void InitCanvasPrefab(string name)
    {
        GameObject canvasPrefab = Resources.Load<GameObject>(name);
        if (canvasPrefab != null)
        {
            // The canvas must have been found in Awake. Otherwise canvas.transform throws here
            // whenever the prefab does load.
            Instantiate(canvasPrefab, canvas.transform.position, Quaternion.identity, canvas.transform);
        }
        else
        {
            Debug.LogWarning(name + " Prefab not found in Resources folder.");
        }
    }
}
