#pragma warning disable 1591

namespace Veltelio.NextOfKin.Droid {
	
	public partial class Resource {
		
		// The drawables the code names by id; the phone stand-in finds every other drawable by name.
		public partial class Drawable {
			
			// aapt resource value: 0x7f070077
			public const int marker_blue = 2131165303;
			
			// aapt resource value: 0x7f070078
			public const int marker_route = 2131165304;
			
			// aapt resource value: 0x7f07015f
			public const int notification_icon = 2131165535;
			
			// aapt resource value: 0x7f0701a9
			public const int pin_green = 2131165609;
			
			// aapt resource value: 0x7f0701aa
			public const int pin_red = 2131165610;
			
			// aapt resource value: 0x7f0701ab
			public const int pin_yellow = 2131165611;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
	}
}
#pragma warning restore 1591
