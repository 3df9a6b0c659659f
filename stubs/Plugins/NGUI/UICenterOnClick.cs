// Stand-in for NGUI's UICenterOnClick: on an element of a centring scroll view, a tap centres the view on it.
using UnityEngine;

public class UICenterOnClick : MonoBehaviour
{
	void OnClick()
	{
		UICenterOnChild lCenter = GetComponentInParent<UICenterOnChild>();
		if (lCenter != null && lCenter.enabled)
		{
			lCenter.CenterOn(transform);
		}
	}
}
