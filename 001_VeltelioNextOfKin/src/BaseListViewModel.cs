/*
 * Base for pages that show a list: subclasses supply the items through GetItemsAsync, and
 * RefreshAsync swaps them into Items and sets the flags the page binds to. Start refreshes in the
 * background and Stop clears the flags.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using System.Linq;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace Veltelio.NextOfKin
{
    public abstract class BaseListViewModel<T> : BasePageViewModel
    {
        /// <summary>
        /// Static in a generic class, so one lock object is shared by all instances with the same
        /// T, for example every alerts list.
        /// </summary>
        protected static readonly object ItemsSyncRoot = new object();

        private readonly object _refreshSyncRoot = new object();

        public BaseListViewModel()
        {
            RefreshCommand = new Command(async () => await RefreshAsync().ConfigureAwait(false));
        }

        private bool _isItemsEmpty;
        public bool IsItemsEmpty
        {
            get => _isItemsEmpty;
            set
            {
                if (_isItemsEmpty == value)
                {
                    return;
                }
                _isItemsEmpty = value;
                OnPropertyChanged(nameof(IsItemsEmpty));
            }
        }

        private bool _isRefreshing;
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                if (_isRefreshing == value)
                {
                    return;
                }
                _isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        /// <summary>
        /// True from the moment a refresh is accepted until it ends; RefreshAsync uses it to drop
        /// overlapping calls.
        /// </summary>
        private bool _isRefreshRunning;
        public bool IsRefreshRunning
        {
            get => _isRefreshRunning;
            set
            {
                if (_isRefreshRunning == value)
                {
                    return;
                }
                _isRefreshRunning = value;
                OnPropertyChanged(nameof(IsRefreshRunning));
            }
        }

        private ICommand _refreshCommand;
        public ICommand RefreshCommand
        {
            get => _refreshCommand;
            private set
            {
                if (Equals(_refreshCommand, value))
                    return;
                _refreshCommand = value;
                OnPropertyChanged(nameof(RefreshCommand));
            }
        }

        /// <summary>
        /// Replaced as a whole on each refresh rather than edited in place.
        /// </summary>
        private ObservableCollection<T> _items; 
        public ObservableCollection<T> Items
        {
            get => _items;
            private set
            {
                if (Equals(Items, value))
                    return;
                _items = value;
                OnItemsChanged();
                OnPropertyChanged(nameof(Items));
            }
        }

        protected abstract Task<T[]> GetItemsAsync();

        /// <summary>
        /// Subclasses call this after changing Items in place, so that state derived from Items,
        /// such as IsAddingEnabled in the alerts list, is recomputed.
        /// </summary>
        protected void OnItemsChanged()
        {
            OnPropertyChanged(nameof(Items));
        }

        /// <summary>
        /// Runs the refresh on a pool thread so the caller returns at once.
        /// </summary>
        public override void Start()
        {
            Task.Run(async () => await RefreshAsync().ConfigureAwait(false));
        }

        public override void Stop()
        {
            IsBusy = IsRefreshing = IsRefreshRunning = false;
        }

        public async Task RefreshAsync()
        {
            // A refresh started while another runs is dropped, not queued; the check and the set
            // are one step, so a pull and a start can't both go on.
            lock (_refreshSyncRoot)
            {
                if (IsRefreshRunning)
                {
                    return;
                }
                IsRefreshRunning = true;
            }
            // When IsRefreshing is already true, IsBusy stays false, so only one of the two flags
            // is on.
            IsBusy = !IsRefreshing;

            try
            {
                var items = await GetItemsAsync().ConfigureAwait(false);
                // A null result leaves the previous Items in place; an empty array replaces them
                // and sets IsItemsEmpty.
                if (items != null)
                {
                    lock (ItemsSyncRoot)
                    {
                        Items = new ObservableCollection<T>(items);
                    }
                    IsItemsEmpty = !items.Any();
                    OnItemsChanged();
                }
            }
            catch (Exception ex)
            {
                DisplayError(ex);
            }
            finally
            {
                // All three flags are cleared whether the fetch succeeded or failed, so the next
                // refresh can start.
                IsBusy = IsRefreshing = IsRefreshRunning = false;
            }
        }
    }
}
