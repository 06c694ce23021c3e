using Xunit;

namespace Veltelio.NextOfKin.Tests
{
	[Collection("phone")]
	public class StartAndLoginTests
	{
		private readonly PhoneFixture _phone;

		public StartAndLoginTests(PhoneFixture phone)
		{
			_phone = phone;
		}

		[Fact]
		public void StartOpensLoginThenRestoresTheRememberedUser()
		{
			Assert.Contains("== Login ==", _phone.Reset());
			_phone.SignIn();
			Assert.Contains("== Devices ==", _phone.Launch());
		}
	}
}
