/*
 * Adds nothing to PopupGetCurrencyBaseClass, so all of its behaviour comes from that base class.
 */
using UnityEngine;
using UnityEngine.Events;

public class PopupGetEssenceClass : PopupGetCurrencyBaseClass 
{
	#region OVERRIDE
	#endregion OVERRIDE
}
