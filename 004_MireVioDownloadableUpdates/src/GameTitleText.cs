/*
 * Fills a TextMeshPro label on enable by putting the product name and application version into the
 * format, so title Game and version 1.2.0 give "Game 1.2.0".
 */
using UnityEngine;
using TMPro;

namespace MireVio.DownloadableUpdates {
    public class GameTitleText : MonoBehaviour {
        [SerializeField]
        private string format = "${title} ${version}";
        [SerializeField]
        private TextMeshProUGUI text;


        void OnEnable() {
            text.text = GetText();
        }

        private string GetText() {
            return format
                .Replace("${title}", Application.productName)
                .Replace("${version}", Application.version)
                ;
        }
    }
}
