/*
 * API error model holding a status code and a message; the Exception property is left out of JSON.
 */
using Newtonsoft.Json;
using System;
using System.Globalization;

namespace Veltelio.NextOfKin
{
	public class Error
	{
		#region Properties

		public int Status { get; set; }
		public string Message { get; set; }

		[JsonIgnore]
		internal Exception Exception { get; set; }

		#endregion


		#region Overridden methods

		public override string ToString()
		{
			// Example: Status 404 with no message gives "Veltelio.NextOfKin.Error: Status=404,
			// Message=null".
			return base.ToString() + string.Format(CultureInfo.InvariantCulture, ": Status={0}, Message={1}", Status, Message ?? "null");
		}

		#endregion
	}
}
