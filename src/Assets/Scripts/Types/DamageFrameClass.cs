/*
 * Keeps the most recently awakened damage frame as a static instance, and enables its image while
 * starting it fully transparent.
 */
using UnityEngine;
using UnityEngine.UI;

public class DamageFrameClass : EasyMonoBehaviour
{
	private static DamageFrameClass _obj;
	public bool Triggered = false;

	private void Awake()
	{
		_obj = this;

		Image image = gameObject.GetComponent<Image>();
		image.enabled = true;

		alpha = 0;
	}


	public static DamageFrameClass Obj
	{
		get
		{
			return _obj;
		}
	}
}
