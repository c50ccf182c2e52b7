/*
 * Holds the child object that is switched on to show a filled mana point.
 */
using UnityEngine;
using TMPro;

public class UIManaBlip : MonoBehaviour
{
	public GameObject Blip;
}
