// Stand-in for FullSerializer's fsJsonParser: parses JSON text with System.Text.Json.
using System.Text.Json.Nodes;

namespace FullSerializer
{
	public static class fsJsonParser
	{
		/// <summary>
		/// Throws System.Text.Json.JsonException on text that is not JSON.
		/// </summary>
		public static fsData Parse(string input)
		{
			return new fsData(JsonNode.Parse(input));
		}
	}
}
