/*
 * Inspector-set data for one deployable troop, plus its runtime-assigned button.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[Serializable]
public class Troop
{
	public GameObject deployableTroops;

	public int troopCosts;

	public Sprite buttonImage;

	[HideInInspector]
	public Button button;
}
