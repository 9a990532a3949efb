// Stand-in for TextMesh Pro (not its code): text components that hold their text and colour, an input
// field and a dropdown with their events. No mesh is built.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";

        public virtual string text { get => m_text; set => m_text = value ?? ""; }

        public void SetCharArray(char[] sourceText) => text = new string(sourceText);
        /// <summary>
        /// This does nothing in this stub, unlike TextMesh Pro, where it regenerates the text mesh
        /// and layout data right away.
        /// </summary>
        public void ForceMeshUpdate(bool ignoreActiveState) { }
    }

    public class TextMeshProUGUI : TMP_Text { }
}

namespace TMPro
{
    public class TMP_InputField : UnityEngine.UI.Selectable
    {
        [System.Serializable] public class OnChangeEvent : UnityEngine.Events.UnityEvent<string> { }
        [System.Serializable] public class SubmitEvent : UnityEngine.Events.UnityEvent<string> { }
        [System.Serializable] public class SelectionEvent : UnityEngine.Events.UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] SelectionEvent m_OnSelect = new SelectionEvent();
        [SerializeField] Graphic m_Placeholder;

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public SelectionEvent onSelect { get => m_OnSelect; set => m_OnSelect = value; }
        public Graphic placeholder { get => m_Placeholder; set => m_Placeholder = value; }

        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (m_Text == value) return;
                m_Text = value;
                m_OnValueChanged.Invoke(value);
            }
        }

        public void SetTextWithoutNotify(string value) => m_Text = value ?? "";

        public override void OnSelect(UnityEngine.EventSystems.BaseEventData eventData)
        {
            base.OnSelect(eventData);
            m_OnSelect.Invoke(m_Text);
        }
    }
}

namespace TMPro
{
    /// <summary>Options and the chosen index; the caption text shows the chosen option.</summary>
    public class TMP_Dropdown : UnityEngine.UI.Selectable
    {
        [System.Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;
            public string text { get => m_Text; set => m_Text = value; }
        }

        [System.Serializable] public class DropdownEvent : UnityEngine.Events.UnityEvent<int> { }

        [SerializeField] TMP_Text m_CaptionText;
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options => m_Options;
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public int value
        {
            get => m_Value;
            set
            {
                if (value == m_Value || m_Options.Count == 0) return;
                m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                RefreshShownValue();
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        public void AddOptions(List<string> options)
        {
            foreach (var o in options) m_Options.Add(new OptionData { text = o });
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        void RefreshShownValue()
        {
            if (m_CaptionText != null) m_CaptionText.text = m_Value < m_Options.Count ? m_Options[m_Value].text : "";
        }
    }
}
