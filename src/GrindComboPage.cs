/*
 * A component that only holds an inspector-set array of grind combo objects.
 */
using UnityEngine;

public class GrindComboPage : MonoBehaviour {

    public GameObject[] grindCombos;
}
