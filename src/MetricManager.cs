/*
 * Named counters that accumulate an int or a float and write their current value, as text, into a
 * string dictionary under their name.
 */
using UnityEngine;
using System.Collections.Generic;

public class MetricStatInt
{
	private int _value;
	private string _name;

	public MetricStatInt(string lName)
	{
		_name = lName;
		Reset();
	}

	public void Reset()
	{
		_value = 0;
	}

	public void Increment(int lValue)
	{
		_value += lValue;
	}

	public void Decrement(int lValue)
	{
		_value -= lValue;
	}

	public void Metric(Dictionary<string, string> lMetric)
	{
		 // Dictionary.Add throws when the key already exists, so each stat name must be unique
		 // within one dictionary.
		 lMetric.Add(_name, _value.ToString());
	}
}

public class MetricStatFloat
{
	private float _value;
	private string _name;

	public MetricStatFloat(string lName)
	{
		_name = lName;
		Reset();
	}

	public void Reset()
	{
		_value = 0;
	}

	public void Increment(float lValue)
	{
		_value += lValue;
	}

	public void Decrement(float lValue)
	{
		_value -= lValue;
	}

	public void Metric(Dictionary<string, string> lMetric)
	{
		// The float is truncated toward zero, e.g. 2.9 writes "2".
		lMetric.Add(_name, ((int)_value).ToString());
	}
}
