/*
 * On Start, shows GameClass.BuildInfo in the first child Text, if there is one.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScreenSettingsBuildInfoClass : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{
		Text headerText = GetComponentInChildren<Text>();

		if(headerText != null)
		{
			headerText.text = GameClass.BuildInfo;
		}
	}
}
