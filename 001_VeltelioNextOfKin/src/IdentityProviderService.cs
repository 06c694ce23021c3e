/*
 * One identity provider option from the API: display name, logo URL and two request URLs, all kept
 * as raw strings.
 */
using Newtonsoft.Json;

namespace Veltelio.NextOfKin
{
	public class IdentityProviderService
	{
		#region Properties

		[JsonProperty(PropertyName = "name")]
		public string Name { get; set; }

		[JsonProperty(PropertyName = "logoAbsolutePath")]
		public string LogoImageUrl { get; set; }

		[JsonProperty(PropertyName = "request")]
		public string RequestUrl { get; set; }

		[JsonProperty(PropertyName = "requestSafecallNextOfKin")]
		public string RequestNokUrl { get; set; }

		#endregion
	}
}
