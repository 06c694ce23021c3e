using System;
using System.Threading;
using System.Threading.Tasks;

namespace Veltelio.NextOfKin
{
	/// <summary>
	/// Loads now, then again every Interval until stopped, raising the handler after each load that
	/// succeeded; failures are logged and the next round tries again.
	/// </summary>
	public abstract class DataLoader<T> : IDisposable where T : class
	{
		private CancellationTokenSource _cancellation;
		private volatile bool _isDisposed;

		protected DataLoader(TimeSpan interval)
		{
			Interval = interval;
		}

		public TimeSpan Interval { get; set; }

		public T Data { get; private set; }

		protected abstract Task<T> LoadAsync();

		/// <summary>
		/// Returns once the loading is stopped.
		/// </summary>
		public async Task StartLoadDataAsync(EventHandler handler)
		{
			StopLoadData();
			var cancellation = _cancellation = new CancellationTokenSource();

			// A loader disposed before this start, as when its page stopped at once, never loads.
			while (!cancellation.IsCancellationRequested && !_isDisposed)
			{
				try
				{
					var data = await LoadAsync().ConfigureAwait(false);
					if (cancellation.IsCancellationRequested)
						break;
					Data = data;
					handler?.Invoke(this, EventArgs.Empty);
				}
				catch (Exception ex)
				{
					Logger.Debug($"{GetType().Name}: {ex.Message}", true);
				}

				try
				{
					await Task.Delay(Interval, cancellation.Token).ConfigureAwait(false);
				}
				catch (OperationCanceledException)
				{
				}
			}
		}

		public void StopLoadData()
		{
			_cancellation?.Cancel();
		}

		public void Dispose()
		{
			_isDisposed = true;
			StopLoadData();
		}
	}
}
