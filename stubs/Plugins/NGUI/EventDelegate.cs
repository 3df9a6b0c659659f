// Stand-in for NGUI's EventDelegate: a callback bound either to a delegate or to a method found by name
// on a MonoBehaviour (through reflection, private methods and methods with parameters included).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	/// <summary>
	/// One argument of a method called by name. Its value is handed to the method when the delegate runs.
	/// </summary>
	[Serializable]
	public class Parameter
	{
		public object value;
		public Type expectedType = typeof(void);

		public Parameter()
		{
		}

		public Parameter(object val)
		{
			value = val;
		}
	}

	[SerializeField] MonoBehaviour mTarget;
	[SerializeField] string mMethodName;
	[SerializeField] Parameter[] mParameters;

	public bool oneShot = false;

	[NonSerialized] Callback mCachedCallback;
	[NonSerialized] MethodInfo mMethod;

	public EventDelegate()
	{
	}

	public EventDelegate(Callback call)
	{
		Set(call);
	}

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		Set(target, methodName);
	}

	public MonoBehaviour target
	{
		get { return mTarget; }
		set { Set(value, mMethodName); }
	}

	public string methodName
	{
		get { return mMethodName; }
		set { Set(mTarget, value); }
	}

	/// <summary>
	/// Sized from the target method's signature, so parameters[i].value can be set right after construction.
	/// </summary>
	public Parameter[] parameters
	{
		get
		{
			if (mParameters == null)
			{
				Cache();
			}
			return mParameters;
		}
	}

	void Set(Callback call)
	{
		mTarget = null;
		mMethodName = null;
		mParameters = null;
		mMethod = null;
		mCachedCallback = call;
		if (call != null)
		{
			MonoBehaviour lBehaviour = call.Target as MonoBehaviour;
			if (lBehaviour != null)
			{
				mTarget = lBehaviour;
				mMethodName = call.Method.Name;
			}
		}
		mParameters = new Parameter[0];
	}

	void Set(MonoBehaviour target, string methodName)
	{
		mTarget = target;
		mMethodName = methodName;
		mCachedCallback = null;
		mMethod = null;
		mParameters = null;
		Cache();
	}

	void Cache()
	{
		if (mMethod == null && mTarget != null && !string.IsNullOrEmpty(mMethodName))
		{
			for (Type lType = mTarget.GetType(); lType != null && mMethod == null; lType = lType.BaseType)
			{
				MethodInfo[] lMethods = lType.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				for (int i = 0; i < lMethods.Length; ++i)
				{
					if (lMethods[i].Name == mMethodName)
					{
						mMethod = lMethods[i];
						break;
					}
				}
			}
			if (mMethod == null)
			{
				Debug.LogError("Could not find method '" + mMethodName + "' on " + mTarget.GetType());
			}
		}

		if (mMethod != null)
		{
			ParameterInfo[] lInfos = mMethod.GetParameters();
			if (mParameters == null || mParameters.Length != lInfos.Length)
			{
				Parameter[] lOld = mParameters;
				mParameters = new Parameter[lInfos.Length];
				for (int i = 0; i < lInfos.Length; ++i)
				{
					mParameters[i] = (lOld != null && i < lOld.Length && lOld[i] != null) ? lOld[i] : new Parameter();
				}
			}
			for (int i = 0; i < lInfos.Length; ++i)
			{
				if (mParameters[i] == null)
				{
					mParameters[i] = new Parameter();
				}
				mParameters[i].expectedType = lInfos[i].ParameterType;
			}
		}
		else if (mParameters == null)
		{
			mParameters = new Parameter[0];
		}
	}

	/// <summary>
	/// Runs the callback. Returns false when there is nothing to call (no delegate, or a destroyed target).
	/// </summary>
	public bool Execute()
	{
		if (mCachedCallback != null)
		{
			// A callback on a destroyed MonoBehaviour is skipped.
			if (!ReferenceEquals(mTarget, null) && mTarget == null)
			{
				return false;
			}
			mCachedCallback();
			return true;
		}

		Cache();
		if (mMethod == null || (!mMethod.IsStatic && mTarget == null))
		{
			return false;
		}

		object[] lArgs = null;
		if (mParameters.Length > 0)
		{
			lArgs = new object[mParameters.Length];
			for (int i = 0; i < mParameters.Length; ++i)
			{
				lArgs[i] = mParameters[i] != null ? mParameters[i].value : null;
			}
		}

		try
		{
			mMethod.Invoke(mMethod.IsStatic ? null : mTarget, lArgs);
		}
		catch (TargetInvocationException e)
		{
			ExceptionDispatchInfo.Capture(e.InnerException).Throw();
		}
		return true;
	}

	/// <summary>
	/// Runs every delegate of the list in order; one-shot delegates are removed after they run.
	/// Handlers may change the list while it runs.
	/// </summary>
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null)
		{
			return;
		}
		for (int i = 0; i < list.Count; )
		{
			EventDelegate lDelegate = list[i];
			if (lDelegate != null)
			{
				lDelegate.Execute();
			}
			if (i < list.Count && ReferenceEquals(list[i], lDelegate))
			{
				if (lDelegate != null && lDelegate.oneShot)
				{
					list.RemoveAt(i);
				}
				else
				{
					++i;
				}
			}
		}
	}

	/// <summary>
	/// Two delegates are equal when they call the same method on the same target (or wrap equal callbacks).
	/// </summary>
	public override bool Equals(object obj)
	{
		EventDelegate lOther = obj as EventDelegate;
		if (lOther == null)
		{
			return false;
		}
		if (ReferenceEquals(this, lOther))
		{
			return true;
		}
		if (mTarget != null || lOther.mTarget != null)
		{
			return mTarget == lOther.mTarget && mMethodName == lOther.mMethodName;
		}
		return mCachedCallback != null && mCachedCallback.Equals(lOther.mCachedCallback);
	}

	public override int GetHashCode()
	{
		string lName = mMethodName ?? (mCachedCallback != null ? mCachedCallback.Method.Name : null);
		return lName != null ? lName.GetHashCode() : 0;
	}

	public override string ToString()
	{
		if (mTarget != null)
		{
			return mTarget.GetType() + "/" + mMethodName;
		}
		return mCachedCallback != null ? mCachedCallback.Method.Name : "[delegate]";
	}
}
