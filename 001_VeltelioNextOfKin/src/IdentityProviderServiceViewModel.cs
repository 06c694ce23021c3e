/*
 * Exposes an identity provider model and shows its logo only when the logo URL contains non-blank
 * text.
 */
namespace Veltelio.NextOfKin
{
	public class IdentityProviderServiceViewModel
	{
		public IdentityProviderServiceViewModel(IdentityProviderService model)
		{
			Model = model;
		}

		public IdentityProviderService Model { get; private set; }

		public bool LogoImageVisible => !string.IsNullOrWhiteSpace(Model.LogoImageUrl);
	}
}
