using UnityEngine;
using SimpleJSON;
using lib;
using lib.utils;
using AssetBundles;

/// <summary>
/// Start and Update are empty, so this component adds no behaviour.
/// </summary>
public class GameSocialClass : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{
	}
	
	// Update is called once per frame
	void Update()
	{	
	}
}
