// Stand-in for NGUI's UIScrollView: the draggable panel whose content UICenterOnChild and SpringPanel move.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public enum Movement
	{
		Horizontal,
		Vertical,
	}

	public Movement movement = Movement.Horizontal;
}
