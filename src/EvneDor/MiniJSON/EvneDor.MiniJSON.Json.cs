namespace EvneDor.MiniJSON
{
	/// <summary>
	/// The EvneDor copy of MiniJSON; it hands on to the plugin's MiniJSON.Json (same object model:
	/// Dictionary&lt;string, object&gt;, List&lt;object&gt;, long, double, string, bool, null).
	/// </summary>
	public static class Json
	{
		public static object Deserialize(string json)
		{
			return global::MiniJSON.Json.Deserialize(json);
		}

		public static string Serialize(object obj)
		{
			return global::MiniJSON.Json.Serialize(obj);
		}
	}
}
