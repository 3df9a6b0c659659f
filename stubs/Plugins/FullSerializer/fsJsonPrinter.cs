// Stand-in for FullSerializer's fsJsonPrinter: writes fsData as JSON text with System.Text.Json.
using System.Text.Encodings.Web;
using System.Text.Json;

namespace FullSerializer
{
	public static class fsJsonPrinter
	{
		static readonly JsonSerializerOptions Compressed = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		public static string CompressedJson(fsData data)
		{
			return data == null || data.Node == null ? "null" : data.Node.ToJsonString(Compressed);
		}
	}
}
