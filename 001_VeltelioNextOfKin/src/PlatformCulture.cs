/*
 * Splits a platform locale code into .NET-style language and locale parts after turning
 * underscores into dashes.
 */
using System;

namespace Veltelio.NextOfKin
{
	public class PlatformCulture
	{
		public PlatformCulture(string platformCode)
		{
			if (string.IsNullOrEmpty(platformCode))
				throw new ArgumentException();

			PlatformCode = platformCode.Replace("_", "-"); // .NET expects dash, not underscore

			// "nb_NO" gives LanguageCode "nb" and LocaleCode "NO"; "en" gives "en" and ""; with
			// three parts, only the second becomes the locale.
			if (PlatformCode.IndexOf("-", StringComparison.Ordinal) > 0)
			{
				var parts = PlatformCode.Split('-');
				LanguageCode = parts[0];
				LocaleCode = parts[1];
			}
			else
			{
				LanguageCode = PlatformCode;
				LocaleCode = string.Empty;
			}
		}

		public string PlatformCode { get; private set; }

		public string LanguageCode { get; private set; }

		public string LocaleCode { get; private set; }

		public override string ToString()
		{
			return PlatformCode;
		}
	}
}
