/*
 * Declares a coin controller singleton with no members of its own.
 */
using UnityEngine;

public class CoinController : SingletonMonoBehaviour<CoinController>
{
}
