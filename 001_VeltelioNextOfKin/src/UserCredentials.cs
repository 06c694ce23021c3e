using Veltelio.NextOfKin.Enums;
using System.Runtime.InteropServices;

namespace Veltelio.NextOfKin
{
	public class UserCredentials
	{
		public string Username { get; set; }
		public string Password { get; set; }
		public string ApiHost { get; set; }
		public UserType UserType { get; set; }

		public UserCredentials(string username, string password, string apiHost, [Optional] UserType userType)
		{
			Username = username;
			Password = password;
			ApiHost = apiHost;
			UserType = userType;
		}
	}
}
