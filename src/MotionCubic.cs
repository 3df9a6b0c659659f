using UnityEngine;

public class MotionCubic : Motion
{
	float a, b, c; // Internal lerp variables based on velocity vertex (we assume one push per animation)
	
	public
	MotionCubic( float initialNormalizedVelocity )
	{
		// Cubic with f(0)=0, f(1)=1, f'(0)=v and f'(1)=0. With v=2: a=2, b=-3, c=2, so
		// f(1)=2-3+2=1.
		a = -2f + 2f*initialNormalizedVelocity;
		b =  3f - 3f*initialNormalizedVelocity;
		c =       1f*initialNormalizedVelocity;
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
		
		float t2 = t*t;
		float t3 = t2*t;
		return a*t3 + b*t2 + c*t;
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
		
		return  3f*a*t*t + 2f*b*t + c;
	}
}
