/*
 * Waits _flickerDelayTime seconds, then toggles _target on and off _flickerToggleCount times,
 * spaced _flickerToggleTime apart, and repeats this cycle. A single timer is shared by both states
 * of the machine in Update.
 */
using UnityEngine;

public class GenericFlicker : MonoBehaviour 
{
	public float		_flickerDelayTime;
	public float		_flickerToggleTime;
	public int			_flickerToggleCount;

	public GameObject	_target;
	
	private float		_timer;
	private int			_flickerCounter;

	enum STATE
	{
		DELAY,
		FLICKER
	};

	private STATE		_state;

	// Use this for initialization
	void Start () 
	{
		_state = STATE.DELAY;
		_timer = 0;
	}
	
	// Update is called once per frame
	void Update () 
	{
		_timer += Time.deltaTime;

		if( _state == STATE.DELAY )
		{
			if( _timer >= _flickerDelayTime )
			{
				_state = STATE.FLICKER;
				_flickerCounter = 0;
				// Starting the timer at the toggle time makes the first toggle fire on the next
				// frame instead of one interval later.
				_timer = _flickerToggleTime;
			}
		} else if( _state == STATE.FLICKER ) 
		{
			if( _timer > _flickerToggleTime )
			{
				_target.SetActive( _target.activeInHierarchy == false );
				_flickerCounter++;

				if( _flickerCounter >= _flickerToggleCount )
				{
					_state = STATE.DELAY;
					_flickerCounter = 0;
					_timer = 0;
				} else {
					_timer = 0;
				}
			}
		}
	}
}
