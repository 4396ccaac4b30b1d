/*
 * Plays UI sounds for this object: clicked on pointer click and submit, highlited on pointer enter
 * and move navigation, each only when its clip is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class EventSe : MonoBehaviour , IPointerClickHandler,IEventSystemHandler,IPointerEnterHandler,ISubmitHandler,IMoveHandler
{
	public AudioClip clicked;
	public AudioClip	highlited;


	public void OnPointerClick(PointerEventData data)
	{
		if	(clicked != null)
		{
			AudioSource.PlayClipAtPoint(clicked,Vector3.zero);
		}
	}
	
	public void OnPointerEnter(PointerEventData data)
	{
		if	(highlited != null)
		{
			AudioSource.PlayClipAtPoint(highlited,Vector3.zero);
		}
	}

	public void OnSubmit(BaseEventData eventData) 
	{
		if	(clicked != null)
		{
			AudioSource.PlayClipAtPoint(clicked,Vector3.zero);
		}
	}

	public void OnMove(AxisEventData eventData) 
	{
		// No highlight sound when the move event's selected object is this one.
		if (eventData.selectedObject == this.gameObject)
		{
			return;
		}
		if	(highlited != null)
		{
			AudioSource.PlayClipAtPoint(highlited,Vector3.zero);
		}
	}

}
