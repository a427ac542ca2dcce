/*
 * Message envelope with a type and a string payload, serialisable to JSON.
 */
namespace WebSocketIO.Data
{
	public class WebSocketMessage
	{
		public string type = "";
		public string data = "";

		public WebSocketMessage() { }

		public WebSocketMessage(string type, string data)
		{
			this.type = type;
			this.data = data;
		}

		public override string ToString()
		{
			// Double quotes in data are escaped so it can sit inside a JSON string value.
			var fixedData = data.Replace("\"", "\\\"");
			return "{\"type\":\"" + type + "\", \"data\":\"" + fixedData + "\"}";
		}
	}
}
