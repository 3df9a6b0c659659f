/*
 * A hand-written JSON writer for network objects. Each subclass puts its fields into a dictionary
 * in SerialiseMembers, and Serialise turns that dictionary into JSON text, recursing through
 * lists, nested dictionaries and other serialisable objects. Deserialise is the reverse hook and
 * reads fields from a dictionary that has already been parsed. Concrete subclasses call the base
 * first and then write a $classname entry naming their type.
 */
using System.Collections.Generic;
using System;
using System.Text;
using System.Linq;
using EvneDor;
using EvneDor.MiniJSON;
using UnityEngine;

using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor
{
	public abstract class FuzzNetSerialisable
    {
		protected abstract void SerialiseMembers(JSONObject json);
		public abstract void Deserialise(JSONObject json);

		/// <summary>
		/// Picks the output form from the value's runtime type. EvneDorSerialisable is checked
		/// before FuzzNetSerialisable, so those objects go through the FullSerializer bridge
		/// instead of their own Serialise.
		/// </summary>
		protected void ParseJSONValueElement (StringBuilder output, object value)
		{
			if(value == null)
			{
				output.Append ("null");
			}
			else if (value is string)
			{
				// Backslashes are escaped first, so the backslashes added for quotes and control
				// characters are not doubled.
				string str = value.ToString ();

				// We expect quotes and such to break the JSON syntax. So escape.
				str = str
					.Replace("\\", "\\\\")
					.Replace("\"", "\\\"")
					.Replace("\n", "\\n")
					.Replace("\r", "\\r")
					.Replace("\t", "\\t");
				
				output.Append ("\"" + str + "\"");
			} 
			else if (value is bool)
			{
				output.Append(((bool)value) ? "true" : "false");
			}
			else if (value is float)
			{
				// The invariant culture keeps the decimal separator a dot whatever the device
				// locale is.
				output.Append (((double)(float)value).ToString (System.Globalization.CultureInfo.InvariantCulture));
			}
			else if(value is System.Collections.IList)
			{
				output.Append("[");
				// IList also matches arrays, so package arrays such as Costs are written as JSON
				// arrays element by element.
				object[] vals = (value as System.Collections.IList).Cast<object> ().ToArray ();
				for (int i = 0; i < vals.Length; i++)
				{
					if(i > 0)
					{
						output.Append(",");
					}

					ParseJSONValueElement(output, vals[i]);
				}
				output.Append("]");
			}
			else if(value is EvneDorSerialisable)
			{
				output.Append (FuzzNetFullSerialiserBridge.Serialise (value));
			}
			else if (value is FuzzNetSerialisable)
			{
				output.Append ((value as FuzzNetSerialisable).Serialise ());
			}
			else if (value is JSONObject)
			{
				var dict = ((JSONObject)value);

				output.Append ("{");

				for (int i = 0; i < dict.Count; i++)
				{
					if (i > 0)
					{
						output.Append(",");
					}

					output.Append ("\"" + dict.Keys.ToArray ()[i] + "\" : ");
					ParseJSONValueElement (output, dict.Values.ToArray ()[i]);
				}

				output.Append ("}");
			}
			else
			{
				// Everything else, such as int or long, is appended through its ToString form
				// without quotes.
				output.Append (value);
			}
		}

		/// <summary>
		/// Entries are joined with a comma and CRLF, in the dictionary's enumeration order.
		/// </summary>
		public string Serialise()
        {
			var jsonObject = new JSONObject ();
			SerialiseMembers (jsonObject);

			StringBuilder output = new StringBuilder("{");
			string[] headerKeys = jsonObject.Keys.ToArray ();
			object[] headerValues = jsonObject.Values.ToArray ();

			for (int i = 0; i < jsonObject.Count; i++)
			{
				output.Append((i > 0 ? ",\r\n" : string.Empty) + "\"" + headerKeys [i] + "\": ");

				ParseJSONValueElement (output, headerValues [i]);
			}

			output.Append("}");

			return output.ToString ();
		}
	}

	/// <summary>
	/// No-op implementations that serve as the base for concrete types; an instance serialises to
	/// an empty object.
	/// </summary>
	public class FuzzNetObject : FuzzNetSerialisable
	{
		protected override void SerialiseMembers(JSONObject json) {}
		public override void Deserialise(JSONObject json) {}
	}

	public class EvneDorSerialisable : FuzzNetObject
	{
	}

	public class FuzzNetResponse : FuzzNetObject
	{
		/// <summary>
		/// An empty object for later derivation.
		/// </summary>
		public FuzzNetResponse ()
		{
		}
	}

	public class FuzzNetSession : FuzzNetResponse
	{
		public string SessionId;
        public string SessionHandler;

		public FuzzNetSession () {}

		protected override void SerialiseMembers(JSONObject json)
		{
            base.SerialiseMembers(json);

            // Written after the base call, so this name wins over anything a base class put under
            // the same key.
            json["$classname"] = "EvneDor.FuzzNetSession";
			json["SessionId"] = SessionId;
            json["SessionHandler"] = SessionHandler;
		}

		public override void Deserialise (JSONObject json)
		{
			SessionId = (string)SafeDeserialisation.GetValueOrDefault<string>(json, "SessionId");
            SessionHandler = (string)SafeDeserialisation.GetValueOrDefault<string>(json, "SessionHandler");

            // Fields are read first and the base is called afterwards, the reverse of the order
            // used when serialising.
            base.Deserialise(json);
        }
	}

	public class FuzzNetError : FuzzNetResponse
	{
		/// <summary>
		/// Error message, if thrown from the API.
		/// </summary>
		public string message;

		/// <summary>
		/// An empty object for later derivation.
		/// </summary>
		public FuzzNetError () {}

		protected override void SerialiseMembers(JSONObject json)
		{
            base.SerialiseMembers(json);

            json["$classname"] = "EvneDor.FuzzNetError";
			json["message"] = message;
		}

		public override void Deserialise (JSONObject json)
		{
			message = (string)SafeDeserialisation.GetValueOrDefault<string>(json, "message");

            base.Deserialise(json);
        }
	}
}
