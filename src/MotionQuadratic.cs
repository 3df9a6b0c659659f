using UnityEngine;

public class MotionQuadratic : Motion
{
	float a, b; // Internal half-parabola variables based on velocity vertex (we assume one push per animation)
	
	public
	MotionQuadratic( float initialNormalizedVelocity )
	{
		// Parabola with f(0)=0, f(1)=a+b=1 and f'(0)=v. With v=0.5: a=0.5, so f'(1)=2*0.5+0.5=1.5.
		b =              initialNormalizedVelocity;
		a = 1f - b;
	}
	
	public override
	float Get( float t )
	{
		// Clamp normalised time value
		if (t > 1f) {
			t = 1f;
		}else if( t < 0f ){
			t = 0f;
		}
		return a*t*t + b*t;
	}
	
	public override
	float GetVelocity( float t )
	{
		// Clamp normalised time value
		if (t > 1f) {
			t = 1f;
		}else if( t < 0f ){
			t = 0f;
		}
		
		return 2f*a*t + b;
	}
}
