using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A choice among options, stepped through with a left and a right button (wrapping around),
/// the chosen option's text shown between them.
/// </summary>
public class LeftRightSelectorHandler : MonoBehaviour
{
    [SerializeField] private Button leftButton;
    [SerializeField] private Button rightButton;
    [SerializeField] private TextMeshProUGUI label;

    public event Action<int> OnValueChanged;

    private string[] options = new string[0];
    private int selected;

    private void Awake()
    {
        leftButton.onClick.AddListener(() => Step(-1));
        rightButton.onClick.AddListener(() => Step(1));
    }

    public bool interactable
    {
        get => leftButton.interactable;
        set
        {
            leftButton.interactable = value;
            rightButton.interactable = value;
        }
    }

    /// <summary>
    /// The chosen index. Setting another index shows it and raises OnValueChanged.
    /// </summary>
    public int Value
    {
        get => selected;
        set
        {
            if (value != selected)
            {
                Select(value);
            }
        }
    }

    /// <summary>
    /// Replaces the options and chooses index, raising OnValueChanged for it.
    /// </summary>
    public void InitSelector(string[] options, int index)
    {
        this.options = options;
        Select(index);
    }

    private void Step(int direction)
    {
        if (options.Length > 0)
        {
            Value = (selected + direction + options.Length) % options.Length;
        }
    }

    private void Select(int index)
    {
        selected = index;
        label.text = index >= 0 && index < options.Length ? options[index] : "";
        OnValueChanged?.Invoke(index);
    }
}
