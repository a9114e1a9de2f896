/*
 * Shows essence progress as "collected/total" text driven by Essence's static events. It
 * subscribes in Awake and unsubscribes in OnDestroy, so the static events stop calling a destroyed
 * counter. A new spawn resets the count to zero, and each collection raises it by one, for example
 * "3/10".
 */
using UnityEngine;
using UnityEngine.UI;

public class EssenceHeaderCounter : MonoBehaviour {
	//
	private Text _text;
	private int _numCurrent;
	private int _numTotal;
    //
    //
    void Awake() {
		_text = GetComponent<Text>();
		Essence.OnResetAndSpawn += ResetEssence;
		Essence.OnEssenceCollected += IncrementCurrentCount;
	}

	void OnDestroy() {
		Essence.OnResetAndSpawn -= ResetEssence;
		Essence.OnEssenceCollected -= IncrementCurrentCount;
	}

	private void ResetEssence(int inNumTotal) {
		_numCurrent = 0;
		_numTotal = inNumTotal;
		UpdateText();
	}

	private void IncrementCurrentCount() {
		_numCurrent++;
		UpdateText();
	}

	private void UpdateText() {
		_text.text = _numCurrent + "/" + _numTotal;
	}
}
