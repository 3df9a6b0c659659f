using System;

/// <summary>
/// Categories of a track layer, combined as flags. Queue criteria require or exclude them.
/// </summary>
[Flags]
public enum LayerCategory
{
	None = 0,
	TrackSpacer = 1 << 0,
	SetPiece = 1 << 1,
	Tutorial = 1 << 2,
	RequiresBendLeft = 1 << 3,
	RequiresBendRight = 1 << 4,
	ManuallyAdded = 1 << 5,
}
