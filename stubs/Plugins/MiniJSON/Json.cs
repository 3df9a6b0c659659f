// Stand-in for MiniJSON (Calvin Rien's Json class), handing on to System.Text.Json. Deserialize gives
// Dictionary<string,object> for objects, List<object> for arrays, long for whole numbers, double for
// fractions, string, bool and null; it returns null for text that is not JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			if (json == null)
			{
				return null;
			}
			try
			{
				using (JsonDocument lDocument = JsonDocument.Parse(json))
				{
					return ToObject(lDocument.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		public static string Serialize(object obj)
		{
			using (MemoryStream lStream = new MemoryStream())
			{
				using (Utf8JsonWriter lWriter = new Utf8JsonWriter(lStream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, SkipValidation = true }))
				{
					Write(lWriter, obj);
				}
				return Encoding.UTF8.GetString(lStream.ToArray());
			}
		}

		static object ToObject(JsonElement element)
		{
			switch (element.ValueKind)
			{
			case JsonValueKind.Object:
				Dictionary<string, object> lObject = new Dictionary<string, object>();
				foreach (JsonProperty lProperty in element.EnumerateObject())
				{
					lObject[lProperty.Name] = ToObject(lProperty.Value);
				}
				return lObject;
			case JsonValueKind.Array:
				List<object> lArray = new List<object>();
				foreach (JsonElement lItem in element.EnumerateArray())
				{
					lArray.Add(ToObject(lItem));
				}
				return lArray;
			case JsonValueKind.String:
				return element.GetString();
			case JsonValueKind.Number:
				long lLong;
				if (element.TryGetInt64(out lLong))
				{
					return lLong;
				}
				return element.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
			}
		}

		static void Write(Utf8JsonWriter writer, object value)
		{
			if (value == null)
			{
				writer.WriteNullValue();
			}
			else if (value is string || value is char)
			{
				writer.WriteStringValue(value.ToString());
			}
			else if (value is bool)
			{
				writer.WriteBooleanValue((bool)value);
			}
			else if (value is IDictionary)
			{
				writer.WriteStartObject();
				foreach (DictionaryEntry lEntry in (IDictionary)value)
				{
					writer.WritePropertyName(lEntry.Key.ToString());
					Write(writer, lEntry.Value);
				}
				writer.WriteEndObject();
			}
			else if (value is IEnumerable)
			{
				// Any IEnumerable is written as an array here. MiniJSON takes only an IList this
				// way and writes other collections as their ToString() text.
				writer.WriteStartArray();
				foreach (object lItem in (IEnumerable)value)
				{
					Write(writer, lItem);
				}
				writer.WriteEndArray();
			}
			else if (value is float)
			{
				writer.WriteNumberValue((float)value);
			}
			else if (value is double)
			{
				writer.WriteNumberValue((double)value);
			}
			else if (value is decimal)
			{
				writer.WriteNumberValue((decimal)value);
			}
			else if (value is ulong)
			{
				writer.WriteNumberValue((ulong)value);
			}
			else if (value is int || value is uint || value is long || value is sbyte || value is byte || value is short || value is ushort)
			{
				writer.WriteNumberValue(Convert.ToInt64(value));
			}
			else
			{
				writer.WriteStringValue(value.ToString());
			}
		}
	}
}
