/*
 * Empties the attached name input field on every enable; if the object has no input field, it logs
 * and disables itself instead.
 */
using TMPro;
using UnityEngine;


public class AvatarNameInputHandler : MonoBehaviour
{
    private TMP_InputField nameInput;

    private void Awake()
    {
        nameInput = GetComponent<TMP_InputField>();
        if(nameInput == null)
        {
            Debug.Log("cant find avatar input field");
            this.enabled = false;
        }
    }

    private void OnEnable()
    {
        nameInput.text = "";
    }

    private void OnDisable()
    {
    }

}
