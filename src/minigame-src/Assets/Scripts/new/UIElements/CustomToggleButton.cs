/*
 * A toggle built on Selectable that drives an Animator through trigger hashes. An accepted press
 * sets Click; the matching release sets Release, flips the on state, plays the toggle sound and
 * raises OnValueChangedByUser. Setting IsOn from code raises no event and only asks the animator
 * for the matching resting state.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(Animator))]
public class CustomToggleButton : Selectable
{
	private static readonly int ON_TRIGGER = Animator.StringToHash("On");
	private static readonly int OFF_TRIGGER = Animator.StringToHash("Off");
	private static readonly int CLICK_TRIGGER = Animator.StringToHash("Click");
	private static readonly int RELEASE_TRIGGER = Animator.StringToHash("Release");

	private static readonly int TOGGLE_ON_STATE = Animator.StringToHash("GenericToggleOn");
	private static readonly int TOGGLE_OFF_STATE = Animator.StringToHash("GenericToggleOff");
	private static readonly int TOGGLE_ONPRESSED_STATE = Animator.StringToHash("GenericToggleOnPressed");
	private static readonly int TOGGLE_OFFPRESSED_STATE = Animator.StringToHash("GenericToggleOffPressed");

	private Animator _animator;
	private bool _isOn;

	private UnityEngine.UI.Toggle.ToggleEvent _onValueChangedByUser = new UnityEngine.UI.Toggle.ToggleEvent();

	private bool _wasPointerDown;

	protected override void Awake()
	{
		_animator = GetComponent<Animator>();
	}

	/// <summary>
	/// Sets On or Off only when the layer-0 state differs, and does nothing while the animator is
	/// inactive; OnEnable calls it again to catch up.
	/// </summary>
	private void UpdateAnimState()
	{
		if (_animator.isActiveAndEnabled)
		{
			AnimatorStateInfo curStateInfo = _animator.GetCurrentAnimatorStateInfo(0);

			if (_isOn && curStateInfo.shortNameHash != TOGGLE_ON_STATE)
			{
				_animator.SetTrigger(ON_TRIGGER);
			}
			else if (!_isOn && curStateInfo.shortNameHash != TOGGLE_OFF_STATE)
			{
				_animator.SetTrigger(OFF_TRIGGER);
			}

		}
	}

	public override void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
	{
		if (!IsInteractable()) return;

		AnimatorStateInfo curStateInfo = _animator.GetCurrentAnimatorStateInfo(0);

		if (curStateInfo.shortNameHash == TOGGLE_ONPRESSED_STATE || curStateInfo.shortNameHash == TOGGLE_OFFPRESSED_STATE) return; // we don't want button presses which are already occuring to be stopped and trigger another

		base.OnPointerDown(eventData);

		// Marks this press as accepted, so OnPointerUp ignores releases of presses rejected above.
		_wasPointerDown = true;
		_animator.SetTrigger(CLICK_TRIGGER);
	}

	public override void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
	{
		if (!_wasPointerDown)
		{
			return;
		}

		base.OnPointerUp(eventData);

		_wasPointerDown = false;
		_animator.SetTrigger(RELEASE_TRIGGER);

		AudioClass.PlayAudioGroup("toggle");

		//Toggle the button
		_isOn = !_isOn;

		// The field is flipped directly rather than through IsOn, so UpdateAnimState does not run
		// and only the Click and Release triggers drive the animation on user input.
		OnValueChangedByUser.Invoke(_isOn);
	}

	public bool IsOn
	{
		get { return _isOn; }

		set
		{
			if (_isOn != value)
			{
				_isOn = value;
				UpdateAnimState();
			}
		}
	}

	public Toggle.ToggleEvent OnValueChangedByUser { get { return _onValueChangedByUser; } }

	private new void OnEnable()
	{
		base.OnEnable();
		UpdateAnimState();
	}
}
