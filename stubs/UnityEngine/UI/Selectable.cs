// Stand-in for the Unity engine (UnityEngine.UI): the base of the UI controls that take input; a press selects it.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		[SerializeField] private bool _interactable = true;
		[SerializeField] private SpriteState _spriteState;

		public bool interactable { get { return _interactable; } set { _interactable = value; } }
		public SpriteState spriteState { get { return _spriteState; } set { _spriteState = value; } }

		public virtual bool IsInteractable()
		{
			for( Transform t = transform; t != null; t = t.parent )
			{
				CanvasGroup group = t.GetComponent<CanvasGroup>();
				if( group != null && group.enabled && !group.interactable )
					return false;
			}
			return _interactable;
		}

		public virtual void OnPointerDown( PointerEventData eventData )
		{
			EventSystem system = eventData.eventSystem ?? EventSystem.current;
			if( eventData.button == PointerEventData.InputButton.Left && IsInteractable() && system != null )
				system.SetSelectedGameObject( gameObject );
		}

		public virtual void OnPointerUp( PointerEventData eventData ) { }
	}

	public struct SpriteState
	{
		public Sprite pressedSprite { get; set; }
		public Sprite disabledSprite { get; set; }
	}
}
