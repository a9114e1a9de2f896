/*
 * Base component that gives subclasses a protected, initially null, parameterless back-button
 * callback.
 */
using UnityEngine;

public class ScreenClass : MonoBehaviour
{
	public delegate void				backButtonHandlerDelegate();
	protected backButtonHandlerDelegate	backButtonHandler = null;
}
