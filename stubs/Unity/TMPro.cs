// Stand-in for TextMesh Pro (not its code): text components that hold their text and colour.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";

        public virtual string text { get => m_text; set => m_text = value ?? ""; }
    }

    public class TextMeshProUGUI : TMP_Text { }
}

namespace TMPro
{
    public class TMP_InputField : UnityEngine.UI.Selectable
    {
        [System.Serializable] public class OnChangeEvent : UnityEngine.Events.UnityEvent<string> { }
        [System.Serializable] public class SubmitEvent : UnityEngine.Events.UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }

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
    }
}

namespace TMPro
{
    public class TMP_Dropdown : UnityEngine.UI.Selectable { }
}
