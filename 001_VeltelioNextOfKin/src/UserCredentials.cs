/*
 * Credential record that UserCredentialsManager stores as JSON.
 */
using Veltelio.NextOfKin.Enums;

namespace Veltelio.NextOfKin
{
	public class UserCredentials
	{
		public string Username { get; set; }
		public string Password { get; set; }
		public string ApiHost { get; set; }
		public UserType UserType { get; set; }

		/// <summary>
		/// With no parameterless constructor, Newtonsoft deserializes through this one by matching
		/// parameter names, so renaming them breaks the loading of stored credentials.
		/// </summary>
		public UserCredentials(string username, string password, string apiHost, UserType userType = UserType.nextOfKin)
		{
			Username = username;
			Password = password;
			ApiHost = apiHost;
			UserType = userType;
		}
	}
}
