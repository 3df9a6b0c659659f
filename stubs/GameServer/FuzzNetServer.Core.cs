// Stand-in for the game's server ("FuzzNet"), its core services: load balancing (GetServerList),
// sign-in (SimpleSignIn), static data documents (GetStaticDataTimeStampRequest/GetStaticDataRequest)
// and cloud save documents (GetTimestamp/GetDocument/SetDocument).
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class FuzzNetServer
	{
		private class StaticDocument
		{
			public long TimeStamp;
			public JsonObject Data;
		}

		internal class CloudDocument
		{
			public long Timestamp;
			public int DataStructureVersion;
			public JsonObject Document;
		}

		public partial class Player
		{
			internal readonly Dictionary<string, CloudDocument> m_Documents = new Dictionary<string, CloudDocument>();
		}

		private readonly Dictionary<string, StaticDocument> m_StaticData = new Dictionary<string, StaticDocument>();

		/// <summary>
		/// Publishes a static data document (e.g. "GlobalConfig"), newer than any the clients hold.
		/// </summary>
		public void SetStaticData(string documentName, JsonObject data)
		{
			lock (m_Lock)
			{
				m_StaticData[documentName] = new StaticDocument { TimeStamp = NextTimestamp(), Data = data };
			}
		}

		private JsonObject GetServerList(Call call)
		{
			return call.Respond("EvneDor.Ribbit.LoadBalancing.GetServerListResponse", new JsonObject
			{
				["serverList"] = new JsonArray(Address),
				["dateTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
			});
		}

		/// <summary>
		/// Signs in the identifier the client names, or a new one the answer gives it.
		/// </summary>
		private JsonObject SimpleSignIn(Call call)
		{
			string identifier = call.GetString("Identifier");
			string newIdentifier = string.IsNullOrEmpty(identifier) ? Guid.NewGuid().ToString("N") : null;
			identifier = newIdentifier ?? identifier;

			Player player;
			if (!m_Players.TryGetValue(identifier, out player))
			{
				m_Players[identifier] = player = new Player { Identifier = identifier };
			}
			string sessionId = Guid.NewGuid().ToString("N");
			m_Sessions[sessionId] = player;

			return call.Respond("EvneDor.Session.Simple.SimpleSignInResponse", new JsonObject
			{
				["SessionId"] = sessionId,
				["SessionHandler"] = "Simple",
				["NewIdentifier"] = newIdentifier,
			});
		}

		private JsonObject GetStaticDataTimeStamp(Call call)
		{
			StaticDocument document;
			m_StaticData.TryGetValue(call.GetString("DocumentName") ?? string.Empty, out document);
			return call.Respond("EvneDor.StaticDataAPI.Core.GetStaticDataTimeStampResponse", new JsonObject
			{
				["TimeStamp"] = document == null ? 0 : document.TimeStamp,
				["VariationName"] = "Default",
			});
		}

		private JsonObject GetStaticData(Call call)
		{
			StaticDocument document;
			m_StaticData.TryGetValue(call.GetString("DocumentName") ?? string.Empty, out document);
			return call.Respond("EvneDor.StaticDataAPI.Core.GetStaticDataResponse", new JsonObject
			{
				["TimeStamp"] = document == null ? 0 : document.TimeStamp,
				["VariationName"] = "Default",
				["Data"] = document == null ? new JsonObject() : document.Data.DeepClone(),
			});
		}

		/// <summary>
		/// The player's stored document, or the error that answers instead: none stored, or stored
		/// by a client with a newer data structure.
		/// </summary>
		private CloudDocument FindDocument(Call call, out JsonObject error)
		{
			CloudDocument document;
			call.Player.m_Documents.TryGetValue(call.GetString("Name") ?? string.Empty, out document);
			error = null;
			if (document == null)
			{
				error = call.Error("EvneDor.CloudDocument.Core.NoSuchDocumentError", "No document named " + call.GetString("Name"));
			}
			else if (document.DataStructureVersion > call.GetLong("DataStructureVersion"))
			{
				error = call.Error("EvneDor.IncompatibleClientError", "The document needs data structure version " + document.DataStructureVersion);
			}
			return document;
		}

		private JsonObject GetTimestamp(Call call)
		{
			JsonObject error;
			CloudDocument document = FindDocument(call, out error);
			return error ?? call.Respond("EvneDor.CloudDocument.Core.TimestampResponse", new JsonObject { ["Timestamp"] = document.Timestamp });
		}

		private JsonObject GetDocument(Call call)
		{
			JsonObject error;
			CloudDocument document = FindDocument(call, out error);
			return error ?? call.Respond("EvneDor.CloudDocument.Core.GetDocumentResponse", new JsonObject { ["Document"] = document.Document.DeepClone() });
		}

		/// <summary>
		/// Stores the document unless the server's copy is newer than the one the client based it on.
		/// </summary>
		private JsonObject SetDocument(Call call)
		{
			JsonObject error;
			CloudDocument document = FindDocument(call, out error);
			if (document != null)
			{
				if (error == null && document.Timestamp > call.GetLong("Timestamp"))
				{
					error = call.Error("EvneDor.CloudDocument.Core.DocumentConflictError", "The server holds a newer document", new JsonObject { ["Document"] = document.Document.DeepClone() });
				}
				if (error != null)
				{
					return error;
				}
			}

			string name = call.GetString("Name");
			JsonObject content = (call.Request["Content"] as JsonObject ?? new JsonObject()).DeepClone().AsObject();
			document = new CloudDocument { Timestamp = NextTimestamp(), DataStructureVersion = (int)call.GetLong("DataStructureVersion"), Document = content };
			content["Name"] = name;
			content["Timestamp"] = document.Timestamp;
			call.Player.m_Documents[name] = document;

			return call.Respond("EvneDor.CloudDocument.Core.TimestampResponse", new JsonObject { ["Timestamp"] = document.Timestamp });
		}
	}
}
