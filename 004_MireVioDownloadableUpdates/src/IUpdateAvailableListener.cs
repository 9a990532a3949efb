/*
 * Components on GameUpdateSystem's object; each returned task is awaited before the next listener
 * runs.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace MireVio.DownloadableUpdates {
    public interface IUpdateAvailableListener {
        Task OnUpdateAvailable(GameUpdateSystem system, UpdateCheckResults info);
    }
}
