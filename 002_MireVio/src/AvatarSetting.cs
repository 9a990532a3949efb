using System;
using System.Collections.Generic;
using System.IO;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class AvatarSettings
{
    public float Scale { get; set; }
    public float ArmSpacing { get; set; }
    public float LegSpacing { get; set; }
    public float RootHeight { get; set; }
    public Dictionary<string, List<AnimationSetting>> Animations { get; set; }

    public AvatarSettings()
    {
        Scale = 1;
        ArmSpacing = 0;
        LegSpacing = 0;
        RootHeight = 0;
        Animations = new Dictionary<string, List<AnimationSetting>>();
    }
}

[Serializable]
[System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
public class AvatarData
{
    [Newtonsoft.Json.JsonPropertyAttribute("id", Required = Newtonsoft.Json.Required.Always)]
    public double Id { get; set; }

    public float Scale { get; set; }

    [Newtonsoft.Json.JsonPropertyAttribute("armSpacing", Required = Newtonsoft.Json.Required.Always)]
    public float ArmSpacing { get; set; }

    [Newtonsoft.Json.JsonPropertyAttribute("legSpacing", Required = Newtonsoft.Json.Required.Always)]
    public float LegSpacing { get; set; }

    [Newtonsoft.Json.JsonPropertyAttribute("rootHeight", Required = Newtonsoft.Json.Required.Always)]
    public float RootHeight { get; set; }

    [Newtonsoft.Json.JsonPropertyAttribute("animations", Required = Newtonsoft.Json.Required.Always)]
    public Dictionary<string, List<AnimationSetting>> Animations { get; set; }
}

[Serializable]
public class AnimationSetting
{
    public string Name;
    public float Frequency;
    public float Intensity;
}

public static class AvatarSettingAPI
{
    const string DEFAUlT_FILE_NAME = "DefaultAvatarSettings.json";
    const string LOCAL_FILE_NAME = "LocalAvatarSetting.json";

    static bool isLocal = false;

    [Serializable]
    public class LocalAvatars
    {
        public List<AvatarData> avatars;
    }

    static LocalAvatars _localAvatars;
    static AvatarData _defaultAvatarData;
    public static AvatarData DefaultAvatarData
    {
        get
        {

            if (_defaultAvatarData == null)
            {
                string filePath = Path.Combine(Application.streamingAssetsPath, DEFAUlT_FILE_NAME);
                if (File.Exists(filePath))
                {
                    string content = File.ReadAllText(filePath);
                    _defaultAvatarData = JsonConvert.DeserializeObject<AvatarData>(content);
                }
            }

            return _defaultAvatarData;
        }
    }

    public static LocalAvatars localAvatars
    {
        get
        {
            if (_localAvatars == null)
            {
                _localAvatars = ReadAndLoadListJson();
            }
            return _localAvatars;
        }
    }

    public static LocalAvatars ReadAndLoadListJson()
    {
        string filePath = Path.Combine(Application.streamingAssetsPath, LOCAL_FILE_NAME);

        if (File.Exists(filePath))
        {
            string content = File.ReadAllText(filePath);
            return JsonConvert.DeserializeObject<LocalAvatars>(content);
        }
        else
        {
            Debug.Log($"cant find json at {filePath}");
        }
        return null;
    }

    public static bool SaveAvatarSettingsAsync(double Id, AvatarSettings avatarSettings)
    {
        if (isLocal)
        {


            // find the existing avatar settings
            var found = Array.Find(_localAvatars.avatars.ToArray(), element => element.Id == Id);
            if (found != null)
            {
                found.Animations = avatarSettings.Animations;
                found.ArmSpacing = avatarSettings.ArmSpacing;
                found.LegSpacing = avatarSettings.LegSpacing;
                found.RootHeight = avatarSettings.RootHeight;
                found.Scale = avatarSettings.Scale;
            }
            else
            {
                Debug.Log("cant find existing avatar. Add to the list");
                _localAvatars.avatars.Add(new AvatarData
                {
                    Id = Id,
                    ArmSpacing = avatarSettings.ArmSpacing,
                    LegSpacing = avatarSettings.LegSpacing,
                    RootHeight = avatarSettings.RootHeight,
                    Scale = avatarSettings.Scale,
                    Animations = avatarSettings.Animations,
                });
            }
            if (_localAvatars != null)
            {
                Debug.Log($"save to local for avatar id {Id} {avatarSettings.RootHeight}");
                SaveSettings(localAvatars);
                return true;
            }
        }

        return false;

    }

    public static AvatarSettings GetAvatarSettings(double Id)
    {
        AvatarSettings rtn = new AvatarSettings();

        int index = localAvatars == null ? -1 : Array.FindIndex(localAvatars.avatars.ToArray(), element => element.Id == Id);
        if (index < 0 && _localAvatars!=null && _localAvatars.avatars.Count > 0)
        {
            index = 0;
        }
        if (index > -1)
        {
            var data = _localAvatars.avatars[index];
            rtn.Animations = new Dictionary<string, List<AnimationSetting>>(data.Animations);
            rtn.ArmSpacing = data.ArmSpacing;
            rtn.LegSpacing = data.LegSpacing;
            rtn.RootHeight = data.RootHeight;
            rtn.Scale = data.Scale;
        }

        return rtn;
    }

    public static AvatarSettings DefaultSettings
    {
        get
        {
            return new AvatarSettings
            {
                Animations = JsonConvert.DeserializeObject<Dictionary<string, List<AnimationSetting>>>(JsonConvert.SerializeObject(DefaultAvatarData.Animations)),
                ArmSpacing = DefaultAvatarData.ArmSpacing,
                LegSpacing = DefaultAvatarData.LegSpacing,
                RootHeight = DefaultAvatarData.RootHeight,
                Scale = DefaultAvatarData.Scale
            };
        }
    }

    private static void SaveSettings(LocalAvatars localAvatars)
    {
        string filePath = Path.Combine(Application.streamingAssetsPath, LOCAL_FILE_NAME);
        string json = JsonConvert.SerializeObject(localAvatars);
        File.WriteAllText(filePath, json);
    }
}
