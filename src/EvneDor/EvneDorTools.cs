using System.Collections.Generic;
using System;
using UnityEngine;

using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor
{
	public static class EvneDorTools
	{
		/// <summary>
		/// Works in place and returns the same dictionary. Values ConvertObject can build are
		/// replaced. Other nested dictionaries that carry $classname are tried with FullSerializer,
		/// and the rest are converted recursively.
		/// </summary>
		public static JSONObject ConvertDictionary (JSONObject inputDictionary)
		{
			// Keys and values are copied first because assigning through the indexer while
			// enumerating the dictionary would throw.
			var keys = new List<string>(inputDictionary.Keys);
			var vals = new List<object>(inputDictionary.Values);
			for (int w = 0; w < keys.Count; w++)
			{
				var converted = ConvertObject(vals [w]);
				if (converted != null)
				{
					inputDictionary [keys [w]] = converted;
				}
				else if (vals[w] is JSONObject)
				{
					JSONObject asJson = vals[w] as JSONObject;
					if (asJson.ContainsKey("$classname"))
					{
						converted = FuzzNetFullSerialiserBridge.Deserialise(typeof(EvneDorSerialisable), EvneDor.MiniJSON.Json.Serialize(vals[w]));
						if (converted != null)
						{
							inputDictionary[keys[w]] = converted;
						}
						else
						{
							EvneDorTools.ConvertDictionary(asJson);
						}

					}
					else
					{
						EvneDorTools.ConvertDictionary(asJson);
					}
				}
			}

			return inputDictionary;
		}


        /// <summary>
        /// Takes a JSON object and, if it names a class in $classname, creates an object
        /// of that class and deserialises the JSON onto it.
        /// </summary>
        /// <returns>The created object, or null if none could be created.</returns>
        /// <param name="inputDictionary">JSON object to convert.</param>
        public static object ConvertObject (object inputDictionary)
		{
			// Returns null for anything that is not a dictionary, and for a $classname the creator
			// cannot build. A $classname that is not a string fails the cast and throws.
			if(inputDictionary is JSONObject)
			{
				object newObject = null;

				var dict = (JSONObject)inputDictionary;

				if(dict.ContainsKey("$classname"))
				{
					newObject = FuzzNetObjectCreator.CreateObject((string)dict["$classname"]);
				}

				if (newObject == null)
				{
					if (dict.ContainsKey("$classname"))
					{
					}
				}
				else
				{
					((FuzzNetObject)newObject).Deserialise(dict);
				}

				return newObject;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Null input gives null. Elements that are not wrapped objects are cast directly.
		/// </summary>
		public static TYPE[] ConvertArray<TYPE> (object[] array)
        {
			if (array == null) return null;

			TYPE[] outputArray = new TYPE [array.Length];

			for (int i = 0; i < array.Length; i++)
			{
				object converted = ConvertObject (array [i]);

				if (converted == null)
				{
					// This means it's not a valid \wrapped\ object. Try a direct cast. 
					// if we fail due to the json object having an unexpected member set, 
					// return a default object.
					
					if (array [i] is Int64)
					{
						if (typeof(TYPE) == typeof(int))
						{
							outputArray [i] = (TYPE)(object)(int)((Int64)array [i]);
						}
						else if (typeof(TYPE) == typeof(float))
						{
							outputArray [i] = (TYPE)(object)(float)((Int64)array [i]);
						}
						else if (typeof(TYPE) == typeof(double))
						{
							outputArray [i] = (TYPE)(object)(double)((Int64)array [i]);
						}
						else if (typeof(TYPE) == typeof(Int64))
						{
							outputArray [i] = (TYPE)(object)(Int64)((Int64)array [i]);
						}
						else
						{
							throw new Exception("[FuzzNet] Casting from long to anything other than int, float, double or long is not allowed.");
						}
					}
					else
					{
						try
						{
							// An element of the wrong type becomes default(TYPE) instead of
							// failing the whole array.
							outputArray [i] = (TYPE)array[i];
						}
						catch (InvalidCastException)
						{
							outputArray [i] = default(TYPE);
						}
					}
				}
				else
				{
					outputArray[i] = (TYPE)converted;
				}
			}

			return outputArray;
		}
	}
}
