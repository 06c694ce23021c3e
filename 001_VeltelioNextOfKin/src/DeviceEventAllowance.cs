/*
 * Four permission flags read from the "familyMember…Allowed" JSON fields, with the prefix dropped
 * from the property names; any flag that is absent deserializes to false.
 */
using Newtonsoft.Json;

namespace Veltelio.NextOfKin
{
	public class DeviceEventAllowance
	{
		[JsonProperty(PropertyName = "familyMemberCallingAllowed")]
		public bool CallingAllowed { get; set; }

		[JsonProperty(PropertyName = "familyMemberImageAllowed")]
		public bool ImageAllowed { get; set; }

		[JsonProperty(PropertyName = "familyMemberScheduleAllowed")]
		public bool ScheduleAllowed { get; set; }

		[JsonProperty(PropertyName = "familyMemberTrackingAllowed")]
		public bool TrackingAllowed { get; set; }
	}
}
