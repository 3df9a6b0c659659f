/// <summary>
/// Track object data whose validation runs the base checks first and then rejects it, with a
/// ValidationException tied to its gameObject, when either modelPrefabPath or collisionPrefabPath
/// is null or empty.
/// </summary>
public class BreakableObjectData : TrackObjectData
{
	public BreakableObjectData()
	{
		
	}

	public override void MirrorAboutSpline()
	{
		base.MirrorAboutSpline();
	}

	public override void RunValidation()
	{
		base.RunValidation();

		if(string.IsNullOrEmpty(modelPrefabPath))
		{
			throw new ValidationException("Expected a modelPrefabPath", gameObject);
		}
		if(string.IsNullOrEmpty(collisionPrefabPath))
		{
			throw new ValidationException("Expected a collisionPrefabPath", gameObject);
		}

	}
}
