/*
 * Swings the object's local rotation around its starting Euler angles by adding _axis scaled by a
 * curve-driven angle between _minAngle and _maxAngle, looping over _rotationTime.
 */
using UnityEngine;

public class GenericRotator : MonoBehaviour 
{
	public Vector3				_axis;
	public float 				_minAngle;
	public float 				_maxAngle;
	public float 				_rotationTime;
	
	public AnimationCurve 		_rotationCurve;
	
	private float 				_angle;
	private float 				_timer;

	private Vector3 			_rotationRoot;
	private float 				_preCalculatedAngle;

	private Vector3				_t_rotation;

	// Use this for initialization
	void Start () 
	{
		_timer = 0;
		
		_rotationRoot = transform.localRotation.eulerAngles;
		_t_rotation = _rotationRoot;

		_preCalculatedAngle = _maxAngle - _minAngle;
	}
	
	// Update is called once per frame
	void Update () 
	{
		_timer += Time.deltaTime;
		if( _timer >= _rotationTime )
		{
			// Subtracting the period instead of zeroing keeps the overshoot, e.g. timer 3.2 with
			// time 3 becomes 0.2.
			_timer -= _rotationTime;
		}
		
		// percentage through the animation time
		float animationCurveInputValue = _timer / _rotationTime;
		
		// using the animation curve
		float animationCurveOutputValue = _rotationCurve.Evaluate(animationCurveInputValue);
		
		// Curve output 0 gives _minAngle and 1 gives _maxAngle, e.g. min -10, max 30 and output
		// 0.25 give 0 degrees.
		_angle = _minAngle + _preCalculatedAngle*animationCurveOutputValue;
		
		_t_rotation = _rotationRoot + _angle * _axis;

		transform.localRotation = Quaternion.Euler( _t_rotation );
	}
}
