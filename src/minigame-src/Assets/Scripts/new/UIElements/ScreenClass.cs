using UnityEngine;
using DG.Tweening;

public class ScreenClass : MonoBehaviour
{
	public delegate void				backButtonHandlerDelegate();
	protected backButtonHandlerDelegate	backButtonHandler = null;
}
