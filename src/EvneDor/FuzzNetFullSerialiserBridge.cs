using System;
using System.Collections.Generic;
using FullSerializer;
using EvneDor.MiniJSON;

using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor
{
	/// <summary>
    /// Acts as an interface for FullSerializer.
    /// It isn't technically used in hivetraffic, since the code will not serialiseMembers
    /// into full serializer compatible JSON. However, you can define classes to be serialized
    /// in a custom manner - and this system provides the scope to do so.
    /// </summary>
    public static class FuzzNetFullSerialiserBridge
    {
        /// <summary>
        /// One serializer instance is shared by every call.
        /// </summary>
        private static readonly fsSerializer _serializer = new fsSerializer();

        /// <summary>
        /// Serializes a value into JSON via FullSerializer
        /// </summary>
        /// <param name="value">Value to serialize</param>
        /// <returns>JSON data</returns>
        public static string Serialise(object value)
        {
            return Serialise(value.GetType(), value);
        }

        /// <summary>
        /// Serializes a value into JSON via FullSerializer
        /// Preferred over EvneDor.MiniJSON.Json.Serialize(...) where possible
        /// because it uses consistent key names (see custom DataConverters).
        /// </summary>
        /// <param name="type">Type to serialize under</param>
        /// <param name="value">Value to serialize</param>
        /// <returns>JSON data</returns>
        public static string Serialise(Type type, object value)
        {
            string output = null;
            fsData data = null;
            // AssertSuccessWithoutWarnings throws on any failure or warning, so no partial output
            // is returned.
            _serializer.TrySerialize(type, value, out data).AssertSuccessWithoutWarnings();

            output = fsJsonPrinter.CompressedJson(data);

            if (output != null)
            {
                // FullSerializer tags types with "$type" while the rest of this code reads
                // "$classname". The replace is textual, so it changes every occurrence in the
                // text, and Deserialise reverses it.
                output = output.Replace("$type", "$classname");
            }

            return output;
        }

		/// <summary>
		/// Elements that are not dictionaries come out as null, and a null list gives null.
		/// </summary>
		public static object[] Deserialise (Type type, List<object> input)
		{
			List<object> outputList = new List<object> ();
			
			if (input == null) return null;
			
			for (int i = 0; i < input.Count; i++)
			{
				JSONObject housedObj = input[i] as JSONObject;
				outputList.Add(Deserialise (type, housedObj));
			}

			return outputList.ToArray ();
		}

        /// <summary>
        /// Deserialise a Mini/FuzzNet-JSON object into a FullSerialiser compatible object.
        /// </summary>
        /// <param name="type">Type for underlying object to be deserialised on to. Needed for FullSerialiser converters and reflection.</param>
        /// <param name="miniJSONObject">A Mini/FuzzNet-JSON object.</param>
        /// <returns></returns>
        public static object Deserialise(Type type, JSONObject miniJSONObject)
        {
            if(miniJSONObject == null) // deserialisation should fail gracefully.
            {
                return null;
            }

            // Going through a string means the $classname renaming and the FullSerializer parser
            // apply here too.
            string json = Json.Serialize(miniJSONObject);
            return Deserialise(type, json);
        }

        /// <summary>
        /// The correct deserialisation method if you have the base type and the object is serialised as JSON.
        /// </summary>
        /// <param name="type">Expected type of incoming data</param>
        /// <param name="serializedState">Serialized data/JSON string</param>
        /// <returns></returns>
        public static object Deserialise(Type type, string serializedState)
        {
            object result = null;

            // the decoder will convert $classname->$type for us.
            serializedState = serializedState.Replace("$classname", "$type");

            fsData data = fsJsonParser.Parse(serializedState);

            // Any failure or warning yields null rather than an exception.
            try
            {
                _serializer.TryDeserialize(data, type, ref result).AssertSuccessWithoutWarnings();
            }
            catch (Exception)
            {
                result = null;
            }

            return result;
        }
    }
}
