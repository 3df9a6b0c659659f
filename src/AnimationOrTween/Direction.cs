/*
 * Three-way play direction; Reverse is -1, so Toggle is 0 and Forward is 1.
 */
namespace AnimationOrTween
{
	public enum Direction
	{
		Reverse = -1,
		Toggle,
		Forward
	}
}
