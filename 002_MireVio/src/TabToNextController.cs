/*
 * While its selectable is selected, pressing Tab moves the selection to nextField.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TabToNextController : MonoBehaviour, IUpdateSelectedHandler
{
	public Selectable nextField;

	public void OnUpdateSelected(BaseEventData data)
	{
		if (Input.GetKeyDown(KeyCode.Tab))
		{
			nextField.Select();
		}
	}
}
