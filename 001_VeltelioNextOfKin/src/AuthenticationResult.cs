/*
 * Login response model whose raw "type" string is turned into an AuthenticationType enum on
 * demand, with Password as the fallback.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Veltelio.NextOfKin.Enums;
using System;

namespace Veltelio.NextOfKin
{
	public class AuthenticationResult
	{
		[JsonProperty(PropertyName = "type")]
		public string AuthenticationTypeString { get; set; }

		[JsonProperty(PropertyName = "loginType")]
		public UserType LoginType { get; set; }

		[JsonProperty(PropertyName = "market")]
		public string UserMarketString { get; set; }

		[JsonIgnore]
		public AuthenticationType AuthenticationType
		{
			get
			{
				try
				{
					// The string is wrapped in quotes to form a JSON string literal, so
					// StringEnumConverter maps a member name onto the enum; a value it can't map
					// throws, is logged, and ends at Password.
					var authenticationType = JsonConvert.DeserializeObject("\"" + AuthenticationTypeString + "\"", typeof(AuthenticationType), new StringEnumConverter());

					if (authenticationType != null)
						return (AuthenticationType)authenticationType;
				}
				catch (Exception ex)
				{
					Logger.Debug(ex.ToString(), true);
				}

				return AuthenticationType.Password;
			}
		}
	}
}
