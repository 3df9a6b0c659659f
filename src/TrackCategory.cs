using System;

/// <summary>
/// Values are distinct bits, so categories may be combined. None is the empty combination.
/// </summary>
[Flags]
public enum TrackCategory
{
	None = 0,
	Start = 1,
	/// <summary>
	/// Declared out of numeric order; the value, not the position, sets the bit.
	/// </summary>
	ManuallyAdded = 512, // 0x00000200
	Random = 2,
	RandomBridge = 4
}
