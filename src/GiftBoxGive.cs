/*
 * Declares a singleton screen with no members of its own; all behaviour is inherited.
 */
using UnityEngine;
using EvneDor.HugoTrollRace2.Gifting;

public class GiftBoxGive : UISingletonScreen<GiftBoxGive> {

}
