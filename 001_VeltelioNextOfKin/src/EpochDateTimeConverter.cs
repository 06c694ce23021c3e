/*
 * Converts DateTime and nullable DateTime JSON values to and from epoch milliseconds for
 * Newtonsoft.Json.
 */
using Newtonsoft.Json;
using System;

namespace Veltelio.NextOfKin
{
	/// <summary>
	/// Reads and writes dates as milliseconds since 1970-01-01 UTC; the dates read are UTC.
	/// </summary>
	public class EpochDateTimeConverter : JsonConverter
	{
		private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(DateTime) || objectType == typeof(DateTime?);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
				return objectType == typeof(DateTime) ? (object)DateTime.MinValue : null;

			// The value is read as a double, so 1000 becomes 1970-01-01 00:00:01 UTC and
			// fractional milliseconds are kept.
			return Epoch.AddMilliseconds(Convert.ToDouble(reader.Value));
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			if (value == null)
				writer.WriteNull();
			else
				writer.WriteValue((long)(((DateTime)value).ToUniversalTime() - Epoch).TotalMilliseconds);
		}
	}
}
