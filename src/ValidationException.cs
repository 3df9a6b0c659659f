using System;
using UnityEngine;

/// <summary>
/// Thrown by RunValidation when scene data is set up wrongly. Names the object at fault.
/// </summary>
public class ValidationException : Exception
{
	public ValidationException(string lMessage) : base(lMessage)
	{
	}

	public ValidationException(string lMessage, GameObject lGameObject) : base(lMessage + " (" + lGameObject.name + ")")
	{
	}
}
