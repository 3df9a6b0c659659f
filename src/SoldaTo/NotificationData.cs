/*
 * Holds one notification's id, delay in minutes, body, title and sound. It converts them to and
 * from a flat JSON object with MiniJSON, using the five field names as keys.
 */
using System.Collections.Generic;
using MiniJSON;

namespace SoldaTo
{
	[System.Serializable]
	public class NotificationData
	{
		public int id;
		public int minutes;
		public string body;
		public string title;
	    public string sound;

		public NotificationData() {}

		public NotificationData( int id, int minutes, string body, string title, string sound )
		{
			this.id = id;
			this.minutes = minutes;
			this.body = body;
			this.title = title;
			this.sound = sound;
		}

		public string ToJSON()
		{
			Dictionary<string, object> data = new Dictionary<string, object>();

			data.Add("id", id );
			data.Add("minutes", minutes );
			data.Add("body", body );
			data.Add("title", title );
			data.Add("sound", sound );

			return Json.Serialize(data);
		}

		public void FromJSON(string json)
		{
			Dictionary<string,object> data = (Dictionary<string,object>)Json.Deserialize( json );

			// Numbers are parsed from their string form, so whatever numeric type the deserialiser
			// produced is accepted. A missing key throws.
			id = int.Parse( data["id"].ToString() );
			minutes = int.Parse( data["minutes"].ToString() );
			body = (string)data["body"];
			title = (string)data["title"];
			sound = (string)data["sound"];
		}
	}
}
