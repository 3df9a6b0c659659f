/*
 * Moves the object back and forth along _axis from its starting local position, looping an
 * animation curve over _movementTime and mapping its output onto the range from _lowerDistance to
 * _upperDistance.
 */
using UnityEngine;

public class GenericMover : MonoBehaviour 
{
	public Vector3				_axis;
	public float 				_lowerDistance;
	public float 				_upperDistance;
	public float 				_movementTime;
	
	public AnimationCurve 		_movementCurve;
	
	private float 				_angle;
	private float 				_timer;
	
	private Vector3 			_positionRoot;
	private float 				_preCalculatedDistance;

	private Vector3				_t_position;
	
	// Use this for initialization
	void Start () 
	{
		_timer = 0;
		
		_positionRoot = transform.localPosition;
		_t_position = _positionRoot;

		_preCalculatedDistance = _upperDistance - _lowerDistance;
	}
	
	// Update is called once per frame
	void Update () 
	{
		_timer += Time.deltaTime;
		if( _timer >= _movementTime )
		{
			// Subtracting the period carries the overshoot into the next loop, e.g. timer 2.1 with
			// time 2 becomes 0.1.
			_timer -= _movementTime;
		}
		
		// percentage through the animation time
		float animationCurveInputValue = _timer / _movementTime;
		
		// using the animation curve
		float animationCurveOutputValue = _movementCurve.Evaluate(animationCurveInputValue);
		
		// Curve output 0 gives _lowerDistance and 1 gives _upperDistance; e.g. lower 1, upper 3
		// and output 0.5 give 2 units along _axis.
		_angle = _lowerDistance + _preCalculatedDistance*animationCurveOutputValue;
		
		_t_position = _positionRoot + _angle * _axis;
		
		transform.localPosition = _t_position;
	}
}
