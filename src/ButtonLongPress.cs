/*
 * Raises onLongPress when a pointer stays down on this object for holdTime seconds. Lifting the
 * pointer or leaving the object before then cancels the pending call.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
public class ButtonLongPress : MonoBehaviour, IPointerDownHandler, IPointerUpHandler,IPointerExitHandler
{
	[SerializeField]
	[Tooltip("How long must pointer be down on this object to trigger a long press")]
	private float holdTime = 1f;

	public UnityEvent onLongPress = new UnityEvent();

	public void OnPointerDown(PointerEventData eventData)
	{
		// The call is scheduled by method name, so the string must match OnLongPress.
		Invoke("OnLongPress", holdTime);
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		CancelInvoke("OnLongPress");
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		CancelInvoke("OnLongPress");
	}

	private void OnLongPress()
	{
		onLongPress.Invoke();
	}
}
