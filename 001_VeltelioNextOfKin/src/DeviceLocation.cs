/*
 * One recorded position of a device, mapped from JSON, with satellite count, HDOP, accuracy and a
 * validity flag.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Veltelio.NextOfKin
{
	public class DeviceLocation
	{
		#region Properties

		[JsonProperty(PropertyName = "tranId")]
		public string Id { get; set; }

		[JsonProperty(PropertyName = "deviceSNNum")]
		public string DeviceSerialNumber { get; set; }

		/// <summary>
		/// Nullable like the coordinates, so a missing posTime stays null.
		/// </summary>
		[JsonProperty(PropertyName = "posTime")]
		[JsonConverter(typeof(EpochDateTimeConverter))]
		public DateTime? Time { get; set; }

		[JsonProperty(PropertyName = "numSat")]
		public int NumberOfSatellites { get; set; }

		[JsonProperty(PropertyName = "hdop")]
		public int Hdop { get; set; }

		[JsonProperty(PropertyName = "posLati")]
		public double? Latitude { get; set; }

		[JsonProperty(PropertyName = "posLong")]
		public double? Longitude { get; set; }

		[JsonProperty(PropertyName = "accuracy")]
		public double Accuracy { get; set; }

		/// <summary>
		/// With DefaultValueHandling.Populate and DefaultValue(true), a payload without "valid"
		/// yields true instead of bool's default false; an explicit false still comes through.
		/// </summary>
		[JsonProperty(PropertyName = "valid", DefaultValueHandling = DefaultValueHandling.Populate)]
		[DefaultValue(true)]
		public bool IsValid { get; set; }

		#endregion
	}
}
