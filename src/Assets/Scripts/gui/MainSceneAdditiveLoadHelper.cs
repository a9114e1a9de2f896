/*
 * Captures the children of the screen canvas and of the optional non-fish popup canvas on Awake,
 * and exposes them with the inspector-set root objects through static getters backed by one shared
 * instance. The first instance to wake becomes that instance, while later ones remove this
 * component. Each getter builds a new array on every call and needs the shared instance to exist.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// this class only works the very first time "main" scene awakes!
/// </summary>

public class MainSceneAdditiveLoadHelper : MonoBehaviour
{
	public static GameObject[] RootLevelGameObjectVariants { get { return Obj._rootLevelGameObjectVariants.ToArray(); } }
	public static RectTransform[] ScreenCanvasChildrenVariants { get { return Obj._screenCanvasChildrenVariants.ToArray(); } }
	public static RectTransform[] NonFishPopupCanvasChildrenVariants
	{
		// Returns null when no popup canvas was assigned, since its list is then never built.
		get { return Obj._nonFishPopupCanvas == null ? null : Obj._nonFishPopupCanvasChildrenVariants.ToArray(); }
	}
	
	[SerializeField]
	private GameObject _screenCanvas;
	
	[SerializeField]
	private GameObject _nonFishPopupCanvas;
	
	[SerializeField]
	private GameObject _editorOnlyUICamera; // Must have after _screenCanvas and _nonFishPopupCanvas in inspector

	[SerializeField]
	private List<GameObject> _rootLevelGameObjectVariants;

	private List<RectTransform> _screenCanvasChildrenVariants;
	private List<RectTransform> _nonFishPopupCanvasChildrenVariants;

	private static MainSceneAdditiveLoadHelper Obj
	{
		get { return _ObjForGetterAndAwakeOnly; }
		set { _ObjForGetterAndAwakeOnly = value; }
	}

	private static MainSceneAdditiveLoadHelper _ObjForGetterAndAwakeOnly = null;

	private void Awake()
	{
		// The editor-only camera is destroyed on every Awake, duplicate or not.
		Destroy(_editorOnlyUICamera);
		if (Obj == null)
		{
			Obj = this;
		}
		else if (Obj != this)
		{
			// Destroy takes effect at the end of the frame, so this duplicate still runs the rest
			// of Awake.
			Destroy(this);
		}
		_screenCanvasChildrenVariants = new List<RectTransform>();
		for (int i = 0; i < _screenCanvas.transform.childCount; i++)
		{
			_screenCanvasChildrenVariants.Add(_screenCanvas.transform.GetChild(i).GetComponent<RectTransform>());
		}
		if (_nonFishPopupCanvas != null)
		{
			_nonFishPopupCanvasChildrenVariants = new List<RectTransform>();
			for (int i = 0; i < _nonFishPopupCanvas.transform.childCount; i++)
			{
				_nonFishPopupCanvasChildrenVariants.Add(_nonFishPopupCanvas.transform.GetChild(i).GetComponent<RectTransform>());
			}
		}
	}
	
	private void OnDestroy()
	{
		// Only the shared instance clears the reference, so destroying a duplicate leaves it in
		// place.
		if (Obj == this)
		{
			Obj = null;
		}
	}
}
