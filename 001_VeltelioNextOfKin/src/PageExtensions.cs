/*
 * Walks a page tree to start or stop the page that implements IPage, and shows errors and messages
 * as alerts on the main thread. Start and Stop recurse through GetChild, so a flyout holding a
 * navigation page reaches the page on top of that navigation. DisplayError overloads turn
 * exceptions into Error values where they can, log them, and all end in DisplayMessage.
 */
using System;
using Xamarin.Forms;

namespace Veltelio.NextOfKin
{
	public static class PageExtensions
	{
		/// <summary>
		/// Starts the page on screen inside a navigation, tabbed or flyout page.
		/// </summary>
		public static void Start(this Page page)
		{
			if (page is IPage startable)
				startable.Start();
			else if (GetChild(page) is Page child)
				child.Start();
		}

		public static void Stop(this Page page)
		{
			if (page is IPage stoppable)
				stoppable.Stop();
			else if (GetChild(page) is Page child)
				child.Stop();
		}

		internal static Page GetChild(Page page)
		{
			switch (page)
			{
				case NavigationPage navigationPage:
					return navigationPage.CurrentPage;
				case TabbedPage tabbedPage:
					return tabbedPage.CurrentPage;
				case FlyoutPage flyoutPage:
					return flyoutPage.Detail;
				default:
					// Any other page without IPage, or a null page, ends the walk, so Start and
					// Stop then do nothing.
					return null;
			}
		}

		public static void DisplayError(this Page page, Error error)
		{
			DisplayError(page, AppResources.Error, error);
		}

		public static void DisplayError(this Page page, string title, Error error)
		{
			Logger.Debug($"{title}: {error}", true);
			// An Error with a blank Message shows its Status through the ErrorStatus format
			// instead; a null error fills that format with an empty status.
			DisplayMessage(page, title, string.IsNullOrWhiteSpace(error?.Message) ? string.Format(AppResources.ErrorStatus, error?.Status) : error.Message);
		}

		public static void DisplayError(this Page page, Exception exception)
		{
			DisplayError(page, AppResources.Error, exception);
		}

		public static void DisplayError(this Page page, string title, Exception exception)
		{
			var error = exception.ToError();
			if (error != null)
			{
				DisplayError(page, title, error);
				return;
			}

			Logger.Debug($"{title}: {exception}", true);
			DisplayMessage(page, title, exception.Message);
		}

		public static void DisplayMessage(this Page page, string message)
		{
			DisplayMessage(page, string.Empty, message);
		}

		public static void DisplayMessage(this Page page, string title, string message)
		{
			Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => await (page ?? App.Current?.MainPage)?.DisplayAlert(title, message, AppResources.OK));
		}
	}
}
