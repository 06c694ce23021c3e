/*
 * Holds the "until" field as a raw string; no date parsing happens here.
 */
using Newtonsoft.Json;

namespace Veltelio.NextOfKin
{
	public class DeviceEventVacation
	{
		#region Properties
		[JsonProperty(PropertyName = "until")]
		public string Until { get; set; }
		#endregion
	}
}
