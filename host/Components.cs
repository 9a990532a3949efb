// The remaining components, in Uncle Rabbit's scene (the cartoon rabbit that their texts name): the
// dictation chat (MicDictation), the image generator with its selfie camera and image, the light-form
// brain with its own face and animator, and a panel wiring their calls as a scene would; one object
// with the remote config sample, profiling, the quilt loader and the UI helpers (a scroll view with
// input fields in tab order, a fold-out arrow and a scroll-to button). Also the host's lines for them:
// the command `scroll PATH DELTA`, and what `show` prints of them.
using System.Globalization;
using System.Linq;
using System.Text;
using MireVio;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    /// <summary>
    /// Builds the extra components of the rabbit scene and gives the host two hooks onto them.
    /// Rabbit runs at the end of the rabbit scene's build. It creates the dictation, image
    /// generator, light-form and scroll-view objects, and wires UI events to component methods as
    /// persistent calls, so the built objects carry their own wiring. Command answers the scroll
    /// verb by handing a synthetic scroll event to a found object's scroll handlers. Describe
    /// appends a bracketed state note for each component that `show` passes it.
    /// </summary>
    public static class Components
    {
        /// <summary>An input field whose end of editing calls target's method with the text.</summary>
        static TMP_InputField Input(string name, GameObject parent, Object target = null, string method = null)
        {
            var field = Build.Node(name, parent).Add<TMP_InputField>();
            // Only fields given a target get an end-edit call; the scroll view's Name and Notes
            // fields pass none and just hold text.
            if (target != null) field.onEndEdit.AddPersistentCall(target, method);
            return field;
        }

        public static void Rabbit()
        {
            Build.Node("Mic Dictation").Add<MicDictation>();

            var camera = Build.Node("Selfie Camera");
            camera.Add<Camera>();
            camera.Add<SelfieCamera>();
            var generator = Build.Node("Image Generator");
            var image = Build.Node("Image", generator);
            image.transform.localPosition = new Vector3(0, 1.5f, 0.5f);
            // One material goes both to the renderer and to the generator's renderMat, so a
            // texture set on renderMat shows on the image, and Describe reads its size from there.
            var material = new Material { name = "Generated Image" };
            image.Add<MeshRenderer>().material = material;
            var dalle = generator.Add<DALLEImageGenerator>(new { imageObject = image, renderMat = material, generateClip = PresetScenes.Tone("Generate", 0.5f) });

            var form = Build.Node("Light Form");
            var mesh = new Mesh { name = "Light Form Face" };
            // The loop order gives joy, angry and sorrow the blend shape indices 0, 1 and 2, which
            // is what emotionBlendshapeIndices lists below; reordering the names changes which
            // emotion each index drives.
            foreach (var shape in new[] { "joy", "angry", "sorrow" }) mesh.AddBlendShapeFrame(shape, 100, null, null, null);
            var face = Build.Node("Face", form).Add<SkinnedMeshRenderer>();
            face.sharedMesh = mesh;
            form.Add<AudioSource>();
            // The animator is added inside the initializer, so the brain and Describe's flag check
            // read the same Animator on the light form.
            var brain = form.Add<BasicLightFormBrain>(new { skin = face, animator = form.Add<Animator>(), emotionBlendshapeIndices = new[] { 0, 1, 2 }, promptAudioClip = PresetScenes.Tone("Prompt", 0.5f) });

            var panel = Build.Node("Components Canvas");
            // Ending an edit here calls Generate with the typed text; the buttons below call the
            // generator's and brain's methods without text.
            Input("Image Prompt", panel, dalle, nameof(DALLEImageGenerator.Generate));
            Build.Button("Variation", panel, "Variation", dalle, nameof(DALLEImageGenerator.GenerateVariation));
            Build.Button("Selfie", panel, "Selfie", dalle, nameof(DALLEImageGenerator.GenerateSelfie));
            Build.Button("Listen", panel, "Listen", brain, nameof(BasicLightFormBrain.ListenToHuman));
            Input("Light Form Prompt", panel, brain, nameof(BasicLightFormBrain.GeneratePrompt));

            var components = Build.Node("Components");
            components.Add<RemoteConfigTest>();
            components.Add<Profiling>();
            components.Add<QuiltLoader>();
            var scroll = Build.Node("Scroll View", components);
            var viewport = (RectTransform)Build.Node("Viewport", scroll).transform;
            // The viewport shows 300 by 200 while the content is 1000 tall, leaving 800 units to
            // scroll through.
            viewport.sizeDelta = new Vector2(300, 200);
            var content = Build.Node("Content", viewport.gameObject);
            ((RectTransform)content.transform).sizeDelta = new Vector2(300, 1000);
            content.Add<VerticalLayoutGroup>();
            var name = Input("Name", content);
            var notes = Input("Notes", content);
            notes.gameObject.Add<ScrollOnInputField>();
            // The two tab controllers point at each other, so Tab cycles Name, Notes, Name.
            name.gameObject.Add<TabToNextController>(new { nextField = notes });
            notes.gameObject.Add<TabToNextController>(new { nextField = name });
            // No click call is wired here; the arrow acts only through the DropdownArrowController
            // added below, with details as its panel.
            var arrow = Build.Button("Details Arrow", content, "v", null, null);
            var details = Build.Node("Details", content);
            Build.Text("Text", details, "Remote config, profiling and the UI helpers.");
            arrow.gameObject.Add<DropdownArrowController>(new { panelToToggle = details });
            var end = Build.Text("End", content, "The end");
            // Set 450 below the content's origin, near the far end of the 1000-tall content, so
            // scrolling to it has a distance to travel.
            end.transform.localPosition = new Vector3(0, -450, 0);
            // Added after content and viewport exist so both can be passed in; ScrollRect scales
            // each scroll delta by its sensitivity, so `scroll PATH 1` moves by 10.
            var scrollRect = scroll.Add<ScrollRect>(new { m_Content = content.transform, m_Viewport = viewport, m_ScrollSensitivity = 10f });
            var to = Build.Button<MultiGraphicButton>("Scroll To End", components, "To the end");
            // ColorBlock is a struct, so this is a copy of the defaults; only its selected colour
            // changes before TextColorSet gets it.
            var textColors = ColorBlock.defaultColorBlock;
            textColors.selectedColor = new Color(0.2f, 0.8f, 1);
            to.gameObject.Add<TextColorSet>(new { colorBlock = textColors });
            to.gameObject.Add<ScrollViewScrollTo>(new { itemToFocus = end.transform, scrollView = scrollRect });
        }

        /// <summary>The host's commands for these components; null for a verb that is not theirs.</summary>
        public static string Command(string verb, string rest)
        {
            switch (verb)
            {
                case "scroll":
                    // The last space splits the path from the delta, so paths may hold spaces:
                    // "Components/Scroll View -3" finds "Components/Scroll View" and scrolls by
                    // -3. Text with no space, or a space only at index 0, finds no object and gets
                    // the message below.
                    int space = rest.LastIndexOf(' ');
                    var go = space > 0 ? Commands.Find(rest.Substring(0, space)) : null;
                    if (go == null) return "host: no object at " + rest;
                    // The delta is read with the invariant culture, so decimals use a dot, as in
                    // "2.5"; it goes in as vertical scroll only, with x left at 0.
                    var data = new PointerEventData(EventSystem.current) { scrollDelta = new Vector2(0, float.Parse(rest.Substring(space + 1), CultureInfo.InvariantCulture)) };
                    // Every component on the object that takes scroll events gets the same event,
                    // such as the ScrollRect on Scroll View.
                    foreach (var h in go.GetComponents<IScrollHandler>()) h.OnScroll(data);
                    // An empty string reports success with nothing to print.
                    return "";
                default:
                    return null;
            }
        }

        /// <summary>What `show` prints of these components' state.</summary>
        public static void Describe(Component c, StringBuilder sb)
        {
            // The first matching case wins; a component that matches none adds nothing.
            switch (c)
            {
                case MicDictation m:
                    // Shows the listening state, the history count and the last entry's content,
                    // with newlines escaped as \n so it stays on one row.
                    sb.Append(m.isListening ? " [listening]" : "").Append(" [history ").Append(m.history.Count).Append("] \"").Append(m.history.Last().content.Replace("\n", "\\n")).Append('"');
                    break;
                // Without a texture the generator matches no case and prints nothing.
                case DALLEImageGenerator g when g.renderMat.mainTexture != null:
                    // The scale prints with at most two decimals: 1.5 as "1.5", 0.333 as "0.33".
                    sb.Append($" [image {g.renderMat.mainTexture.width}x{g.renderMat.mainTexture.height} at scale {g.imageObject.transform.localScale.x.ToString("0.##", CultureInfo.InvariantCulture)}]");
                    break;
                case BasicLightFormBrain b:
                    // Each of the think and dance animator bools that is true adds its name, as "
                    // [think]".
                    foreach (var flag in new[] { "think", "dance" }) if (b.animator.GetBool(flag)) sb.Append(" [").Append(flag).Append(']');
                    break;
                case ScrollRect s:
                    // Both axes print with up to two decimals, as " [scroll 0 1]".
                    sb.Append($" [scroll {s.normalizedPosition.x.ToString("0.##", CultureInfo.InvariantCulture)} {s.normalizedPosition.y.ToString("0.##", CultureInfo.InvariantCulture)}]");
                    break;
                // Only the selectable the event system currently has selected gets the tag; with
                // no event system the case is skipped.
                case Selectable s when EventSystem.current != null && EventSystem.current.currentSelectedGameObject == s.gameObject:
                    sb.Append(" [selected]");
                    break;
            }
        }
    }
}
