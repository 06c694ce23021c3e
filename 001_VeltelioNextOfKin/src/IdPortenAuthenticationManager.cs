/*
 * Runs an OpenID Connect login against ID-porten with IdentityModel's OidcClient, using a system
 * browser through WebAuthenticator. The public AuthenticateAsync prepares the login and sends the
 * user to the start URL. It then rebuilds the browser result as a callback URL the OIDC library
 * can parse, and either turns an error into a LoginResult or exchanges the code. Callers get the
 * outcome only through the AuthenticationCompleted event, not through the returned task.
 */
using IdentityModel.Client;
using IdentityModel.Jwk;
using IdentityModel.OidcClient;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Veltelio.NextOfKin
{
	public class IdPortenAuthenticationManager
	{
		#region Properties

		/// <summary>
		/// Plain concatenation onto the base URL, so the base must end with a slash for the path to
		/// come out right.
		/// </summary>
		private static string AuthorizeEndpointUrl => AppSettings.IdPortenEndpointUrl + "authorize";
		private static string TokenEndpointUrl => AppSettings.IdPortenEndpointUrl + "token";

		#endregion


		#region Methods

		private async Task<string> AuthenticateAsync(string url)
		{
			var authenticationResult = await WebAuthenticator.AuthenticateAsync(new Uri(url), new Uri(AuthenticationManager.CallbackUrl));

			string code = null;
			string state = null;

			// An absent code or state stays null and becomes an empty value in the rebuilt URL.
			if (authenticationResult != null && authenticationResult.Properties != null)
			{
				if (authenticationResult.Properties.ContainsKey("code"))
					code = authenticationResult.Properties["code"];

				if (authenticationResult.Properties.ContainsKey("state"))
					state = authenticationResult.Properties["state"];
			}

			if (authenticationResult?.Properties?.ContainsKey("error") == true)
				return AuthenticationManager.CallbackUrl + "#error=" + Uri.EscapeDataString(authenticationResult.Properties["error"]);

			// The values go into a fragment after the callback URL, the form that
			// AuthorizeResponse and ProcessResponseAsync parse.
			return AuthenticationManager.CallbackUrl + "#code=" + code + "&state=" + state;
		}

		#endregion


		#region Event methods

		public event EventHandler<LoginResult> AuthenticationCompleted;

		/// <summary>
		/// Provider endpoints are set by hand, so no discovery request is made; exceptions from the
		/// browser step, such as a cancelled login, propagate and the event is not raised.
		/// </summary>
		public async Task AuthenticateAsync()
		{
			// Setup OIDC
			var options = new OidcClientOptions
			{
				Authority = AppSettings.IdPortenEndpointUrl,
				ClientId = Config.IdPortenClientId,
				LoadProfile = false,
				RedirectUri = AuthenticationManager.CallbackUrl,
				Scope = "openid",
				ProviderInformation = new ProviderInformation
				{
					IssuerName = AppSettings.IdPortenEndpointUrl,
					AuthorizeEndpoint = AuthorizeEndpointUrl,
					TokenEndpoint = TokenEndpointUrl,
					KeySet = new JsonWebKeySet()
				},
				Policy = new Policy()
				{
					RequireIdentityTokenSignature = false
				}
			};

			var oidcClient = new OidcClient(options);

			// Prepares the login operation
			var state = await oidcClient.PrepareLoginAsync();

			// Authenticate on browser
			var url = await AuthenticateAsync(state.StartUrl);

			// Checks if result is an error
			var authorizeResponse = new AuthorizeResponse(url);
			LoginResult loginResult;

			if (authorizeResponse.IsError)
				loginResult = new LoginResult(authorizeResponse.Error, authorizeResponse.ErrorDescription);
			else
				loginResult = await oidcClient.ProcessResponseAsync(url, state);

			// Let subscribers know that login is completed
			AuthenticationCompleted?.Invoke(this, loginResult);
		}

		#endregion
	}
}
