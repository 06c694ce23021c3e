// Stand-in for Xamarin.Essentials WebAuthenticator: the phone's browser follows the sign-in pages' redirects to the callback URL.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
	public static class WebAuthenticator
	{
		private const int MaxHops = 20;

		/// <summary>
		/// GETs the start page and follows redirects (with the pages' cookies) until one points at the callback URL.
		/// A page that answers without redirecting is where the user would be left: that counts as closing the browser.
		/// </summary>
		public static async Task<WebAuthenticatorResult> AuthenticateAsync(Uri url, Uri callbackUrl)
		{
			var callback = callbackUrl.AbsoluteUri;
			var handler = new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() };
			using (var client = new HttpClient(handler))
			{
				var current = url;
				for (var hop = 0; hop <= MaxHops; hop++)
				{
					if (current.AbsoluteUri.StartsWith(callback, StringComparison.OrdinalIgnoreCase))
						return new WebAuthenticatorResult(current);
					if (hop == MaxHops || (current.Scheme != Uri.UriSchemeHttp && current.Scheme != Uri.UriSchemeHttps))
						break;

					using (var response = await client.GetAsync(current).ConfigureAwait(false))
					{
						var status = (int)response.StatusCode;
						if (status < 200 || status >= 400)
							throw new HttpRequestException($"{current.GetLeftPart(UriPartial.Path)} answered {status} {response.ReasonPhrase}", null, response.StatusCode);

						var location = response.Headers.Location;
						var isRedirect = status == 301 || status == 302 || status == 303 || status == 307 || status == 308;
						if (!isRedirect || location == null)
							break;

						current = location.IsAbsoluteUri ? location : new Uri(current, location);
					}
				}
			}
			throw new TaskCanceledException("The browser was closed before the sign-in reached " + callback);
		}
	}

	public class WebAuthenticatorResult
	{
		/// <summary>Takes the URL-decoded parameters of the callback's query and fragment; fragment values win.</summary>
		public WebAuthenticatorResult(Uri uri)
		{
			Add(uri.Query);
			Add(uri.Fragment);
		}

		public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>(StringComparer.Ordinal);

		private void Add(string part)
		{
			foreach (var pair in part.TrimStart('?', '#').Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				var split = pair.IndexOf('=');
				var key = WebUtility.UrlDecode(split < 0 ? pair : pair.Substring(0, split));
				Properties[key] = split < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(split + 1));
			}
		}
	}
}
