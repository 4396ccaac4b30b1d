// Stand-in for UnityEngine.EventSystems: the event data and handler interfaces the game's components implement (no event system sends them here).
namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler
	{
	}

	public interface IPointerClickHandler : IEventSystemHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}

	public interface IPointerEnterHandler : IEventSystemHandler
	{
		void OnPointerEnter(PointerEventData eventData);
	}

	public interface ISubmitHandler : IEventSystemHandler
	{
		void OnSubmit(BaseEventData eventData);
	}

	public interface IMoveHandler : IEventSystemHandler
	{
		void OnMove(AxisEventData eventData);
	}

	public interface IBeginDragHandler : IEventSystemHandler
	{
		void OnBeginDrag(PointerEventData eventData);
	}

	public interface IDragHandler : IEventSystemHandler
	{
		void OnDrag(PointerEventData eventData);
	}

	public interface IEndDragHandler : IEventSystemHandler
	{
		void OnEndDrag(PointerEventData eventData);
	}

	public abstract class AbstractEventData
	{
		/// <summary>
		/// A plain settable field here; in Unity, used is a read-only property that Use() sets.
		/// </summary>
		public bool used;
	}

	public class BaseEventData : AbstractEventData
	{
		public GameObject selectedObject;
	}

	public class PointerEventData : BaseEventData
	{
		public Vector2 position;
		public Vector2 delta;
		public Vector2 pressPosition;
		public GameObject pointerDrag;
	}

	public class AxisEventData : BaseEventData
	{
		public Vector2 moveVector;
	}

	public abstract class UIBehaviour : MonoBehaviour
	{
	}
}
