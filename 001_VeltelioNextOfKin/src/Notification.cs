/*
 * One notification entry mapped from JSON: id, message text, read and received flags, the device
 * it concerns, and a timestamp.
 */
using Newtonsoft.Json;
using System;

namespace Veltelio.NextOfKin
{
	public class Notification
	{
		#region Properties

		[JsonProperty(PropertyName = "notId")]
		public long NotificationId { get; set; }

		[JsonProperty(PropertyName = "message")]
		public string Message { get; set; }

		[JsonProperty(PropertyName = "read")]
		public bool IsRead { get; set; }

		[JsonProperty(PropertyName = "received")]
		public bool IsReceived { get; set; }

		/// <summary>
		/// Non-nullable, unlike Device's dates, and converted from epoch by EpochDateTimeConverter.
		/// </summary>
		[JsonProperty(PropertyName = "timestamp")]
		[JsonConverter(typeof(EpochDateTimeConverter))]
		public DateTime Time { get; set; }

		[JsonProperty(PropertyName = "deviceSNNum")]
		public string DeviceSerialNumber { get; set; }

		[JsonProperty(PropertyName = "deviceName")]
		public string DeviceName { get; set; }
		#endregion
	}
}
