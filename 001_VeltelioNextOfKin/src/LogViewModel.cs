/*
 * Wraps one device event log entry, converting its date to local time and mapping its type id to a
 * status image once, at construction.
 */
using Veltelio.NextOfKin.Enums;
using System;

namespace Veltelio.NextOfKin
{
	public class LogViewModel
	{
		public LogViewModel(DeviceEventLog model)
		{
			Model = model;
			DateLocal = model.Date.ToLocalTime();
			TypeImageFileName = GetTypeImageFileName(model.TypeId);
		}

		public DeviceEventLog Model { get; private set; }

		public DateTime DateLocal { get; set; }

		public string TypeImageFileName { get; private set; }

		/// <summary>
		/// Groups of type ids share an image, and any unlisted id falls back to the checkmark
		/// image.
		/// </summary>
		public static string GetTypeImageFileName(int typeId)
		{
			if (typeId == 1)
				return "status_alarm_red.png";

			if (typeId == 3)
				return "status_mandown.png";

			if (typeId == 6 || typeId == 7)
				return "status_offline.png";

			if (typeId == 8 || typeId == 10 || typeId == 11 || typeId == 15)
				return "status_battery.png";

			if (typeId == 101)
				return "status_failed_self_check.png";

			if (typeId == 12 || typeId == 13 || typeId == 102 || typeId == 103)
				return "status_geofence.png";

			return "status_checkmark.png";
		}
	}
}
