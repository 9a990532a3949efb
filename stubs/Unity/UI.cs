// Stand-in for UnityEngine.UI and UnityEngine.EventSystems (not Unity's code): the state that the
// scripts read and write (colours, sprites, fill, interactable, isOn, value), the UnityEvents, selection
// through the EventSystem and the state transitions of Selectable. Layout and drawing do nothing.
using System;
using StandIn;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        [SerializeField] Material m_Material;
        static Material defaultMaterial;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public RectTransform rectTransform => transform as RectTransform;
        public virtual Material material => m_Material != null ? m_Material : defaultMaterial ??= new Material { name = "Default UI Material" };

        /// <summary>No fade is drawn: the colour is set at once.</summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) => color = targetColor;
        /// <summary>
        /// This stub does nothing here, unlike Unity, where SetAllDirty marks layout, vertices and
        /// material for rebuild.
        /// </summary>
        public virtual void SetAllDirty() { }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_FillAmount = 1f;
        [SerializeField] Type m_Type;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        public Type type { get => m_Type; set => m_Type = value; }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;

        public Texture texture { get => m_Texture; set => m_Texture = value; }
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float fadeDuration;

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white, highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f),
            pressedColor = new Color(0.7843137f, 0.7843137f, 0.7843137f), selectedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f),
            disabledColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 0.5019608f), fadeDuration = 0.1f,
        };
    }

    public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler
    {
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

        [SerializeField] bool m_Interactable = true;
        [SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] Graphic m_TargetGraphic;

        public ColorBlock colors => m_Colors;
        public Graphic targetGraphic => m_TargetGraphic;

        public bool interactable
        {
            get => m_Interactable;
            set
            {
                // Unity's setter also clears the EventSystem selection when the object is selected
                // and becomes non-interactable; this stub leaves the selection as it is.
                if (m_Interactable == value) return;
                m_Interactable = value;
                DoStateTransition(currentSelectionState, false);
            }
        }

        public virtual bool IsInteractable() => m_Interactable;

        /// <summary>
        /// This stub has no pointer tracking, so the state is only ever Disabled, Selected or
        /// Normal. Unity also reaches Highlighted and Pressed.
        /// </summary>
        SelectionState currentSelectionState => !IsInteractable() ? SelectionState.Disabled
            : EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject ? SelectionState.Selected : SelectionState.Normal;

        /// <summary>The tint of targetGraphic is drawing, so the base transition does nothing.</summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant) { }

        // A scene made in the editor has the target graphic wired when the component was added.
        protected virtual void Awake() { if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>(); }
        protected virtual void OnEnable() => DoStateTransition(currentSelectionState, true);

        public virtual void Select() { if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject); }
        public virtual void OnSelect(BaseEventData eventData) => DoStateTransition(currentSelectionState, false);
        public virtual void OnDeselect(BaseEventData eventData) => DoStateTransition(currentSelectionState, false);
    }

    /// <summary>
    /// Unlike Unity's Button, this one handles neither pointer click nor submit, so onClick runs
    /// only when it is invoked directly.
    /// </summary>
    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && IsInteractable()) isOn = !isOn; }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        [SerializeField] float m_MinValue, m_MaxValue = 1f, m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public float value
        {
            get => m_Value;
            set
            {
                value = Mathf.Clamp(value, m_MinValue, m_MaxValue);
                if (m_Value == value) return;
                m_Value = value;
                m_OnValueChanged.Invoke(value);
            }
        }
    }

    public class ScrollRect : UIBehaviour
    {
        [SerializeField] RectTransform m_Content, m_Viewport;
        [SerializeField] float m_ScrollSensitivity = 1f;

        public RectTransform content => m_Content;
        public RectTransform viewport => m_Viewport;
        public float scrollSensitivity => m_ScrollSensitivity;
        /// <summary>(0, 1): the view starts at the top left of its content.</summary>
        public Vector2 normalizedPosition { get; set; } = new Vector2(0f, 1f);
        /// <summary>
        /// In this stub the position is only stored. In Unity, setting it moves the content inside
        /// the viewport.
        /// </summary>
        public float verticalNormalizedPosition { get => normalizedPosition.y; set => normalizedPosition = new Vector2(normalizedPosition.x, value); }
    }

    /// <summary>Layout is not computed here: the rebuild steps do nothing.</summary>
    public abstract class LayoutGroup : UIBehaviour
    {
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
    }

    public class HorizontalLayoutGroup : LayoutGroup { }
    public class VerticalLayoutGroup : LayoutGroup { }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IUpdateSelectedHandler : IEventSystemHandler { void OnUpdateSelected(BaseEventData eventData); }

    /// <summary>The first enabled one is current; it tells the selected object of selection changes and updates it each frame.</summary>
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject { get; private set; }

        protected virtual void OnEnable() { if (current == null) current = this; }
        protected virtual void OnDisable() { if (current == this) current = null; }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (selected == currentSelectedGameObject) return;
            var old = currentSelectedGameObject;
            currentSelectedGameObject = selected;
            Send<IDeselectHandler>(old, h => h.OnDeselect(new BaseEventData(this)));
            Send<ISelectHandler>(selected, h => h.OnSelect(new BaseEventData(this)));
        }

        void Update() => Send<IUpdateSelectedHandler>(currentSelectedGameObject, h => h.OnUpdateSelected(new BaseEventData(this)));

        static void Send<T>(GameObject go, Action<T> call)
        {
            if (go == null) return;
            foreach (var h in go.GetComponents<T>())
                if (!(h is Behaviour b) || b.isActiveAndEnabled) Engine.Guard(() => call(h));
        }
    }

    public class BaseEventData
    {
        /// <summary>
        /// This stub drops the argument, while Unity keeps it and exposes selectedObject and
        /// currentInputModule through it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 scrollDelta { get; set; }
    }
}

namespace UnityEngine
{
    /// <summary>
    /// This stub has no alpha, interactable or blocksRaycasts, unlike Unity's CanvasGroup.
    /// </summary>
    public class CanvasGroup : Behaviour { }
}
