/*
 * Holds the inspector references for one crafting panel: its three slots, plus and tick images,
 * two count labels, craft button and glow line, along with hidden runtime data objects and slot
 * images.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CraftPanelClass : MonoBehaviour
{
	public int Index;
	public GameObject Slot01;
	public GameObject Slot02;
	public GameObject Slot03;
	public GameObject ImagePlus;
	public GameObject ImageTick;
	public Text Count01;
	public Text Count02;
	public PulsingButtonClass CraftButton;
	public Image Glowline;

	[HideInInspector] public GameObject Data01;
	[HideInInspector] public GameObject Data02;
	[HideInInspector] public GameObject Data03;
	[HideInInspector] public List< GameObject > SlotImages;
}
