/*
 * Drives the running program through text commands (click, select, key, show) and checks that
 * settings, analytics consent, remote config, toasts and views behave as expected and survive a
 * restart. Each test starts the program with StartWith or Start, advances the engine with Frame,
 * RunFor or RunUntil, and reads the rendered UI from the text that "show" returns. RemoteConfig
 * writes a changed copy of the repository's remote config JSON into the test folder and points an
 * environment variable at it, and Dispose clears that variable. Tests that call Start a second
 * time rely on what the earlier run saved.
 */
using System;
using System.IO;
using System.Linq;
using Host;
using MireVio.Blocks;
using Newtonsoft.Json.Linq;
using StandIn;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SettingsTests : ServerTest
    {
        /// <summary>
        /// Path prefix for controls inside the settings popup; the trailing slash lets a child path
        /// such as "Full Screen/Toggle" be appended directly.
        /// </summary>
        const string Settings_ = "DMA Canvas/Settings Popup/Container/";
        const string Page = "DMA Canvas/Select Page/";

        /// <summary>
        /// Lets 0.3 seconds of engine time pass after the click so the popup can appear, then
        /// returns its rendered text so callers can check which rows are present.
        /// </summary>
        static string OpenSettings()
        {
            Run("click " + Page + "Side Buttons/Settings");
            Engine.RunFor(0.3);
            return Run("show DMA Canvas/Settings Popup");
        }

        /// <summary>The remote config data with changes, served from this test's folder.</summary>
        void RemoteConfig(Action<JObject> change)
        {
            // Always starts from the repository's stubs copy, so every test begins from the same
            // baseline and not from a file an earlier test changed.
            var data = JObject.Parse(File.ReadAllText(Path.Combine(Boot.RepositoryRoot(), "stubs", "Unity", "RemoteConfig.json")));
            change(data);
            File.WriteAllText(Path.Combine(Folder, "remote.json"), data.ToString());
            // The variable is set only after the file has been written, so anything that reads it
            // finds the changed data.
            Environment.SetEnvironmentVariable("STANDIN_REMOTE_CONFIG", Path.Combine(Folder, "remote.json"));
        }

        public override void Dispose()
        {
            // Cleared before the base cleanup so a later test in the same process does not load
            // this test's changed config.
            Environment.SetEnvironmentVariable("STANDIN_REMOTE_CONFIG", null);
            base.Dispose();
        }

        [Fact]
        public void SettingsKeepTogglesAndTheCharacterLaunchedOnStart()
        {
            StartWith();
            OpenSettings();
            Run("click " + Settings_ + "Full Screen/Toggle");
            Assert.True(UnityEngine.Screen.fullScreen);
            Assert.Equal(1920, UnityEngine.Screen.width);
            Run("click " + Settings_ + "Always Listening/Toggle");
            // Waits until the dropdown's options include the name at index 3, so the select on the
            // next line has that option to pick.
            Assert.True(Engine.RunUntil(() => Run("show " + Settings_ + "Launch On Start").Contains("Android Andi")));
            Run("select " + Settings_ + "Launch On Start/Dropdown 3");

            // A second Start without StartWith; everything checked after it must have been kept
            // from the first run, and the wait gives the chosen character up to 15 seconds to
            // launch.
            Start();
            Assert.True(Engine.RunUntil(() => Commands.Find("Andi") != null, 15));
            Assert.True(UnityEngine.Screen.fullScreen);
            OpenSettings();
            Assert.Contains("[toggle on]", Run("show " + Settings_ + "Full Screen"));
            Assert.Contains("[toggle on]", Run("show " + Settings_ + "Always Listening"));
            // Index 3 of four options, with None at index 0, shows the earlier choice was
            // restored.
            Assert.Contains("[dropdown 3: None | Uncle Rabbit | Little Inu | Android Andi]", Run("show " + Settings_ + "Launch On Start"));
        }

        [Fact]
        public void MicrophonePickerListsTheDevicesAndStoresTheChosenId()
        {
            StartWith();
            OpenSettings();
            // The device list is polled because it may fill after the popup opens; index 0 is
            // selected at first.
            Assert.True(Engine.RunUntil(() => Run("show " + Settings_ + "Microphone").Contains("[dropdown 0: Stand-in Microphone | Stand-in Headset Microphone]")));
            Run("select " + Settings_ + "Microphone/Dropdown 1");
            // The id is polled because it is stored only once the selection has been handled; the
            // name is checked after it.
            Assert.True(Engine.RunUntil(() => MicrophoneSettings.DefaultMicrophoneUID == "standin-mic-2"));
            Assert.Equal("Stand-in Headset Microphone", MicrophoneSettings.DefaultMicrophoneName);
        }

        [Fact]
        public void SpaceTogglesTheSubtitlesAndSavesTheirConfig()
        {
            string file = Path.Combine(Settings.StreamingAssetsPath, "subtitle_config.txt");
            // Rewrites the config on disk before starting so the subtitles begin hidden at y 77,
            // which shows the stored values are read rather than defaults.
            File.WriteAllText(file, File.ReadAllText(file).Replace("\"active\": true", "\"active\": false").Replace("120.0", "77.0"));
            StartWith();
            Pick<AndiBehavior>("Character Button(Clone)#3");
            var subtitle = (RectTransform)Commands.Find("Subtitles Canvas/Subtitle").transform;
            // Hidden subtitles are shown by a zero scale, not by deactivating the object.
            Assert.Equal(Vector3.zero, subtitle.localScale);
            Assert.Equal(77f, subtitle.anchoredPosition.y);
            Run("key Space");
            // One frame lets the key press be handled before the scale and the saved file are
            // checked.
            Engine.Frame();
            Assert.Equal(Vector3.one, subtitle.localScale);
            Assert.True((bool)JObject.Parse(File.ReadAllText(file))["active"]);
        }

        [Fact]
        public void AnalyticsConsentIsAskedOnceAndEventsAreRecordedOnlyAfterYes()
        {
            // Cleared so events from earlier tests cannot satisfy the checks below.
            AnalyticsLog.Clear();
            Start();
            LogIn();
            Engine.Frame();
            Assert.Contains("Help us improve", Run("show DMA Canvas/PopUps"));
            Run("click DMA Canvas/PopUps/Analytics/Yes");
            // Answering Yes records nothing by itself.
            Assert.Empty(AnalyticsLog.Events);

            // Logging out and back in with the same account must not ask for consent again.
            Run("click " + Page + "Side Buttons/Log Out");
            Run("click DMA Canvas/PopUps/LogOut/Yes");
            Assert.True(Engine.RunUntil(() => Screen().Contains("Log in to your account")));
            LogIn();
            Engine.Frame();
            Assert.DoesNotContain("Help us improve", Run("show DMA Canvas/PopUps"));
            Pick<AndiBehavior>("Character Button(Clone)#3");
            // Exactly two events, in this order, with the started character's name as a parameter
            // of the second.
            Assert.Equal(new[] { "loginSuccess", "characterStarted" }, AnalyticsLog.Events.Select(e => e.name));
            Assert.Equal("Android Andi", AnalyticsLog.Events[1].parameters["character_name"]);
            AnalyticsLog.Clear();
            // After a restart the saved consent still holds, so a login event is recorded again
            // within 10 seconds.
            Start();
            Assert.True(Engine.RunUntil(() => AnalyticsLog.Events.Any(e => e.name == "loginSuccess"), 10));

            Run("click " + Page + "Side Buttons/Log Out");
            Run("click DMA Canvas/PopUps/LogOut/Yes");
            Assert.True(Engine.RunUntil(() => Screen().Contains("Log in to your account")));
            // A different sign-in account is asked again, and answering No turns collecting off.
            Store.Options.SignInEmail = "other@example.com";
            LogIn();
            Engine.Frame();
            Run("click DMA Canvas/PopUps/Analytics/No");
            Assert.False(AnalyticsLog.Collecting);
        }

        [Fact]
        public void AnalyticsNoIsKeptAndNothingIsRecorded()
        {
            AnalyticsLog.Clear();
            StartWith(answer: "No");
            Start();
            // Waits until the login page is gone, then half a second more so a late consent popup
            // would have time to appear.
            Assert.True(Engine.RunUntil(() => !Screen().Contains("Login Page"), 10));
            Engine.RunFor(0.5);
            Assert.DoesNotContain("Help us improve", Run("show DMA Canvas/PopUps"));
            Pick<AndiBehavior>("Character Button(Clone)#3");
            Assert.False(AnalyticsLog.Collecting);
            Assert.Empty(AnalyticsLog.Events);
        }

        [Fact]
        public void RemoteConfigSetsTheBoilerplatesAndShowsTheServiceDownPopup()
        {
            // Both the service-down flag and the intro text come from the changed remote config.
            RemoteConfig(data =>
            {
                data["ServiceDownConfig"]["show"] = true;
                data["DefaultSystemInstructionIntroBoilerplate"] = "Speak like a pirate.";
            });
            Start();
            Assert.True(Engine.RunUntil(() => Run("show DMA Canvas/PopUps").Contains("Rentadex is experiencing issues")));
            Assert.Equal("Speak like a pirate.", BaseCharacterBehavior.DefaultSystemInstructionIntroBoilerplate);
            // Choosing No on the service-down popup makes the program quit.
            Run("click DMA Canvas/PopUps/ServiceDown/No");
            Assert.True(Engine.RunUntil(() => Engine.HasQuit));
        }

        [Fact]
        public void TierAccessFollowsTheRemoteConfigAndInternalAccounts()
        {
            // The flag is set to true beforehand so the check below shows that loading the config
            // turns it off.
            RemoteConfig(data => data["FreeTierUserAccess"]["PermanentLogin"] = false);
            MireVioUser.isPermanentLogin = true;
            StartWith();
            var access = RemoteConfigManager.instance.CurrentUserTierAccess;
            Assert.Equal(3, access.CustomCharacterMax);
            Assert.False(MireVioUser.isPermanentLogin);
            // With permanent login not allowed, its row is absent from the settings popup.
            Assert.DoesNotContain("Permanent Login", OpenSettings());

            Run("click " + Page + "Side Buttons/Log Out");
            Run("click DMA Canvas/PopUps/LogOut/Yes");
            Assert.True(Engine.RunUntil(() => Screen().Contains("Log in to your account")));
            // Switches to another account before logging in again, so the tier access is worked
            // out afresh.
            Store.Options.SignInEmail = "staff@company.example";
            Store.Grant(Store.Options.SignInEmail, "SHOPIFY", "RENTADEX_PRO"); // a tier change applies the access; an internal account keeps five
            LogIn();
            access = RemoteConfigManager.instance.CurrentUserTierAccess;
            // All three limits are compared in one tuple: 5 characters, 5 avatars and permanent
            // login allowed.
            Assert.Equal((5, 5, true), (access.CustomCharacterMax, access.CustomAvatarMax, access.PermanentLogin));
        }

        [Fact]
        public void ContactSalesMailAndToasts()
        {
            Start();
            // A toast is already shown at start, before any login.
            Assert.Contains("SelectLF", Run("show DMA Canvas/Toasts"));
            LogIn();
            OpenSettings();
            Run("click " + Settings_ + "Contact Sales");
            Assert.Equal("mailto:sales@vendor.example?subject=Rentadex Upgrade&body=", Engine.OpenedUrls.Last());

            // The error toast shows at once; after 3.5 seconds of engine time it is gone and the
            // upgrade toast's text is shown.
            ToastManager.ShowToastWMsgEvent(ToastManager.ToastType.Error, "Name is required");
            ToastManager.ShowToastEvent(ToastManager.ToastType.UpgradeBridge);
            Assert.Contains("Name is required", Run("show DMA Canvas/Toasts"));
            Engine.RunFor(3.5);
            string toasts = Run("show DMA Canvas/Toasts");
            Assert.DoesNotContain("Name is required", toasts);
            Assert.Contains("or newer is required", toasts);
        }

        [Fact]
        public void ViewsFollowTheCharacterSceneFullScreenAndPause()
        {
            StartWith();
            // The version label is created as a clone on the main canvas.
            Assert.Contains("Text \"v1.0.0\"", Run("show DMA Canvas/CurrentVersion(Clone)"));
            Pick<AndiBehavior>("Character Button(Clone)#3");
            Assert.DoesNotContain("Character Preview", Screen());
            Assert.Contains("2D Side View [image 544x724]", Screen());
            // Full screen swaps the 544x724 side view for a 1920x1080 view, and Escape swaps it
            // back and leaves full screen.
            Run("click " + Page + "2D Side View/Full Screen");
            Engine.Frame();
            Assert.Contains("2D Full Screen View [image 1920x1080]", Screen());
            Assert.True(UnityEngine.Screen.fullScreen);
            Run("key Escape");
            Engine.Frame();
            Assert.DoesNotContain("2D Full Screen View", Screen());
            Assert.Contains("2D Side View [image 544x724]", Screen());
            Assert.False(UnityEngine.Screen.fullScreen);
            Run("click " + Page + "Conversation Controls/Pause");
            Assert.Contains("Paused", Run("show " + Page + "2D Side View"));
        }
    }
}
