// Stand-in for NGUI's UIRect (Tasharen Entertainment): the base of widgets and panels, carrying an alpha.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public abstract float alpha { get; set; }
}
