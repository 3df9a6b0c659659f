using System;

/// <summary>
/// Values are distinct bits, so categories may be combined. No member has the value 0, so an empty
/// combination has no name.
/// </summary>
[Flags]
public enum TrackCategory
{
	Start = 1,
	/// <summary>
	/// Declared out of numeric order; the value, not the position, sets the bit.
	/// </summary>
	ManuallyAdded = 512, // 0x00000200
	Random = 2,
	RandomBridge = 4
}
