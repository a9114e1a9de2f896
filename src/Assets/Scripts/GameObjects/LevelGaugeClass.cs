/*
 * Shows a level number, an optional localised title and an XP progress gauge for whatever genetics
 * object is assigned. Setting genetics refreshes the display, and the refresh calls Initialise
 * itself if no gauge has been found yet. With a nonzero UpdateAfter delay, the gauge drops to zero
 * and a coroutine eases it up to the target. Set UpdateAfter before genetics, or that assignment's
 * refresh uses the old delay.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using lib.locale;
using lib.utils;
public class LevelGaugeClass : MonoBehaviour {
	private Gauge _gauge;
	private Text _title;
	private Text _number;
	
	private GeneticsClass _genetics;
	private float _targetGaugeValue;
	private float _updateDelay;
	
	
	public void Initialise() {
		_gauge = gameObject.GetComponentInChildren<Gauge>(true);
		var texts = GetComponentsInChildren<Text>(true);
		if(texts.Length == 1) {
			_number = texts[0];
			_title = null;
		} else if(texts.Length == 2) {
			// With two Text children, the one named LevelText becomes the title and the other
			// shows the number, whatever their child order.
			_title = texts[0].name =="LevelText" ? texts[0] : texts[1];
			_number= texts[0].name =="LevelText" ? texts[1] : texts[0];
			_title.text = Loc.TU("LEVEL", "IDS_LEVEL");
		} else {
			throw new Exception("Did not find the expected 1 or 2 Text Fields in this gameObject!");
		}
	}
	public GeneticsClass genetics { 
		set {
			_genetics = value;
			UpdateTextAndGaugeValue();
		} get {
			return _genetics;
		}
	}
	
	public void UpdateTextAndGaugeValue() {
		if(_gauge == null) {
			Initialise();
		}
		if(_genetics != null) {
			if(_number != null) {
				_number.text = _genetics.Level.ToString();
			}
			if(_gauge != null) {
				// A zero delay sets the gauge at once; otherwise the gauge restarts at zero and
				// AnimateGauge raises it after waiting.
				if(_updateDelay == 0) {
					_gauge.Value = _genetics.xpProgressToNextLevel;
				} else {
					_targetGaugeValue = _genetics.xpProgressToNextLevel;
					_gauge.Value = 0;
					StartCoroutine(AnimateGauge());
				}
			}
		} else {
			if(_number != null) {
				_number.text = string.Empty;
			}
			if(_gauge != null) {
				_gauge.Value = 0;
			}
			_targetGaugeValue = 0;
		}
	}
	
	private IEnumerator AnimateGauge() {
		var currentTime = 0f;
		yield return new WaitForSeconds(_updateDelay);
		while(_gauge.Value < _targetGaugeValue) {
			// The fourth argument scales with the target: 0.3 for an empty gauge, 1.0 for a full
			// one, so a target of 0.5 gives 0.65.
			_gauge.Value = Common.Transition(currentTime, 0, _targetGaugeValue, _targetGaugeValue * 0.7f + 0.3f, Common.Transitions.EASE_OUT);
			currentTime += Time.deltaTime;
			yield return new WaitForSeconds(Time.deltaTime);
		}
	}
	
	public float UpdateAfter { set {
			_updateDelay = value;
		} }
}
