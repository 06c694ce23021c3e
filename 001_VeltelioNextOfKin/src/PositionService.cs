/*
 * Forwards position calls to the platform IPositionService, looked up through DependencyService on
 * each call. With none registered, GetPositionAsync gives null and starting or stopping updates
 * does nothing.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Veltelio.NextOfKin
{
	/// <summary>
	/// Shared side of the phone's position, through the platform's IPositionService.
	/// </summary>
	public static class PositionService
	{
		private static IPositionService Platform => DependencyService.Get<IPositionService>();

		public static Task<Position> GetPositionAsync()
		{
			return Task.FromResult(Platform?.Position);
		}

		public static async Task StartPositionUpdateAsync(EventHandler handler)
		{
			var platform = Platform;
			if (platform == null)
				return;

			// Removing first keeps a repeated start from subscribing the same handler twice.
			platform.PositionChanged -= handler;
			platform.PositionChanged += handler;
			await platform.StartPositionUpdateAsync().ConfigureAwait(false);
		}

		public static void StopPositionUpdate()
		{
			Platform?.StopPositionUpdate();
		}
	}
}
