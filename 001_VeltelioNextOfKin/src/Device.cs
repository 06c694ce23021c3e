/*
 * JSON model of one device as sent by the API. The date fields arrive as epoch values, and
 * EpochDateTimeConverter turns them into nullable DateTime, so a field the payload omits or sends
 * as null stays null.
 */
using Newtonsoft.Json;
using System;

namespace Veltelio.NextOfKin
{
	public class Device
	{
		#region  Properties

		[JsonProperty(PropertyName = "activatedDate")]
		[JsonConverter(typeof(EpochDateTimeConverter))]
		public DateTime? ActivationDate { get; set; }

		[JsonProperty(PropertyName = "alarmDate")]
		[JsonConverter(typeof(EpochDateTimeConverter))]
		public DateTime? AlarmDate { get; set; }

		/// <summary>
		/// Plain int with no range check here; a missing value deserializes to 0.
		/// </summary>
		[JsonProperty(PropertyName = "battery")]
		public int Battery { get; set; }

		[JsonProperty(PropertyName = "charging")]
		public bool Charging { get; set; }

		[JsonProperty(PropertyName = "detyId")]
		public int DeviceTypeId { get; set; }

		[JsonProperty(PropertyName = "fiwaNum")]
		public int FirmwareNumber { get; set; }

		[JsonProperty(PropertyName = "deviId")]
		public int Id { get; set; }

		[JsonProperty(PropertyName = "deviceSNNum")]
		public string SerialNumber { get; set; }

		[JsonProperty(PropertyName = "lastMsgIn")]
		[JsonConverter(typeof(EpochDateTimeConverter))]
		public DateTime? LastMessageInTime { get; set; }

		[JsonProperty(PropertyName = "deviceName")]
		public string Name { get; set; }

		[JsonProperty(PropertyName = "posTime")]
		[JsonConverter(typeof(EpochDateTimeConverter))]
		public DateTime? PositionTime { get; set; }

		/// <summary>
		/// Latitude and Longitude are nullable, so a payload without a position leaves both null
		/// rather than 0, 0.
		/// </summary>
		[JsonProperty(PropertyName = "posLati")]
		public double? Latitude { get; set; }

		[JsonProperty(PropertyName = "posLong")]
		public double? Longitude { get; set; }

		[JsonProperty(PropertyName = "ownerName")]
		public string OwnerName { get; set; }

		[JsonProperty(PropertyName = "selfCheckWarning")]
		public bool SelfCheckWarning { get; set; }

		/// <summary>
		/// Kept as the raw string from the "icon" field; no URL parsing happens here.
		/// </summary>
		[JsonProperty(PropertyName = "icon")]
		public string IconURL { get; set; }

		#endregion
	}
}
