/*
 * Stores a list of bone names on an outfit item, nothing else.
 */
using UnityEngine;

public class OutfitItem : MonoBehaviour
{
	public string[] bones;
}
