using UnityEngine;

public class SettingsPanel : MonoBehaviour {

	//The different parts of a SettingsPanel
	public UILabel name;
	public UISprite icon;
	public UISprite iconSnug;
	public UISprite mainBG;

	//Toggle
	[Header("-Toggle-")]
	public UIButton toggle;
	public UISlider toggleSlider;
	/// <summary>
	/// Change per second; at 4, moving from 0 to 1 takes a quarter of a second.
	/// </summary>
	[SerializeField] float toggleSliderSpeed;

	//Button
	[Header("-Button-")]
	public UIButton button;
	public UISprite tick;
	public UISprite buttonBG;
	public UILabel buttonText;

	//Toggle values
	float _toggleTarget;
	float _toggleValue;

	/// <summary>
	/// Without animation the slider jumps straight to the target; with animation, Update moves it
	/// from its current value.
	/// </summary>
	public void SetToggle(bool pActivated, bool pAnimate){

		//Determine the float equivalent
		float target = pActivated ? 1 : 0;

		//Check whether the value or animation change
		if(target != _toggleTarget || !pAnimate){
			_toggleTarget = target;

			//Is this an animated setting or not
			if(pAnimate){
				//Animated setting must be current setting
				_toggleValue = toggleSlider.value;
			} else {
				//Not animated, must be target setting
				_toggleValue = toggleSlider.value = pActivated ? 1 : 0;
			}
		}
	}

	void Update(){

		//Go up towards target
		if(_toggleValue < _toggleTarget){
			_toggleValue += toggleSliderSpeed * Time.unscaledDeltaTime;
			// Clamped so a large frame step never goes past the target.
			if(_toggleValue > _toggleTarget) _toggleValue = _toggleTarget;
			toggleSlider.value = _toggleValue;
		}
		//Go down towards target
		else if(_toggleValue > _toggleTarget){
			_toggleValue -= toggleSliderSpeed * Time.unscaledDeltaTime;
			if(_toggleValue < _toggleTarget) _toggleValue = _toggleTarget;
			toggleSlider.value = _toggleValue;
		}
	}
}
