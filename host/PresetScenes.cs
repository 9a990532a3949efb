// The preset characters' own parts as their scene files would hold them, on the conversation loop of
// CharacterScenes: the matchers and replacers wired into Andi's and Uncle Rabbit's actions; Uncle
// Rabbit's poses, emotions, gloves, spin, gifts, carrot cursor and scene effects; Little Inu's
// emotions, thought bubble, texting, music and day cycle; and the built-in models Fish, Schoolboy K
// and Sugar Cube (the remote config's models 4 to 6) as Addressables for the custom characters'
// model switcher. Art is a blank placeholder; sounds are plain tones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Animancer;
using CrazyMinnow.SALSA;
using Klak.Motion;
using RootMotion.FinalIK;
using StandIn;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using VRM;
using static CharacterAction.MatchMethod;
using Object = UnityEngine.Object;

namespace Host
{
    /// <summary>
    /// Builds the preset character scenes and three more built-in models from code, as their scene
    /// files would hold them. Register records a builder for each scene and model; the gift and
    /// ball prefabs are made there once and captured by the rabbit scene's builder. Small helpers
    /// make nodes, props, tones, blend-shape lerpers and keyword actions whose events call
    /// component methods through persistent calls. Matchers adds the time, name, weather and
    /// hologram actions. The rabbit scene ends by calling Components.Rabbit. BuiltInModels adds
    /// models 4 to 6 to the custom switcher's references under the same double ids the Addressables
    /// use.
    /// </summary>
    public static class PresetScenes
    {
        /// <summary>The built-in models of these characters by the remote config's model id, after the custom page's own.</summary>
        static readonly (double id, Func<GameObject> build)[] models = { (4, Fish), (5, SchoolboyK), (6, SugarCube) };

        /// <summary>
        /// The same list names the gift prefabs in Register and the GiftManager's prefabNames, so
        /// the name at index i belongs to gifts[i].
        /// </summary>
        static readonly string[] giftNames = { "apple", "carrot", "banana", "cookie", "flower" };
        /// <summary>
        /// Short names for the two timings: Heard runs when the user's input is recognized,
        /// Responds when the character responds.
        /// </summary>
        const TriggerTiming Heard = TriggerTiming.UserInputRecognized, Responds = TriggerTiming.CharacterResponds;

        public static void Register()
        {
            // Each name gets one prefab built by Prop; the list is made once here and handed to
            // every build of the rabbit scene.
            var gifts = giftNames.Select(n => Scenes.Prefab(() => Prop(n, null).gameObject)).ToList();
            var ball = Scenes.Prefab(() => Prop("ball", null).gameObject);
            Scenes.Register("Uncle Rabbit", () => UncleRabbit(gifts, ball));
            Scenes.Register("Little Inu", LittleInu);
            // Each model is registered as "Model " plus its id, so 4 gives "Model 4", with a 2 by
            // 2 texture named "model_preview_4" as its preview.
            foreach (var (id, build) in models)
            {
                Scenes.Addressable("Model " + id, Scenes.Prefab(build));
                Scenes.Addressable("model_preview_" + id, new Texture2D(2, 2) { name = "model_preview_" + id });
            }
        }

        /// <summary>Gives the custom characters' model switcher these built-in models' references by model id.</summary>
        public static void BuiltInModels(IDictionary references)
        {
            // The ids are doubles, so these keys match the ones CustomPage writes for 1 to 3.
            foreach (var (id, _) in models) references[id] = new AssetReference("Model " + id);
        }

        // ---- building blocks ----
        static GameObject Node(string name, GameObject parent, float x = 0, float y = 0, float z = 0, bool active = true)
        {
            // Wraps the shared node helper with a local position; every position in this file is
            // therefore relative to the parent, or world space when the parent is null.
            var go = Build.Node(name, parent, active);
            go.transform.localPosition = new Vector3(x, y, z);
            return go;
        }

        static MeshRenderer Prop(string name, GameObject parent, float x = 0, float y = 0, float z = 0) => Node(name, parent, x, y, z).Add<MeshRenderer>();

        /// <summary>
        /// Length defaults to 2, so Clip("Listen L") is two long while the idles pass their own.
        /// </summary>
        static ClipTransition Clip(string name, float length = 2) => CharacterScenes.Transition(name, length);

        /// <summary>A sound of a tone whose loudness swells twice a second.</summary>
        internal static AudioClip Tone(string name, float seconds, float hz = 440)
        {
            // Mono at 24000 samples per second, so seconds sets the sample count: 0.5 gives 12000
            // samples.
            var clip = AudioClip.Create(name, (int)(24000 * seconds), 1, 24000, false);
            // A sine at hz, scaled by 0.4 and by an envelope 0.6 + 0.4 sin(4π·i/24000). The
            // envelope repeats every 12000 samples, twice a second, and swings the peak between
            // 0.08 and 0.4.
            clip.SetData(Enumerable.Range(0, clip.samples).Select(i => 0.4f * Mathf.Sin(2 * Mathf.PI * hz * i / 24000f) * (0.6f + 0.4f * Mathf.Sin(4 * Mathf.PI * i / 24000f))).ToArray(), 0);
            return clip;
        }

        /// <summary>
        /// The character must have a child named Face with a SkinnedMeshRenderer, or Find returns
        /// null and GetComponent throws; the listed shapes are the ones lerped, at speed 5, with no
        /// extra renderers.
        /// </summary>
        static BlendshapeLerper Lerper(GameObject character, params string[] shapes) => new BlendshapeLerper
        {
            meshRenderer = character.transform.Find("Face").GetComponent<SkinnedMeshRenderer>(),
            extraRenderers = new List<SkinnedMeshRenderer>(), lerpSpeed = 5, blendshapeNames = shapes.ToList(),
        };

        /// <summary>
        /// Keywords are one string with a phrase per line: "want a carrot\nhungry" matches either
        /// phrase.
        /// </summary>
        static CharacterAction Act(string keywords, CharacterAction.MatchMethod method, params ActionEvent[] events)
            => new CharacterAction { keywords = keywords, matchMethod = method, events = events.ToList() };

        /// <summary>An action event whose unity event calls target's method, as the scene wires it.</summary>
        static ActionEvent On(TriggerTiming when, Object target, string method, object argument = null)
        {
            // The event gets a fresh UnityEvent so the persistent call below has something to add
            // to.
            var e = new ActionEvent { triggersWhen = when, unityEvents = new UnityEvent<StringWrapper, StringWrapper>() };
            // An argument, when given, goes with the persistent call, as the ball prefab does
            // below.
            e.unityEvents.AddPersistentCall(target, method, argument);
            return e;
        }

        /// <summary>An action found by the character's own matcher, which replaces the prompt.</summary>
        static CharacterAction Matched(Object c, string matcher, string replacement, params ActionEvent[] events)
        {
            // Keywords stay empty because a Custom action is decided by the character's matcher
            // method wired below, not by phrases.
            var action = Act("", CharacterAction.MatchMethod.Custom, events);
            action.replacementMessage = replacement;
            action.customMatcher = new UnityEvent<string, BoolWrapper>();
            action.customMatcher.AddPersistentCall(c, matcher);
            return action;
        }

        /// <summary>The reply's bracketed verbs that set an emotion: joy, anger, sorrow and fun, by the character's own names.</summary>
        static IEnumerable<CharacterAction> Emotions(Object c, params string[] names)
            => new[] { "laugh\nsmile\ngrin", "angry\nfrown\ngrumble", "sad\ncry\nsigh", "joke\nplay\nwink" }
                .Select((verbs, i) => Act(verbs, InBrackets, On(Responds, c, "SetEmotion", names[i])));

        /// <summary>The matchers and replacers that Andi and Uncle Rabbit share (the time, names, the weather, the hologram).</summary>
        public static T Matchers<T>(T c, params ActionEvent[] onHologram) where T : BaseCharacterBehavior
        {
            // Appended to the character's existing user-input actions; only the hologram action
            // gets the extra events passed as onHologram, such as the rabbit's logo toggle.
            c.actionsInUserInput.AddRange(new[]
            {
                Act("what time is it\nwhat's the time", Contains, On(Heard, c, "ReplacerWhatTimeIsIt")),
                Act("my name is\nplease call me", Contains, On(Heard, c, "ReplacerMyNameIs")),
                Act("what's the weather in\nwhat is the weather in\nwhat's the forecast in\nwhat is the forecast in\ntell me the weather in", Contains, On(Heard, c, "ReplacerWeather")),
                Act("uncle robert", Contains, On(Heard, c, "ReplacerUncleRobert")),
                Matched(c, "CustomMatcherMireVioHologram", "Tell me in two sentences how a MireVio hologram shows you in 3D without glasses.", onHologram),
                Matched(c, "CustomMatcherWeatherRain", "Report, as a weather forecaster, the rain shower you just made start."),
                Matched(c, "CustomMatcherWeatherSun", "Report, as a weather forecaster, the sunshine you just made appear."),
            });
            return c;
        }

        // ---- Uncle Rabbit ----
        static void UncleRabbit(List<GameObject> gifts, GameObject ball)
        {
            // The last four strings are the mouth names that RabbitEat looks up on the face below.
            var rabbit = CharacterScenes.BuildCharacter<UncleRabbitBehavior>("Uncle Rabbit",
                "You are Uncle Rabbit, a grumpy old rabbit with a soft heart, who loves carrots and gifts.",
                "angery", "Joy", "sorrow", "fun", "Mouth_Up", "Mouth_Down", "Mouth_Smile", "Mouth_Wide");
            var body = rabbit.gameObject;
            var face = body.GetComponentInChildren<SkinnedMeshRenderer>();
            // A root object named Stage must already be in the scene, or First throws; the
            // hologram and 2D cameras are looked up under it.
            var stage = body.scene.GetRootGameObjects().First(g => g.name == "Stage").transform;
            stage.Find("Hologram Camera").gameObject.Add<SizeHack>();
            var camera = stage.Find("2D Camera").GetComponent<Camera>();
            // The eye line and carrot cursor below both use this camera, set 1 up and 2 back.
            camera.transform.position = new Vector3(0, 1, -2);

            var head = Node("Head", body, 0, 1, 0.1f);
            var snoot = Node("Snoot", head, 0, 0, -0.1f);
            // The gift target is a child of a Left Hand node, so the manager and the basket both
            // send gifts to the same point, 0.05 above that hand.
            var giftTarget = Node("Gift Target", Node("Left Hand", body, -0.3f, 0.8f, -0.2f), 0, 0.05f, 0);
            // The gloves are a root object, hidden at first, that copies the body's transform;
            // they are also handed to the rabbit below.
            var gloves = Node("Gloves", null, active: false);
            gloves.Add<CopyTransform>(new { copyTransform = body.transform });
            Prop("Left Glove", gloves, -0.3f, 0.8f, -0.2f);
            Prop("Right Glove", gloves, 0.3f, 0.8f, -0.2f);
            var intro = Node("Intro Wave", body);
            // The look controller, look IK and arm IK are all added to the Intro Wave node and
            // handed to hideDelay there.
            intro.Add<hideDelay>(new { lookController = intro.Add<LookAtController>(), lookIk = intro.Add<LookAtIK>(), arm = intro.Add<ArmIK>() });

            body.Add<VRMBlendShapeProxy>();
            var blinker = body.Add<BlinkerNonVRM>();
            body.Add<BipedIK>();
            // The same idle transition is the rabbit's default animation and RabbitAnimancer's
            // idleDefault; the three alternates are 3 long.
            var idle = Clip("Idle Default", 4);
            rabbit.defaultAnimation = idle;
            rabbit.emotionLerper = Lerper(body, "angery", "Joy", "sorrow", "fun");
            rabbit.emotionDuration = 6;
            rabbit.gloves = gloves;
            body.Add<RabbitAnimancer>(new
            {
                animancer = rabbit.animancer, character = rabbit, idleDefault = idle, blinker,
                alternateIdles = new List<ClipTransition> { Clip("Idle Scratch", 3), Clip("Idle Yawn", 3), Clip("Idle Look Around", 3) },
                listenL = Clip("Listen L"), listenR = Clip("Listen R"), thinkL = Clip("Think L"), thinkR = Clip("Think R"),
            });

            // Gifts: the manager spawns them into the left hand; the rabbit eats them back in idle.
            var eyeLine = Node("Eye Line", null);
            // The eye line tracks the camera 0.3 below it, and the head look target under it
            // drifts by Brownian motion, so the gift manager's look target wanders near the
            // camera.
            eyeLine.Add<LookAtOffset>(new { target = camera.transform, yOffset = -0.3f });
            var look = Node("Head Look Target", eyeLine);
            look.Add<BrownianMotion>();
            Node("Gift Manager", null, 0.5f, 1.5f, -0.5f).Add<GiftManager>(new
            {
                lookTarget = look.transform, rabbitSnoot = snoot.transform, giftTarget = giftTarget.transform,
                prefabNames = giftNames.ToList(), prefabs = gifts, catchGiftClip = Tone("Catch", 0.2f, 880),
            });
            // The basket starts with an empty list of current objects and uses the same gift
            // target, with a lower catch tone than the manager (660 against 880 Hz).
            var basket = Node("Gift Basket", null, -0.5f, 1.5f, -0.5f).Add<GiftForRabbit>(new
            {
                currentObjects = new List<GameObject>(), catchSound = Tone("Catch", 0.2f, 660), giftTarget = giftTarget.transform,
            });

            // The carrot cursor follows the mouse (a rigidbody pulled to the mouse's point) until the rabbit eats it.
            var carrotCursor = Node("Carrot Cursor", null, 0.6f, 0.6f, 0, active: false);
            var carrot = Prop("Carrot", carrotCursor);
            Node("Carrot Look", carrotCursor).Add<FollowPosition>(new { target = carrot.transform, offset = new Vector3(0, 0.05f, 0) });
            // The cursor starts unable to move, with a kinematic rigidbody on the hidden carrot
            // cursor.
            var cursor = Node("Cursor", null).Add<InteractiveCursor>(new
            {
                objectToFollow = Node("Cursor Target", null).transform, cam = camera, canMove = false, nomDistance = 0.1f,
                cursorRB = carrotCursor.Add<Rigidbody>(new { isKinematic = true, m_Drag = 10f }), carrotPop = Tone("Pop", 0.2f, 990), zOffset = 1.7f,
            });
            // The curve rises from 0 to 1 at its middle and back to 0; each mouth name becomes an
            // index on the face mesh, and GetBlendShapeIndex gives -1 for a name the mesh lacks.
            body.Add<RabbitEat>(new
            {
                rabbitSkin = face, rabbitSnoot = snoot.transform, carrot = carrot.transform, doBlendshapes = true,
                animationCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0)),
                emotionBlendshapeIndices = new[] { "Mouth_Up", "Mouth_Down", "Mouth_Smile", "Mouth_Wide" }.Select(face.sharedMesh.GetBlendShapeIndex).ToArray(),
            });

            var logos = Node("Logos", null);
            logos.Add<AudioSource>();
            logos.Add<LogoToggle>(new { logos = new[] { Node("MireVio Logo", logos), Node("Hologram Logo", logos) }, toggleSound = Tone("Toggle", 0.3f) });
            // Hearing the hologram question also calls ToggleLKG on the logos, next to the
            // replacement prompt.
            Matchers(rabbit, On(Heard, logos.GetComponent<LogoToggle>(), nameof(LogoToggle.ToggleLKG)));
            // events[0] calls Gift on hearing and events[1] calls SpawnGift when the rabbit
            // responds.
            var gift = Act("here's a\nhere's the\nhere is a\nhere is the\ngive you a\ngive you some\nhave a\nhave some\nhere's some", Contains,
                On(Heard, rabbit, nameof(UncleRabbitBehavior.Gift)), On(Responds, rabbit, nameof(UncleRabbitBehavior.SpawnGift)));
            // A second call on the respond event sets joy for 8 rather than the usual 6; a
            // UnityEvent runs persistent calls in the order they were added, so this follows
            // SpawnGift.
            gift.events[1].unityEvents.AddPersistentCall(rabbit, nameof(UncleRabbitBehavior.SetEmotionJoyCustomDuration), 8f);
            // "catch this" passes the ball prefab to SpawnObject as its argument.
            rabbit.actionsInUserInput.AddRange(new[]
            {
                gift,
                Act("want a carrot\nhungry", Contains, On(Heard, cursor, nameof(InteractiveCursor.ShowCursor))),
                Act("catch this\nthink fast", Contains, On(Heard, basket, nameof(GiftForRabbit.SpawnObject), ball)),
            });
            // The names follow the verb groups' order joy, anger, sorrow, fun, so "[frown]" calls
            // SetEmotion("angery"); the spin and box verbs follow.
            rabbit.actionsInResponse.AddRange(Emotions(rabbit, "Joy", "angery", "sorrow", "fun").Concat(new[]
            {
                Act("spin\ndance\ntwirl", InBrackets, On(Responds, rabbit, nameof(UncleRabbitBehavior.Spin))),
                Act("box\npunch\nfight", InBrackets, On(Responds, rabbit, nameof(UncleRabbitBehavior.ShowGloves))),
            }));

            // The sky by the hour of the day, and clouds drifting across.
            var sky = Node("Sky", null, 0, 2, 3);
            sky.Add<MeshRenderer>();
            // The gradient is dark blue at both ends and sky blue at its middle, light at 0.5 and
            // dark at 0 and 1.
            sky.Add<DayCycle>(new
            {
                background = sky, stars = Node("Stars", sky), sun = Node("Sun", sky), sunLight = Node("Sun Light", sky).Add<Light>(),
                colGradient = new Gradient { colorKeys = new[] { new GradientColorKey(new Color(0.05f, 0.05f, 0.2f), 0), new GradientColorKey(new Color(0.5f, 0.8f, 1), 0.5f), new GradientColorKey(new Color(0.05f, 0.05f, 0.2f), 1) } },
            });
            var clouds = Node("Clouds", sky);
            // Two clouds start at x -2 and 1 under the Clouds node; speed 0.5, maxX 3 and offset
            // -3 go to the cloud component.
            clouds.Add<cloud>(new { speed = 0.5f, maxX = 3f, offset = -3f, clouds = new[] { Node("Cloud", clouds, -2).transform, Node("Cloud", clouds, 1).transform } });
            // The rabbit scene's panel and helper components are built last, into the same scene.
            Components.Rabbit();
        }

        // ---- Little Inu ----
        static void LittleInu()
        {
            // Six shape names, the four emotions and two blinks, which the lerper below also
            // drives.
            var inu = CharacterScenes.BuildCharacter<LittleInuBehavior>("Little Inu",
                "You are Little Inu, a cheerful puppy who is always texting friends and loves music.",
                "joy", "angry", "sorrow", "fun", "blink_R", "blink_L");
            var body = inu.gameObject;
            inu.emotionLerper = Lerper(body, "joy", "angry", "sorrow", "fun", "blink_R", "blink_L");
            // Emotions last 5 here, against the rabbit's 6.
            inu.emotionDuration = 5;
            // The thought bubble and its raised position sit on the body at heights 1.3 and 1.6.
            inu.thinking = Node("Thought Bubble", body, 0.3f, 1.3f);
            inu.newPosThink = Node("Thought Bubble Up", body, 0.3f, 1.6f).transform;
            inu.poof = Node("Poof", body).Add<AudioSource>();
            // The poof's AudioSource gets a half-second tone.
            inu.poof.clip = Tone("Poof", 0.5f);
            inu.texting = Clip("Texting", 3);
            // The phone starts hidden on the body.
            inu.phone = Node("Phone", body, 0.2f, 0.9f, -0.2f, active: false);

            var music = Node("Music", null);
            music.Add<AudioSource>().clip = Tone("Song", 8, 330);
            // The iPod starts hidden on the body and both spotlights start hidden under Music; bpm
            // 120 and the two colours go to the player.
            var player = music.Add<MusicPlayer>(new
            {
                ipod = Node("iPod", body, -0.2f, 0.9f, -0.2f, active: false).transform, bpm = 120f,
                spotlight1 = Node("Spotlight 1", music, -1, 3, active: false).Add<Light>(), spotlight2 = Node("Spotlight 2", music, 1, 3, active: false).Add<Light>(),
                color1 = new Color(1, 0.3f, 0.6f), color2 = new Color(0.3f, 0.6f, 1),
            });
            inu.actionsInUserInput.AddRange(new[]
            {
                Act("play some music\nplay a song", Contains, On(Heard, player, nameof(MusicPlayer.StartMusic))),
                Act("stop the music", Contains, On(Heard, player, nameof(MusicPlayer.StopMusic))),
            });
            // A fifth action follows the four emotions: spin, dance or twirl calls rotateDress.
            inu.actionsInResponse.AddRange(Emotions(inu, "joy", "angry", "sorrow", "fun")
                .Append(Act("spin\ndance\ntwirl", InBrackets, On(Responds, inu, nameof(LittleInuBehavior.rotateDress)))));

            // The sky and lights by the time of day; two hills slide apart over the day.
            var sky = Node("Sky", null, 0, 2, 3);
            var sun = Node("Sun Pivot", sky);
            // The sky renderer, the sun pivot with its light 3 above, two hills at x -1 and 1, and
            // a root spotlight pivot all go to DayNightCycle.
            sky.Add<DayNightCycle>(new
            {
                skyRenderer = sky.Add<MeshRenderer>(), sunTransform = sun.transform, sunLight = Node("Sun", sun, 0, 3).Add<Light>(),
                transformA = Node("Hill A", sky, -1).transform, transformB = Node("Hill B", sky, 1).transform,
                mainSpotLightPivot = Node("Spotlight Pivot", null, 0, 3).transform,
            });
        }

        // ---- the built-in models ----
        static GameObject Fish()
        {
            // The second argument here is the model's prompt.
            var behaviour = CharacterScenes.BuildModel<FishBehavior>("Fish", "You are a singing fish mounted on a plaque, who answers with fishy puns.");
            var fish = behaviour.gameObject;
            var wiggle = Node("Wiggle Base", fish);
            var spine = Node("Spine", wiggle);
            var neck = Node("Neck", spine, 0, 0.2f);
            var head = Node("Head", neck, 0, 0.2f);
            var mesh = new Mesh { name = "Fish Body" };
            // Twelve blend shapes: Fin_0 to Fin_10 at indices 0 to 10 and Mouth_Open at 11.
            for (int i = 0; i < 12; i++) mesh.AddBlendShapeFrame(i == 11 ? "Mouth_Open" : "Fin_" + i, 100, null, null, null);
            var skin = Node("Body", wiggle).Add<SkinnedMeshRenderer>();
            skin.sharedMesh = mesh;
            var rotating = Node("Rotating Target", fish);
            rotating.transform.localRotation = Quaternion.Euler(0, 40, 0);
            // Each pose is a node on the fish turned about y; the speaking poses below turn 15, 10
            // and 20 degrees.
            GameObject Pose(string name, float angle) { var p = Node(name, fish); p.transform.localRotation = Quaternion.Euler(0, angle, 0); return p; }
            // Spine, neck and head each get a rest node and a speaking pose; the song tone lasts
            // 12 seconds at 220 Hz.
            var manager = fish.Add<FishManager>(new
            {
                spine = spine.transform, neck = neck.transform, head = head.transform,
                spine_ = Pose("Spine Speaking", 15).transform, neck_ = Pose("Neck Speaking", 10).transform, head_ = Pose("Head Speaking", 20).transform,
                wiggleBase = wiggle.transform, rotatingTarget = rotating.transform, fish = skin, zMover = Node("Z Mover", fish).transform,
                takeMeToTheRiver = Tone("Take Me To The River", 12, 220), zMoveScale = 0.1f, minWiggle = 0.001f, maxAmp = 0.0001f,
            });
            // The behaviour is handed the manager built just above.
            behaviour.fishMan = manager;
            behaviour.actionsInUserInput.AddRange(new[]
            {
                Act("take me to the river\nsing me a song", Contains, On(Heard, behaviour, nameof(FishBehavior.TakeMeToTheRiver))),
                Act("stop singing", Contains, On(Heard, behaviour, nameof(FishBehavior.StopSinging))),
            });
            return fish;
        }

        static GameObject SchoolboyK()
        {
            var behaviour = CharacterScenes.BuildModel<SchoolBoyKBehavior>("Schoolboy K", "You are Schoolboy K, a cheerful schoolboy walking to school through a scrolling world.");
            var root = behaviour.gameObject;
            // The lip-sync components are added with no fields set.
            root.Add<Salsa>();
            root.Add<SALSA_Template_CustomAudioAnalysisPlugin>();
            var world = Node("World", root);
            // Ground and sky are props under World; the ground scrolls at 0.5 and the sky at 0.05
            // by 0.02.
            behaviour.world = world.Add<SchoolBoyKWorld>(new
            {
                groundRenderer = Prop("Ground", world), skyRenderer = Prop("Sky", world, 0, 2, 3), groundSpeed = 0.5f, skySpeed = new Vector2(0.05f, 0.02f), tweenDuration = 0.5f,
            });
            // The zoom-in point is 1.4 up and 1 back with size 0.6, and the zoom-out point is 1 up
            // and 3 back with size 1.6; a zoom takes 0.5 and resets after 3.
            behaviour.zoom = root.Add<HologramZoom>(new
            {
                zoomTime = 0.5f, zoomResetTime = 3f, zoomIn = Node("Zoom In", root, 0, 1.4f, -1).transform, zoomInSize = 0.6f,
                zoomOut = Node("Zoom Out", root, 0, 1, -3).transform, zoomOutSize = 1.6f,
            });
            return root;
        }

        static GameObject SugarCube()
        {
            var behaviour = CharacterScenes.BuildModel<SugarCubeBehavior>("Sugar Cube", "You are Sugar Cube, a tiny sweet cube who gets very excited about everything.");
            var root = behaviour.gameObject;
            var cube = Node("Cube", root);
            var textures = new VisemeFaceTextures.VisemeTextureDict();
            // One texture per VisemeGroup value, named after it, so the dictionary has an entry
            // for every value of the enum.
            foreach (VisemeGroup group in Enum.GetValues(typeof(VisemeGroup))) textures[group] = new Texture2D(2, 2) { name = "Mouth " + group };
            cube.Add<VisemeFaceTextures>(new { faceRenderer = Prop("Face Texture", cube, 0, 0, -0.5f), faceTextures = textures });
            // The animator and the model transform are both the cube's.
            behaviour.animator = cube.Add<Animator>();
            behaviour.modelTransform = cube.transform;
            return root;
        }
    }
}
