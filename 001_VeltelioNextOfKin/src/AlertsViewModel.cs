/*
 * Lists a device's alert rules by joining the rules the server returns with disabled rules kept in
 * a local file, server rules first so the disabled ones sit at the end of Items. The newest
 * instance is published as Current, and each AlertViewModel reports Disable, Enable and Update
 * through it. These move the item inside Items, adjust the disabled list and write that list back
 * to the file. Work on Items and on the disabled list is done under ItemsSyncRoot.
 */
using Veltelio.NextOfKin;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Veltelio.NextOfKin
{
    public class AlertsViewModel : BaseListViewModel<AlertViewModel>
    {
        private const string DisabledItemsDirectoryName = "DeviceEventSetup";

        private string _deviceSerialNumber;
        /// <summary>
        /// Loaded from the file on the first fetch only; later refreshes reuse this in-memory list.
        /// </summary>
        private List<DeviceEventSetup> _disabledItems;
        private string _disabledItemsFileName;
        private bool _isAddingEnabled;

        public AlertsViewModel(int deviceId, string deviceSerialNumber)
        {
            // One file per device id, inside the shared directory.
            _disabledItemsFileName = $"Device_{deviceId}";
            _deviceSerialNumber = deviceSerialNumber;

            Current = this;
        }

        public static AlertsViewModel Current { get; private set; }

        private void StoreDisabledItems()
        {
            FileManager.Write(DisabledItemsDirectoryName, _disabledItemsFileName, _disabledItems.ToArray());
        }

        /// <summary>
        /// Removes the whole directory, and with it the stored disabled rules of every device.
        /// </summary>
        internal static void DeleteDisabledItems()
        {
            FileManager.DeleteDirectory(DisabledItemsDirectoryName);
        }

        protected override async Task<AlertViewModel[]> GetItemsAsync()
        {
            var items = new List<AlertViewModel>();
            var models = new List<DeviceEventSetup>();

            DeviceEventSetup[] setups = null;
            using (var api = new ApiService(App.User))
            {
                setups = await api.GetDeviceEventSetupsAsync(_deviceSerialNumber).ConfigureAwait(false);
            }

            if (setups != null)
            {
                models.AddRange(setups);
            }

            if (_disabledItems == null)
            {
                _disabledItems = new List<DeviceEventSetup>();

                setups = FileManager.Read<DeviceEventSetup[]>(DisabledItemsDirectoryName, _disabledItemsFileName);
                if (setups != null)
                {
                    _disabledItems.AddRange(setups);
                }
            }
            models.AddRange(_disabledItems);

            foreach (var m in models)
            {
                items.Add(new AlertViewModel(_deviceSerialNumber, m));
            }

            return items.ToArray();
        }

        /// <summary>
        /// Each Items notification recomputes IsAddingEnabled against the limit, counting disabled
        /// rules too. When Items is null, the lifted comparison is false, so adding is turned off.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            base.OnPropertyChanged(propertyName);
            if (string.Compare(propertyName, nameof(Items), StringComparison.Ordinal) == 0)
            {
                IsAddingEnabled = (Items?.Count < AppSettings.MaxAlertsNumber);
            }
        }

        public bool IsAddingEnabled
        {
            get => _isAddingEnabled;
            set
            {
                if (_isAddingEnabled == value)
                    return;
                _isAddingEnabled = value;
                OnPropertyChanged(nameof(IsAddingEnabled));
            }
        }

        /// <summary>
        /// The list changes only when the rule's own delete succeeds. The file is rewritten only
        /// for a disabled rule, since enabled ones are not stored in it.
        /// </summary>
        public async Task DeleteAsync(AlertViewModel viewModel)
        {
            if (!await viewModel.DeleteAsync().ConfigureAwait(false))
            {
                return;
            }

            lock (ItemsSyncRoot)
            {
                if (Items.Contains(viewModel))
                    Items.Remove(viewModel);
                if (!viewModel.IsEnabled && _disabledItems.Contains(viewModel.Model))
                {
                    _disabledItems.Remove(viewModel.Model);
                }
            }
            OnItemsChanged();
            if (!viewModel.IsEnabled)
            {
                StoreDisabledItems();
            }
        }

        /// <summary>
        /// The Id swap around IndexOf puts the server Id back during the search and leaves the rule
        /// disabled, with its negative Id, afterwards. The rule moves to the last position; with a
        /// single item, destination 0 fails the check and nothing moves.
        /// </summary>
        public void Disable(AlertViewModel viewModel)
        {
            lock (ItemsSyncRoot)
            {
                viewModel.SetIsEnabledDirty(true);
                var source = Items.IndexOf(viewModel);
                viewModel.SetIsEnabledDirty(false);
                if (source > -1)
                {
                    var destination = Items.Count - 1;
                    if ((destination > 0) && (destination < Items.Count))
                    {
                        Items.Move(source, destination);
                    }
                }
                _disabledItems.Add(viewModel.Model);
            }
            StoreDisabledItems();
        }

        /// <summary>
        /// The count is read before the rule leaves the disabled list, so destination is the first
        /// disabled slot: with 5 items, 2 of them disabled, a rule at index 4 moves to index 3,
        /// ahead of the other disabled rule. The swaps search with the old negative Id in place and
        /// end with the new server Id and the toggle on.
        /// </summary>
        public void Enable(AlertViewModel viewModel)
        {
            lock (ItemsSyncRoot)
            {
                viewModel.SetIsEnabledDirty(false);
                var disabledItemsCount = _disabledItems.Count;
                if (_disabledItems.Contains(viewModel.Model))
                    _disabledItems.Remove(viewModel.Model);
                var source = Items.IndexOf(viewModel);
                viewModel.SetIsEnabledDirty(true);
                if (source > -1)
                {
                    var destination = Items.Count - disabledItemsCount;
                    if ((destination >= 0) && (destination < Items.Count))
                    {
                        Items.Move(source, destination);
                    }
                }
            }
            StoreDisabledItems();
        }

        /// <summary>
        /// Replaces the stored copy that IndexOf finds, or appends the model when none matches,
        /// then rewrites the file.
        /// </summary>
        public void Update(AlertViewModel viewModel)
        {
            lock (ItemsSyncRoot)
            {
                var index = _disabledItems.IndexOf(viewModel.Model);
                if (index > -1)
                {
                    _disabledItems[index] = viewModel.Model;
                }
                else
                {
                    _disabledItems.Add(viewModel.Model);
                }
            }
            StoreDisabledItems();
        }
    }
}
