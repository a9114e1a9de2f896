using UnityEngine;
using UnityEngine.Events;

// One button of an alert: its label, what pressing it does, whether it is the cancelling choice,
// and an optional icon shown beside the label (a price's currency, for instance).
public class ButtonSpecifier
{
	public readonly string Label;
	public readonly UnityAction Callback;
	public readonly bool IsCancel;
	public readonly Sprite Icon;

	public ButtonSpecifier( string inLabel, UnityAction inCallback, bool inIsCancel = false, Sprite inIcon = null )
	{
		Label = inLabel;
		Callback = inCallback;
		IsCancel = inIsCancel;
		Icon = inIcon;
	}
}
