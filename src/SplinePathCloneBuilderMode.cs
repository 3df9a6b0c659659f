/// <summary>
/// Two clone modes, individual or grouped, with CloneIndividual as the zero default.
/// </summary>
public enum SplinePathCloneBuilderMode
{
	CloneIndividual,
	CloneGroup
}
