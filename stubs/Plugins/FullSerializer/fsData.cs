// Stand-in for FullSerializer's fsData: a JSON value, held as a System.Text.Json node (null for JSON null).
using System.Text.Json.Nodes;

namespace FullSerializer
{
	public sealed class fsData
	{
		internal readonly JsonNode Node;

		internal fsData(JsonNode node)
		{
			Node = node;
		}

		public override string ToString()
		{
			return fsJsonPrinter.CompressedJson(this);
		}
	}
}
