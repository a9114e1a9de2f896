// Stand-in for the Unity engine (UnityEngine.EventSystems): the data that goes with a UI event.
namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
		public BaseEventData( EventSystem eventSystem ) { this.eventSystem = eventSystem; }

		public EventSystem eventSystem { get; private set; }
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton
		{
			Left,
			Right,
			Middle
		}

		public PointerEventData( EventSystem eventSystem ) : base( eventSystem ) { pointerId = -1; }

		public int pointerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public InputButton button { get; set; }
	}

	public struct RaycastResult
	{
		public GameObject gameObject;
		public int depth;
	}
}
