/// <summary>
/// How much decoration the track is built with. A decoration layer is used only when its level is
/// at or below the level asked for.
/// </summary>
public enum DecorationLevel
{
	Beautiful,
	Fantastic,
}
