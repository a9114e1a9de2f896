using UnityEngine;

// A tool of the debug overlay: set up when it starts, then run every frame.
public class DebugToolBaseClass : MonoBehaviour
{
	public virtual void Initialise()
	{
	}

	public virtual void FrameUpdate()
	{
	}

	protected virtual void Start()
	{
		Initialise();
	}

	protected virtual void Update()
	{
		FrameUpdate();
	}
}
