/*
 * Shows a device-code login page in an embedded web view with close and open-in-browser buttons.
 * OnEnable hides the view and wires the buttons. OpenURLByWebView then loads the address, watches
 * its URL changes and shows the buttons after the first page load. URL changes either mark the
 * stage as logging in or hide the view on the success page. A successful login, a close or
 * disabling the component resets the listeners, and the stage decides what the open-in-browser
 * button does.
 */
using System.Threading.Tasks;
using Crosstales;
using MireVio.Blocks;
using MireVio.Rentadex.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Vuplex.WebView;

public class WebViewHandler : MonoBehaviour
{

    private const string TAG = "WebViewHandler";
    [SerializeField] private Button btnClose;
    [SerializeField] private Button btnOpenInBrowser;
    [SerializeField] private BaseWebViewPrefab webView;

    [SerializeField] private TextMeshProUGUI deviceCodeText;


    private Stage stage;

    /// <summary>
    /// Only Loggingin changes behaviour; the other stages are recorded but never compared against.
    /// </summary>
    private enum Stage
    {
        None = 0,
        DeviceCode = 1,
        Loggingin,
        LoginSuccess
    }
    string currentUrl = "";
    public async Task OpenURLByWebView(string url, UnityAction closeCallback)
    {
        stage = Stage.DeviceCode;
        currentUrl = url;
        webView.gameObject.SetActive(true);

        // LoadUrl needs the initialised WebView, so the prefab is activated first and then
        // awaited.
        await webView.WaitUntilInitialized();
        webView.WebView.LoadUrl(url);
        webView.WebView.UrlChanged += OnUrlChanged;

        // The buttons stay hidden until the first page finishes loading.
        await webView.WebView.WaitForNextPageLoadToFinish();
        Debug.Log("[WebViewHandler] wait finish");
        TurnOnOffButtons(true);

        if (closeCallback != null)
        {
            // Added on top of OnCloseWebViewClicked; a close or OnLoginSucceeded clears it so it
            // does not fire on later closes.
            btnClose.onClick.AddListener(closeCallback);
        }
    }

    private void OnUrlChanged(object sender, UrlChangedEventArgs eventArgs)
    {
        // An exact match on the success address hides the view, while a login address that carries
        // a state parameter only marks the stage.
        if (eventArgs.Url == "https://login.example/device/success")
        {
            webView.StopAllCoroutines();
            webView.gameObject.SetActive(false);
            Debug.Log("[WebViewHandler] device is authored. hide web view");
            stage = Stage.LoginSuccess;
            return;
        }
        else if (eventArgs.Url.Contains("https://login-staging.example/u/login?state="))
        {
            stage = Stage.Loggingin;
        }
    }

    public void UpdateDeviceCodeText(string deviceCode)
    {
        deviceCodeText.text = deviceCode;
    }

    private void OnEnable()
    {
        if (webView == null)
        {
            Debug.LogError("[WebViewHandler] web view is missing on Login Page");
            return;
        }

        webView.gameObject.SetActive(false);
        btnClose.onClick.AddListener(OnCloseWebViewClicked);
        btnOpenInBrowser.onClick.AddListener(OnOpenInBrowserClicked);
        MireVioUser.onLoginSucceeded += OnLoginSucceeded;

        stage = Stage.None;
    }

    void OnLoginSucceeded()
    {
        webView.gameObject.SetActive(false);
        btnClose.onClick.RemoveAllListeners();
        btnClose.onClick.AddListener(OnCloseWebViewClicked);
        Debug.Log("[WebViewHandler] hide web view and reset button listeners");

        webView.WebView.UrlChanged -= OnUrlChanged;
    }

    private void OnCloseWebViewClicked()
    {
        webView.WebView.UrlChanged -= OnUrlChanged;
        webView.gameObject.SetActive(false);
        // Drops this open's close callback, so the next open does not add a second one.
        btnClose.onClick.RemoveAllListeners();
        btnClose.onClick.AddListener(OnCloseWebViewClicked);
        stage = Stage.None;
    }

    private async void OnOpenInBrowserClicked()
    {
        webView.gameObject.SetActive(false);
        // In the middle of a login, the web view session is closed and the LoginPage found in the
        // scene is asked to log in without the web view; otherwise the loaded address opens in the
        // system browser.
        if (stage == Stage.Loggingin)
        {
            OnCloseWebViewClicked();
            Debug.Log("cancel last one and login without webview now");
            await FindObjectOfType<LoginPage>().LogInWithoutWebViewAsync();
        }
        else
        {
            Application.OpenURL(currentUrl);
        }
    }

    /// <summary>
    /// Undoes OnEnable and also hides the buttons, so the next open shows them only after its page
    /// has loaded.
    /// </summary>
    private void OnDisable()
    {
        TurnOnOffButtons(false);
        btnClose.onClick.RemoveAllListeners();
        btnOpenInBrowser.onClick.RemoveAllListeners();
        MireVioUser.onLoginSucceeded -= OnLoginSucceeded;
        stage = Stage.None;
    }

    void TurnOnOffButtons(bool on)
    {
        btnClose.gameObject.SetActive(on);
        btnOpenInBrowser.gameObject.SetActive(on);
    }
}
