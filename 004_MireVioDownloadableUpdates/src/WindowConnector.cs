/*
 * Declares an empty component with no fields or behaviour.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace MireVio.DownloadableUpdates {
    public class WindowConnector : MonoBehaviour
    {
    }
}
