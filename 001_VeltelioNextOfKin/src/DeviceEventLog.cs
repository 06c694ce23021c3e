/*
 * One logged device event: an epoch timestamp converted by EpochDateTimeConverter, a numeric type
 * id and its display name.
 */
using Newtonsoft.Json;
using System;

namespace Veltelio.NextOfKin
{
	public class DeviceEventLog
	{
		[JsonProperty(PropertyName = "date")]
		[JsonConverter(typeof(EpochDateTimeConverter))]
		public DateTime Date { get; set; }

		[JsonProperty(PropertyName = "typeId")]
		public int TypeId { get; set; }

		[JsonProperty(PropertyName = "typeName")]
		public string Name { get; set; }
	}
}
