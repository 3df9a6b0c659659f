/*
 * Declares an empty cache manager class with no members.
 */
using UnityEngine;
using EvneDor;
using EvneDor.Store.Core;

public class MysteryBoxCacheManager
{
}
