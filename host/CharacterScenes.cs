// The preset characters' scenes, as their scene files would hold them: the conversation loop's
// components (GameManager, SpeechRecognition, ChatHandler with its history, SpeechSynthesis, the
// subtitles, lip sync and eyes, KnowledgeGrabber), the system chimes and the character with its
// behaviour and Animancer clips. Art is a blank placeholder: clips have a length, meshes only blend
// shape names, sounds only samples.
using System;
using System.Collections.Generic;
using Animancer;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class CharacterScenes
    {
        /// <summary>The mouth blend shapes that lip sync drives, by viseme group, and the blink.</summary>
        static readonly (VisemeGroup group, string shape)[] mouth =
        {
            (VisemeGroup.A, "Mouth_A"), (VisemeGroup.I, "Mouth_I"), (VisemeGroup.U, "Mouth_U"),
            (VisemeGroup.E, "Mouth_E"), (VisemeGroup.O, "Mouth_O"), (VisemeGroup.S, "Mouth_S"),
        };

        public static void Register()
        {
            Scenes.Register("Andi", () => PresetScenes.Matchers(BuildCharacter<AndiBehavior>("Andi",
                "You are Andi, a friendly android who answers questions about the world with curiosity.")));
            PresetScenes.Register();
        }

        public static AnimationClip Clip(string name, float length)
        {
            var clip = new AnimationClip { name = name };
            Build.Set(clip, "m_Length", length);
            return clip;
        }

        public static ClipTransition Transition(string name, float length)
            => (ClipTransition)Build.New(typeof(ClipTransition), new { _Clip = Clip(name, length) });

        static AudioSource Chime(string name)
        {
            var source = Build.Node(name).Add<AudioSource>();
            source.clip = AudioClip.Create(name, 4800, 1, 24000, false);
            return source;
        }

        /// <summary>One preset character's scene with its behaviour of type T; its face has the given blend shapes too.</summary>
        public static T BuildCharacter<T>(string name, string instruction, params string[] shapes) where T : BaseCharacterBehavior
        {
            var (listening, thinking, recognition, synthesis, chatHandler) = BuildConversation();
            var behaviour = BuildModel<T>(name, instruction, synthesis, listening, thinking, shapes);
            AppShell.Stage();
            Build.Node("Game Manager").Add<GameManager>(new { speechRecognition = recognition, chatHandler, characterBehavior = behaviour });
            return behaviour;
        }

        /// <summary>The conversation loop's components but the game manager: chimes, subtitles, speech, chat and knowledge.</summary>
        public static (AudioSource, AudioSource, SpeechRecognition, SpeechSynthesis, ChatHandler) BuildConversation()
        {
            var listening = Chime("Listening Chime");
            var thinking = Chime("Thinking Chime");

            var canvas = Build.Node("Subtitles Canvas");
            var subtitle = Build.Node("Subtitle", canvas);
            var subtitles = subtitle.Add<ResponseSubtitles>(new
            {
                textUI = Build.Text("Text", subtitle),
                subtitleTransform = (RectTransform)subtitle.transform,
                subtitleBackground = subtitle.Add<RawImage>(),
                subtitleConfig = new ResponseSubtitles.SubtitleConfig { active = true, subtitleBreakTime = 3, subtitleSize = 1, textColor = Color.white },
            });

            var speech = Build.Node("Speech");
            var recognition = speech.Add<SpeechRecognition>();
            var synthesis = speech.Add<SpeechSynthesis>(new
            {
                audioSource = speech.Add<AudioSource>(), responseSubtitles = subtitles,
                wordReplacement = new StringStringDictionary(), phenomeReplacement = new StringStringDictionary(),
            });
            Build.Set(subtitles, "speechSynthesis", synthesis);

            var chat = Build.Node("Chat");
            var chatHandler = chat.Add<ChatHandler>(new { history = new MessageHistory { maxSavedMessages = 12, messageList = new List<ChatGPTMessageModel>() } });
            chat.Add<KnowledgeGrabber>();
            return (listening, thinking, recognition, synthesis, chatHandler);
        }

        /// <summary>A character with its face, lip sync, eyes, Animancer and behaviour of type T; synthesis and chimes may be left for the behaviour to find.</summary>
        public static T BuildModel<T>(string name, string instruction, SpeechSynthesis synthesis = null, AudioSource listening = null, AudioSource thinking = null, params string[] shapes) where T : BaseCharacterBehavior
        {
            var character = Build.Node(name);
            var mesh = new Mesh { name = name + " Face" };
            foreach (var (_, shape) in mouth) mesh.AddBlendShapeFrame(shape, 100, null, null, null);
            mesh.AddBlendShapeFrame("Blink", 100, null, null, null);
            foreach (var shape in shapes) mesh.AddBlendShapeFrame(shape, 100, null, null, null);
            var face = Build.Node("Face", character).Add<SkinnedMeshRenderer>();
            face.sharedMesh = mesh;

            var visemes = new VisemeGroupTargetDict();
            foreach (var (group, shape) in mouth) visemes[group] = new BlendshapeTarget { name = shape, value = 80 };
            var lipSync = character.Add<LipSync>(new
            {
                blendshapeLerper = new BlendshapeLerper { meshRenderer = face, extraRenderers = new List<SkinnedMeshRenderer>(), lerpSpeed = 20 },
                visemeShapes = visemes,
            });
            if (synthesis != null) synthesis.visemeReceiver = lipSync;
            var lookTarget = Build.Node("Look Target", character);
            character.Add<EyeMovement>(new
            {
                eyes = new Transform[0], lookTarget = lookTarget.transform, randomPosFrequencyRange = new Vector2(1, 3),
                lerper = new BlendshapeLerper { meshRenderer = face, extraRenderers = new List<SkinnedMeshRenderer>(), lerpSpeed = 20, blendshapeNames = new List<string> { "Blink" } },
                blinkDuration = 0.1f, blinkFrequencyRange = new Vector2(2, 5),
            });
            var animancer = character.Add<AnimancerComponent>();

            var persona = new Persona { language = Language.English, systemInstructionCustomizable = instruction };
            persona.languageStyles[Language.English] = new LanguageStyle();
            return character.Add<T>(new
            {
                speechSynthesis = synthesis, persona, animancer,
                defaultAnimation = Transition("Idle", 4), thinkingAnimation = Transition("Think", 2),
                actionsInUserInput = new List<CharacterAction>(), actionsInResponse = new List<CharacterAction>(),
                listeningChime = listening, thinkingChime = thinking,
            });
        }
    }
}
