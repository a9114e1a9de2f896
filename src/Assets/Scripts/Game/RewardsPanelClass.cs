/*
 * Shows or hides three reward icons (dragon points, pearls, awakens) from a JSON reward node, each
 * with a "+N" label read from the node. It can also fade the icons and their labels together
 * through one alpha value.
 */
using UnityEngine;
using UnityEngine.UI;

using lib;
using lib.locale;
using lib.utils;

using SimpleJSON;


public class RewardsPanelClass : MonoBehaviour {
	[SerializeField]
	protected Image _rewardDragon;
	[SerializeField]
	protected Image _rewardPearl;
	[SerializeField]
	protected Image _rewardAwaken;

	public void Initialise(JSONNode inRewardsData = null) {

	}

	/// <summary>
	/// A null node leaves all icons as they were; otherwise each icon ends up shown or hidden.
	/// </summary>
	public void UpdateRewardIcons(JSONNode inRewardsData) {
		if (inRewardsData != null) {
			bool isZeroCountDragon = true;
			bool isZeroCountPearl = true;
			bool isZeroCountAwaken = true;

			// A key must both exist and parse as a positive int, so a missing key, 0 or a negative
			// value all hide the icon.
			if (inRewardsData.ContainsKey("d_points") && inRewardsData["d_points"].AsInt > 0) {
				_rewardDragon.gameObject.SetActive(true);
				// The label takes the node's text as is, e.g. "d_points": 25 gives "+25".
				_rewardDragon.GetComponentInChildren<Text>().text = "+" + inRewardsData["d_points"];
				isZeroCountDragon = false;
			}

			if (inRewardsData.ContainsKey("pearls") && inRewardsData["pearls"].AsInt > 0) {
				_rewardPearl.gameObject.SetActive(true);
				_rewardPearl.GetComponentInChildren<Text>().text = "+" + inRewardsData["pearls"];
				isZeroCountPearl = false;
			}

			if (inRewardsData.ContainsKey("awakens") && inRewardsData["awakens"].AsInt > 0) {
				_rewardAwaken.gameObject.SetActive(true);
				_rewardAwaken.GetComponentInChildren<Text>().text = "+" + inRewardsData["awakens"];
				isZeroCountAwaken = false;
			}

			// Hiding runs only after all three checks, so each flag decides one icon
			// independently.
			if (isZeroCountDragon) {
				DisableReward(_rewardDragon);
			}

			if (isZeroCountPearl) {
				DisableReward(_rewardPearl);
			}

			if (isZeroCountAwaken) {
				DisableReward(_rewardAwaken);
			}
		}
	}

	/// <summary>
	/// Null-tolerant, unlike the show branches above, which use the image fields directly.
	/// </summary>
	private void DisableReward(Image inImage) {
		if (inImage != null) {
			inImage.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// The dragon image's colour, with the new alpha, is written to the dragon and pearl images.
	/// The dragon label's colour, with the new alpha, is written to both labels. The awaken icon is
	/// optional and is skipped when unassigned.
	/// </summary>
	public void SetAlpha(float value) {
		Color temp = _rewardDragon.color;
		temp.a = value;
		_rewardDragon.color = temp;
		_rewardPearl.color = temp;

		temp = _rewardDragon.GetComponentInChildren<Text>().color;
		temp.a = value;
		_rewardDragon.GetComponentInChildren<Text>().color = temp;
		_rewardPearl.GetComponentInChildren<Text>().color = temp;

		if (_rewardAwaken != null) {
			_rewardAwaken.color = temp;
			_rewardAwaken.GetComponentInChildren<Text>().color = temp;
		}
	}
}
