/*
 * Invokes back or submit UnityEvents when any controller presses Cancel or Submit while the given
 * Selectable is selected, and moves the selection up or down on request.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class ButtonInputActions : MonoBehaviour
{
    public Selectable selectable;
    public UnityEvent backEvent;
    public UnityEvent submitEvent;
    /// <summary>
    /// Static, so shared by every instance: once one fires an event, none fires another until
    /// LateUpdate clears it, even if the event moved the selection to another object with this
    /// component.
    /// </summary>
    public static bool ignoreNext = false;

    void Update()
    {
        if(selectable == null || EventSystem.current.currentSelectedGameObject != selectable.gameObject)
        {
            return;
        }

		if(!ignoreNext && backEvent != null && ControllerManager.shared.WasPressedByAnyone("Cancel"))
		{
			ignoreNext = true;
			backEvent.Invoke();
		}

		if(!ignoreNext && submitEvent != null && ControllerManager.shared.WasPressedByAnyone("Submit"))
		{
			ignoreNext = true;
			submitEvent.Invoke();
		}
	}

	void LateUpdate()
	{
		ignoreNext = false;
	}

	public void SelectGameObjectAbove()
	{
		GameObject toSelect = selectable.FindSelectableOnUp() == null ? null : selectable.FindSelectableOnUp().gameObject;

		if(toSelect != null)
		{
			EventSystem.current.SetSelectedGameObject(toSelect);
		}
	}

	public void SelectGameObjectBelow()
	{
		GameObject toSelect = selectable.FindSelectableOnDown() == null ? null : selectable.FindSelectableOnDown().gameObject;

		if(toSelect != null)
		{
			EventSystem.current.SetSelectedGameObject(toSelect);
		}
	}
}
