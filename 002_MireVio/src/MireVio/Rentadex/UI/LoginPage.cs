/*
 * Drives the log-in screen: on enable it picks a page type from the session state, and
 * TryUpdatePage fills the icon, texts and buttons from an inspector mapping for that type, toggles
 * child LoginPageBehaviour objects by flag, and raises onPageTypeSwitched. Login and refresh calls
 * report through OnLoginResponse, which shows the device code, and through user login events that
 * move the page to Success, Error or NoAccess. Reaching Success starts a coroutine that waits for
 * usage data and then raises onLogin. Event subscriptions last only from OnEnable to OnDisable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using MireVio.Blocks;
namespace MireVio.Rentadex.UI
{
  public class LoginPage : MonoBehaviour
  {
    public enum LoginType
    {
      LitePurchase,
      RentaDextudio
    }

    [Serializable]
    private struct PageData
    {
      public Sprite icon;
      public string subtitle;
      public string title;

      [TextArea(5, 10)]
      public string message;
      /// <summary>
      /// Entries are matched by index to the scene's button slots; entries beyond the number of
      /// slots are ignored.
      /// </summary>
      public ButtonData[] buttons;
      public bool disclaimer;
    }

    [Serializable]
    private struct ButtonData
    {
      public bool interactable;
      public string text;
      public UnityEvent onClick;
    }

    [Serializable]
    private struct ButtonComponents
    {
      public MultiGraphicButton button;
      public TextMeshProUGUI text;
    }

    [Serializable]
    private class LoginPageDataDictionary : SerializableDictionary<LoginPageType, PageData> { }

    /// <summary>
    /// Consulted only when autoTypeOnEnable is false.
    /// </summary>
    [SerializeField]
    private bool useDefaultPageType = true;

    [SerializeField]
    private bool autoTypeOnEnable = true;

    [SerializeField]
    private LoginPageType defaultPageType = LoginPageType.LogIn;

    /// <summary>
    /// Scene button slots; TryUpdatePage sets up the first ones that have page data and hides the
    /// rest.
    /// </summary>
    [SerializeField]
    private ButtonComponents[] buttons = new ButtonComponents[0];

    [Space(20)]
    [Tooltip("A mapping containing the context-specific icons and text used in each variation of this log-in page, based on the LoginPageType.")]
    [SerializeField]
    private LoginPageDataDictionary loginPageData = new LoginPageDataDictionary();

    [Space(20)]
    [SerializeField]
    private Image icon;

    [SerializeField]
    private TextMeshProUGUI subtitle;

    [SerializeField]
    private TextMeshProUGUI title;
    [SerializeField]
    private TextMeshProUGUI message;

    [SerializeField]
    private GameObject disclaimer;

    [SerializeField]
    private GameObject codeContainer;

    [SerializeField]
    private TextMeshProUGUI codeText;

    private string deviceCode;
    /// <summary>
    /// Written only by TryUpdatePage and OnEnable; set to None when the mapping has no entry for a
    /// requested type.
    /// </summary>
    private LoginPageType pageType;

    /// <summary>
    /// Reused list, refilled on each page update with every LoginPageBehaviour beneath this object.
    /// </summary>
    private List<LoginPageBehaviour> behaviours;

    public event Action onPageTypeSwitched;
    /// <summary>
    /// Static, so listeners need no reference to this page; raised only after usage data arrives
    /// and access is not denied.
    /// </summary>
    public static Action onLogin;

    public LoginPageType PageType
    {
      get => pageType;
      // Setting goes through TryUpdatePage, so on an inactive object pageType stays as it was, and
      // a type missing from the mapping sets it to None.
      private set => TryUpdatePage(value);
    }

    private void OnEnable()
    {
      RentadexUser.OnLoginSucceeded += OnLoginSuccess;
      MireVioUser.onLoginSucceeded += OnLoginSuccess;
      RentadexUser.OnLoginFailed += OnLoginFailed;
      MireVioUser.onLoginFailed += OnLoginFailed;
      RentadexUser.OnUnauthorizedAccess += OnUnauthorizedAccess;

      // With no network the page switches to NoInternetError and returns, skipping the automatic
      // type choice and the full-screen step.
      if (Application.internetReachability == NetworkReachability.NotReachable)
      {
        Debug.Log("Error. Check internet connection!");
        TryUpdatePage(LoginPageType.NoInternetError);
        return;
      }

      if (autoTypeOnEnable)
      {
        // Starts from LoggingIn and falls back to LogIn only when the session is expired and
        // cannot be refreshed; e.g. a permanent login with an expired but refreshable session
        // stays on LoggingIn while the refresh runs.
        pageType = LoginPageType.LoggingIn;

        if (MireVioUser.isPermanentLogin)
        {
          if(MireVioUser.IsSessionExpired)
          {
            
            if(MireVioUser.IsRefreshable)
            {
              Debug.Log("Try refreshing token ");
              // The task is discarded; failures are already logged and turned into the Error page
              // inside RefreshLoginAsync.
              _ = RefreshLoginAsync();
              
            }
            else
            {
              Debug.Log(" Log in again");
              pageType = LoginPageType.LogIn;
            }
          }
        }
        else
        {
          if (MireVioUser.IsSessionExpired)
          {
            pageType = LoginPageType.LogIn;
          }
        }

        TryUpdatePage(pageType);
      }
      else if (useDefaultPageType)
      {
        TryUpdatePage(defaultPageType);
      }

      if( FullScreenToggleHandler.isOn)
      {
        Screen.fullScreen = true;
      }
    }

    private void OnDisable()
    {
      RentadexUser.OnLoginSucceeded -= OnLoginSuccess;
      MireVioUser.onLoginSucceeded -= OnLoginSuccess;
      RentadexUser.OnLoginFailed -= OnLoginFailed;
      MireVioUser.onLoginFailed -= OnLoginFailed;
      RentadexUser.OnUnauthorizedAccess -= OnUnauthorizedAccess;

      // Stops pending page coroutines so none changes the page after the object is disabled.
      StopAllCoroutines();
    }

    private IEnumerator SetCodeContainerActive()
    {
      yield return new WaitForEndOfFrame();
      codeContainer.SetActive(true);
    }

    IEnumerator WaitForSuccess()
    {
      // Runs when a token already exists: after 0.1 s the page goes to NoAccess or Success
      // depending on RentadexUser.UnauthorizedAccess.
      yield return new WaitForSeconds(0.1f);

      if (RentadexUser.UnauthorizedAccess)
      {
        PageType = LoginPageType.NoAccess;
      }
      else
      {
        PageType = LoginPageType.Success;
      }
    }
    IEnumerator LoginSuccess()
    {
      // Only IsCompleted is checked, so a failed usage request also lets this continue after the
      // extra 0.1 s.
      var usage = RentadexUser.GetRentadexUsage();
      yield return new WaitUntil(() => usage.IsCompleted);
      yield return new WaitForSeconds(0.1f);

      if(RentadexUser.UnauthorizedAccess)
      {
        PageType = LoginPageType.NoAccess;
      }
      else
      {
        onLogin?.Invoke();
        Analytics.LoginSuccess();
      }
    }

    private void OnLoginSuccess()
    {

      PageType = LoginPageType.Success;
    }



    private bool TryUpdatePage(LoginPageType pageType)
    {
      // Returns false without touching pageType on an inactive object, where Unity's
      // StartCoroutine cannot run.
      if (!gameObject.activeInHierarchy)
      {
        return false;
      }

      // A type missing from the mapping resets pageType to None and leaves the visible widgets as
      // they were.
      if (!loginPageData.TryGetValue(pageType, out PageData pageData))
      {
        this.pageType = LoginPageType.None;
        Debug.LogWarning("No page data found for type: " + pageType);
        return false;
      }
      Debug.Log("Updating log-in page to " + pageType);
      this.pageType = pageType;

      // LoggingIn either waits for success when a token exists or shows the device code box; every
      // other type hides that box.
      if (pageType == LoginPageType.LoggingIn)
      {

        Debug.Log("isSkippingLogin and wait for success" + MireVioUser.IsLoggedIn);
        if (MireVioUser.IsLoggedIn)
        {
          Debug.Log("access token present");
          StartCoroutine(WaitForSuccess());
        }
        else
        {
          StartCoroutine(SetCodeContainerActive());
        }
      }
      else
      {
        codeContainer.SetActive(false);
      }
      // Each update to Success starts another LoginSuccess coroutine, including the one
      // WaitForSuccess triggers.
      if (pageType == LoginPageType.Success)
      {
        StartCoroutine(LoginSuccess());
      }

      icon.sprite = pageData.icon;
      // Each element is hidden when its data is null or blank, so a page can leave any of them
      // out.
      icon.enabled = pageData.icon != null;

      subtitle.text = pageData.subtitle;
      subtitle.enabled = !string.IsNullOrWhiteSpace(pageData.subtitle);

      title.text = pageData.title;
      title.enabled = !string.IsNullOrWhiteSpace(pageData.title);

      message.text = pageData.message;
      message.enabled = !string.IsNullOrWhiteSpace(pageData.message);

      // Only as many buttons as both arrays hold are set up; e.g. 2 data entries and 3 slots
      // configure slots 0 and 1.
      int buttonCount = Mathf.Min(pageData.buttons.Length, buttons.Length);
      for (int i = 0; i < buttonCount; i++)
      {
        // A per-iteration copy for the closure; capturing i would make every listener read the
        // final loop value.
        int index = i;

        buttons[i].button.gameObject.SetActive(true);

        buttons[i].button.interactable = pageData.buttons[i].interactable;

        // Clearing first keeps listeners from earlier page updates from piling up on the same
        // button.
        buttons[i].button.onClick.RemoveAllListeners();
        buttons[i].button.onClick.AddListener(() =>
        {
          pageData.buttons[index].onClick.Invoke();

        });

        buttons[i].text.text = pageData.buttons[i].text;
      }

      // Hides and clears slots past the page's entry count; e.g. 2 entries and 3 slots hide slot
      // 2. With more entries than slots the loop does nothing.
      for (int i = pageData.buttons.Length; i < buttons.Length; i++)
      {
        buttons[i].button.gameObject.SetActive(false);
        buttons[i].button.onClick.RemoveAllListeners();
        buttons[i].text.text = "";
        

      }

      disclaimer.SetActive(pageData.disclaimer);

      if (behaviours == null)
      {
        behaviours = new List<LoginPageBehaviour>();
      }

      // Includes inactive children, so behaviours hidden by an earlier page are found and can be
      // shown again.
      GetComponentsInChildren<LoginPageBehaviour>(true, behaviours);

      LoginPageTypeFlags flags = pageType.ToFlags();

      foreach (LoginPageBehaviour behaviour in behaviours)
      {
        // A behaviour stays active when its mask shares any bit with the page flag; None and
        // NoInternetError map to no flag, so on those pages every behaviour is hidden, even one
        // set to All.
        bool enabled = (flags & behaviour.EnabledFlags) != LoginPageTypeFlags.None;
        if (behaviour.gameObject.activeSelf != enabled)
        {
          behaviour.gameObject.SetActive(enabled);
        }
      }

      StartCoroutine(LayoutHelper.ChangeUpdate(GetComponentInChildren<VerticalLayoutGroup>()));

      // Listener exceptions are only logged, so the method still returns true once the page has
      // changed.
      try
      {
        onPageTypeSwitched?.Invoke();
      }
      catch (Exception e)
      {
        Debug.LogException(e);
      }

      return true;
    }



    private async Task LogInAsync()
    {
      try
      {
        // Switching to LoggingIn first starts the code box or success wait before the web-view
        // login runs.
        PageType = LoginPageType.LoggingIn;


        await RentadexUser.LogInByWebView(OpenURLByWebView, OnLoginResponse);

      }
      catch (Exception e)
      {
        Debug.LogException(e);
        OnLoginFailed();
        // Rethrows after showing Error; callers that discard the task, like InspectorStartLogin,
        // see only the log.
        throw;
      }
    }

    public async Task LogInWithoutWebViewAsync()
    {
      try
      {
        MireVioUser.isLoggingIn = false;
        PageType = LoginPageType.LoggingIn;

        await MireVioUser.LogIn(OnLoginResponse);

      }
      catch (Exception e)
      {

        Debug.LogException(e);
        OnLoginFailed();
        throw;
      }
    }

    /// <summary>
    /// Expects a WebViewHandler on the same GameObject.
    /// </summary>
    async void OpenURLByWebView(string url, UnityAction closeCallback = null)
    {
     
      await GetComponent<WebViewHandler>().OpenURLByWebView(url, closeCallback);

    }
    private async Task RefreshLoginAsync()
    {
      try
      {
        await RentadexUser.GetRefreshToken(OnLoginResponse);
      }
      catch (Exception e)
      {
        Debug.LogException(e);
        OnLoginFailed();
        throw;
      }
    }

    private void OnLoginFailed()
    {
      PageType = LoginPageType.Error;
    }

    private void OnLoginResponse(object response)
    {

      // A device-code response puts the user code in both the code text and the web view; token
      // responses are only logged, and any other object is ignored.
      if (response is OAuthDeviceCodeResponse)
      {
        var deviceCodeResponse = (OAuthDeviceCodeResponse)response;
        deviceCode = deviceCodeResponse.user_code;
        codeText.text = deviceCode;
        this.GetComponent<WebViewHandler>().UpdateDeviceCodeText(deviceCode);
        Debug.Log("device code " + deviceCode);
      }
      else
      {
        if (response is AccessTokenResponse)
        {
          var accessTokenResponse = response as AccessTokenResponse;

          Debug.Log("access token response. expires_in:" + accessTokenResponse.expires_in);
        }
        else
        {
          if (response is RefreshTokenResponse)
          {
            var refreshTokenResponse = response as RefreshTokenResponse;

            Debug.Log("refresh token response. expires_in:" + refreshTokenResponse.expires_in);
          }
          else
          {
            return;
          }
        }
      }
    }


    private void OnUnauthorizedAccess()
    {
      PageType = LoginPageType.NoAccess;
    }

    /// <summary>
    /// Public entry points for UnityEvents wired in the inspector, such as the page buttons'
    /// onClick.
    /// </summary>
    public void InspectorStartLogin()
    {
      _ = LogInAsync();
    }

    public void InspectorOpenURL(string url)
    {
      OpenURLByWebView(url);
    }

    public void InspectorSetPageType(LoginPageType pageType)
    {
      PageType = pageType;
    }

    public void InspectorQuit()
    {
      Application.Quit();
    }
  }

	/// <summary>
	/// Bits that combine into masks; Success uses bit 30, and All = -1 sets every bit, so it
	/// matches any flag other than None.
	/// </summary>
	[Serializable, Flags]
	public enum LoginPageTypeFlags
	{
		None		= 0,
		LogIn		= (1 << 0),
		LoggingIn	= (1 << 1),
		NoAccess	= (1 << 2),
		Error		= (1 << 3),
		Success		= (1 << 30),
		All			= -1,
	}

	/// <summary>
	/// These numbers differ from the flag bits (NoAccess is 3 against flag 4, Success 1000 against
	/// bit 30), so ToFlags converts between them.
	/// </summary>
	[Serializable]
	public enum LoginPageType
	{
		None		 	= 0,
		LogIn		 	= 1,
		LoggingIn		= 2,
		NoAccess	 	= 3,
		Error		 	= 4,
		NoInternetError = 5,
		Success		 	= 1000,
	}
}
