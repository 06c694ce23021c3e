using Newtonsoft.Json;
using System;
using System.Globalization;

namespace Veltelio.NextOfKin
{
	/// <summary>
	/// Reads and writes a time of day as "HH:mm"; seconds, if sent, are read too.
	/// </summary>
	public class TimeSpanConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(TimeSpan);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			var text = reader.Value as string;
			return string.IsNullOrEmpty(text) ? TimeSpan.Zero : TimeSpan.Parse(text, CultureInfo.InvariantCulture);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			writer.WriteValue(((TimeSpan)value).ToString(@"hh\:mm", CultureInfo.InvariantCulture));
		}
	}
}
