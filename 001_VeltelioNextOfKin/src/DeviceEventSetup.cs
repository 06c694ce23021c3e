/*
 * Warning setup record mapped from JSON: flags for which warning kinds apply, one flag per
 * weekday, a time-of-day window and a time zone string.
 */
using Newtonsoft.Json;
using System;

namespace Veltelio.NextOfKin
{
	public class DeviceEventSetup
	{
		#region Properties
		/// <summary>
		/// Each *WarningRecipient flag maps a "…WarnRecipient" field, and a missing one
		/// deserializes to false.
		/// </summary>
		[JsonProperty(PropertyName = "alarmWarnRecipient")]
		public bool AlarmWarningRecipient { get; set; }

		[JsonProperty(PropertyName = "batteryWarnRecipient")]
		public bool BatteryWarningRecipient { get; set; }

		[JsonProperty(PropertyName = "geofenceWarnRecipient")]
		public bool GeofenceWarningRecipient { get; set; }

		/// <summary>
		/// A long, unlike the int ids on Device.
		/// </summary>
		[JsonProperty(PropertyName = "deviceEventSetupId")]
		public long Id { get; set; }

		[JsonProperty(PropertyName = "givenName")]
		public string Name { get; set; }

		[JsonProperty(PropertyName = "manDownWarnRecipient")]
		public bool ManDownWarningRecipient { get; set; }

		[JsonProperty(PropertyName = "offlineWarnRecipient")]
		public bool OfflineWarningRecipient { get; set; }

		[JsonProperty(PropertyName = "selfcheckWarnRecipient")]
		public bool SelfCheckWarningRecipient { get; set; }

		[JsonProperty(PropertyName = "staticWarnRecipient")]
		public bool StaticWarningRecipient { get; set; }

		/// <summary>
		/// One flag per weekday, declared alphabetically by JSON name rather than in week order;
		/// all seven default to false when absent.
		/// </summary>
		[JsonProperty(PropertyName = "warnOnFri")]
		public bool WarningOnFriday { get; set; }

		[JsonProperty(PropertyName = "warnOnMon")]
		public bool WarningOnMonday { get; set; }

		[JsonProperty(PropertyName = "warnOnSat")]
		public bool WarningOnSaturday { get; set; }

		[JsonProperty(PropertyName = "warnOnSun")]
		public bool WarningOnSunday { get; set; }

		[JsonProperty(PropertyName = "warnOnThu")]
		public bool WarningOnThursday { get; set; }

		[JsonProperty(PropertyName = "warnOnTue")]
		public bool WarningOnTuesday { get; set; }

		[JsonProperty(PropertyName = "warnOnWed")]
		public bool WarningOnWednesday { get; set; }

		/// <summary>
		/// From and To go through TimeSpanConverter, so they are read as TimeSpan values rather
		/// than as epoch dates like the timestamps in the other models.
		/// </summary>
		[JsonProperty(PropertyName = "warnTimeFrom")]
		[JsonConverter(typeof(TimeSpanConverter))]
		public TimeSpan WarningTimeFrom { get; set; }

		[JsonProperty(PropertyName = "warnTimeTo")]
		[JsonConverter(typeof(TimeSpanConverter))]
		public TimeSpan WarningTimeTo { get; set; }

		/// <summary>
		/// Kept as the raw "zoneId" string; nothing here resolves it to a TimeZoneInfo.
		/// </summary>
		[JsonProperty(PropertyName = "zoneId")]
		public string TimeZoneId { get; set; }
		#endregion
	}
}
