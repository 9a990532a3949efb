using System;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Authentication;
using Unity.Services.RemoteConfig;
using UnityEngine;

public partial class RemoteConfigTest : MonoBehaviour
{
   

    /// <summary>
    /// Without internet the services are not initialised, yet the fetch below is still attempted.
    /// </summary>
    async Task Awake() //Awake is called when the script instance is being loaded.
    {
        if (Unity.Services.RemoteConfig.Utilities.CheckForInternetConnection()) //This function checks if you have internet connection and returns a bool
        {
            await InitializeRemoteConfigAsync(); //Since we have Internet access, we continue loading the script and initializing the Remote Config service.
        }

        // Subscribed before fetching so the first completed fetch is handled.
        RemoteConfigService.Instance.FetchCompleted += ApplyRemoteConfig; //We subscribe a method to FetchCompleted, so when fetch method is successful (FetchConfigsAsync) it will call our method we subscribe.
        
        //This is the proper way to fetch configs from Remote Config (Game Overrides - YOUR_PROJECT_NAME > Remote Config > Config assignments), use this if you want Segmentation and Player Targeting to be taken into account
        await RemoteConfigService.Instance.FetchConfigsAsync(new userAttributes(), new appAttributes());
    }
    
    private async Task InitializeRemoteConfigAsync()
    {
        // initialize handlers for unity game services
        await UnityServices.InitializeAsync();

        // remote config requires authentication for managing environment information
        if (!AuthenticationService.Instance.IsSignedIn)
        {
            await AuthenticationService.Instance.SignInAnonymouslyAsync();
        }
    }
    
    /// <summary>
    /// Runs after each successful fetch; it only reads and logs the countdown-timer flag,
    /// defaulting to false when the key is missing.
    /// </summary>
    void ApplyRemoteConfig(ConfigResponse configResponse)//This method will be called once the fetch is successful.
    {

        print("<color=green>Got remote config</color>");
        print(configResponse);

        //read GUI Display Settings
        bool showCountdownTimer = RemoteConfigService.Instance.appConfig.GetBool("ShowCountdownTimer",false);
        print($"countdown timer: {showCountdownTimer}");
    }
}
