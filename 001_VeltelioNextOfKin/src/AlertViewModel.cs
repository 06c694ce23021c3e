/*
 * Holds one alert rule for a device and turns edits, enabling, disabling and deleting into server
 * calls plus updates to the rule list in AlertsViewModel.Current. The sign of Model.Id carries the
 * state: above zero the rule lives on the server and is enabled, below zero it is disabled and
 * kept only in the list's local store, and zero marks a rule about to be created on the server.
 * Disabling deletes the server copy and negates the Id, while enabling posts the rule again and
 * takes the new server Id. _savedId keeps the Id from before the last change so a failed step can
 * swap it back. Each public operation runs only while IsBusy is false and holds it until done.
 */
using Veltelio.NextOfKin;
using System;
using System.Net;
using System.Threading.Tasks;

namespace Veltelio.NextOfKin
{
    public class AlertViewModel : BasePageViewModel
    {
        /// <summary>
        /// Backing value for IsEnabled; it is written directly wherever the toggle must change
        /// without starting a server call.
        /// </summary>
        private bool _isEnabled;
        /// <summary>
        /// The Id that Model had before the last enable or disable; SetIsEnabledDirty swaps it with
        /// Model.Id to undo that step.
        /// </summary>
        private long _savedId;
        private DeviceEventSetup _model;
        private string _deviceSerialNumber;
        private bool[] _warningOnDays;

        /// <summary>
        /// Builds a new rule with defaults: every weekday on, a zero-to-zero time window, the local
        /// time zone, and every recipient flag on except ManDownWarningRecipient.
        /// </summary>
        public AlertViewModel(string deviceSerialNumber)
        {
            DeviceSerialNumber = deviceSerialNumber;
            Model = new DeviceEventSetup
            {
                Name = AppResources.Rule,
                AlarmWarningRecipient = true,
                BatteryWarningRecipient = true,
                GeofenceWarningRecipient = true,
                ManDownWarningRecipient = false,
                OfflineWarningRecipient = true,
                SelfCheckWarningRecipient = true,
                StaticWarningRecipient = true,
                WarningOnMonday = true,
                WarningOnTuesday = true,
                WarningOnWednesday = true,
                WarningOnThursday = true,
                WarningOnFriday = true,
                WarningOnSaturday = true,
                WarningOnSunday = true,
                WarningTimeFrom = TimeSpan.Zero,
                WarningTimeTo = TimeSpan.Zero,
                TimeZoneId = TimeZoneInfo.Local.Id
            };
            InitializeDays();
            // Set on the field, not the property, because the IsEnabled setter would start a
            // server call through ChangeIsEnabled.
            _isEnabled = true;
        }
        /// <summary>
        /// Wraps an existing rule; one with Id zero or below starts disabled, as _isEnabled keeps
        /// its default false.
        /// </summary>
        public AlertViewModel(string deviceSerialNumber, DeviceEventSetup model)
        {
            DeviceSerialNumber = deviceSerialNumber;
            Model = model;
            InitializeDays();
            if (model.Id > 0)
            {
                _isEnabled = true;
            }
            _savedId = model.Id;
        }

        public DeviceEventSetup Model
        {
            get => _model;
            private set
            {
                if (Equals(_model, value))
                    return;
                _model = value;
                OnPropertyChanged(nameof(Model));
            }
        }

        public string DeviceSerialNumber
        {
            get => _deviceSerialNumber;
            private set
            {
                if (string.Equals(_deviceSerialNumber, value, StringComparison.Ordinal))
                    return;
                _deviceSerialNumber = value;
                OnPropertyChanged(nameof(DeviceSerialNumber));
            }
        }

        /// <summary>
        /// A new value is reported at once, and the matching enable or disable work then starts in
        /// the background.
        /// </summary>
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    OnPropertyChanged(nameof(IsEnabled));
                    ChangeIsEnabled(value);
                }
            }
        }

        public string Day1Name => GlobalizationService.ShortestDayNames[0];
        public string Day2Name => GlobalizationService.ShortestDayNames[1];
        public string Day3Name => GlobalizationService.ShortestDayNames[2];
        public string Day4Name => GlobalizationService.ShortestDayNames[3];
        public string Day5Name => GlobalizationService.ShortestDayNames[4];
        public string Day6Name => GlobalizationService.ShortestDayNames[5];
        public string Day7Name => GlobalizationService.ShortestDayNames[6];

        /// <summary>
        /// Holds copies of the Model's day flags, so changing an element does not change Model. The
        /// setter compares references, so only a new array raises the notification.
        /// </summary>
        public bool[] WarningOnDays
        {
            get => _warningOnDays;
            private set
            {
                if (Equals(WarningOnDays, value))
                    return;
                _warningOnDays = value;
                OnPropertyChanged(nameof(WarningOnDays));
            }
        }

        private void InitializeDays()
        {
            // Index 0 is Monday, matching the order of the WarningOn flags and of DayNName.
            WarningOnDays = new[]
            {
                Model.WarningOnMonday,
                Model.WarningOnTuesday,
                Model.WarningOnWednesday,
                Model.WarningOnThursday,
                Model.WarningOnFriday,
                Model.WarningOnSaturday,
                Model.WarningOnSunday,
            };
        }

        private void ChangeIsEnabled(bool value)
        {
            // While another operation runs, the toggle is taken back, as it would have no server
            // effect.
            if (IsBusy)
            {
                _isEnabled = !value;
                OnPropertyChanged(nameof(IsEnabled));
                return;
            }
            IsBusy = true;

            // The work runs on a pool thread so the setter returns at once. On failure
            // SetIsEnabledDirty puts the toggle back and swaps the Id back too, so a failed
            // disable of Id 42 goes from -42 back to 42.
            Task.Run(async () =>
            {
                try
                {
                    if (value)
                    {
                        await EnableInternalAsync().ConfigureAwait(false);
                    }
                    else
                    {
                        await DisableInternalAsync().ConfigureAwait(false);
                    }
                    OnPropertyChanged(nameof(IsEnabled));
                }
                catch (Exception ex)
                {
                    SetIsEnabledDirty(!value);
                    OnPropertyChanged(nameof(IsEnabled));
                    DisplayDeleteError(ex, AppResources.RuleCanNotBeDisabled);
                }
                finally
                {
                    IsBusy = false;
                }
            });
        }

        /// <summary>
        /// For a 403 ApiException the server's message is replaced with the given one, written into
        /// the exception's Error object, and shown under the IllegalAction title; any other
        /// exception is shown as it is.
        /// </summary>
        public void DisplayDeleteError(Exception ex, string message)
        {
            var apiException = ex as ApiException;
            if ((apiException != null) && (apiException.Error.Status == (int)HttpStatusCode.Forbidden))
            {
                apiException.Error.Message = message;
                DisplayError(AppResources.IllegalAction, apiException.Error);
            }
            else
            {
                DisplayError(ex);
            }
        }

        /// <summary>
        /// Ids of zero or below have no server copy, so no call is made for them.
        /// </summary>
        private async Task DeleteInternalAsync(long deviceEventSetupId)
        {
            if (deviceEventSetupId > 0L)
            {
                using (var api = new ApiService(App.User))
                {
                    await api.DeleteDeviceEventSetupAsync(DeviceSerialNumber, deviceEventSetupId).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Example: Id 42 becomes -42 with _savedId 42, and server rule 42 is deleted. The Id is
        /// negated before the call so the rule already counts as disabled, and taking the absolute
        /// value first keeps an Id that is already negative, such as -42, negative; no call is made
        /// for it.
        /// </summary>
        private async Task DisableInternalAsync()
        {
            var serverId = _savedId = Model.Id;
            Model.Id = -Math.Abs(serverId);

            await DeleteInternalAsync(serverId).ConfigureAwait(false);

            AlertsViewModel.Current?.Disable(this);
        }

        /// <summary>
        /// Example: a disabled rule with Id -42 gets Id 0 and _savedId -42; UpdateInternalAsync
        /// then creates it on the server and stores the new Id, say 57, before the list moves it
        /// among the enabled rules.
        /// </summary>
        private async Task EnableInternalAsync()
        {
            _savedId = Model.Id;
            Model.Id = 0;

            await UpdateInternalAsync().ConfigureAwait(false);

            AlertsViewModel.Current?.Enable(this);
        }

        /// <summary>
        /// A negative Id means the rule is disabled, so the change goes only to the list's local
        /// store. Otherwise the rule is sent to the server with the current local time zone, and a
        /// new rule (Id 0) takes the Id that the server returns.
        /// </summary>
        private async Task UpdateInternalAsync()
        {
            if (Model.Id < 0L)
            {
                AlertsViewModel.Current?.Update(this);
            }
            else
            {
                Model.TimeZoneId = TimeZoneInfo.Local.Id;

                DeviceEventSetup result = null;
                using (var api = new ApiService(App.User))
                {
                    result = await api.UpdateDeviceEventSetupAsync(DeviceSerialNumber, Model).ConfigureAwait(false);
                }

                if (Model.Id == 0L)
                    Model.Id = result.Id;
            }
        }

        /// <summary>
        /// Sets _isEnabled without a notification or server call and swaps Model.Id with _savedId.
        /// Calling it twice restores both values, which AlertsViewModel uses to search with the
        /// other Id in place.
        /// </summary>
        internal void SetIsEnabledDirty(bool value)
        {
            _isEnabled = value;

            var temp = Model.Id;
            Model.Id = _savedId;
            _savedId = temp;
        }

        /// <summary>
        /// Returns true also when the rule has no server copy (Id zero or below), since nothing has
        /// to be deleted remotely; returns false when busy or when the call failed.
        /// </summary>
        public async Task<bool> DeleteAsync()
        {
            if (IsBusy)
            {
                return false;
            }
            IsBusy = true;

            bool result = false;
            try
            {
                var id = Model.Id;
                if (id > 0)
                {
                    await DeleteInternalAsync(id).ConfigureAwait(false);
                }

                result = true;
            }
            catch (Exception ex)
            {
                DisplayDeleteError(ex, AppResources.RuleCanNotBeDeleted);
            }
            finally
            {
                IsBusy = false;
            }

            return result;
        }

        /// <summary>
        /// Returns false when busy or when the delete fails; the error is shown here.
        /// </summary>
        public async Task<bool> DisableAsync()
        {
            if (IsBusy)
            {
                return false;
            }
            IsBusy = true;

            var result = true;
            try
            {
                await DisableInternalAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                result = false;
                // Restores the Id swap, so the rule keeps its server id.
                SetIsEnabledDirty(true);
                DisplayError(ex);
            }
            finally
            {
                IsBusy = false;
            }

            return result;
        }

        /// <summary>
        /// Returns false when busy or when creating the rule on the server fails.
        /// </summary>
        public async Task<bool> EnableAsync()
        {
            if (IsBusy)
            {
                return false;
            }
            IsBusy = true;

            var result = true;
            try
            {
                await EnableInternalAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                result = false;
                // Restores the Id swap, so the rule keeps its saved id.
                SetIsEnabledDirty(false);
                DisplayError(ex);
            }
            finally
            {
                IsBusy = false;
            }

            return result;
        }

        /// <summary>
        /// Checks the rule before saving: the name must not be blank and WarningTimeFrom must not
        /// be later than WarningTimeTo, so 08:00 to 06:00 is refused while the default 00:00 to
        /// 00:00 passes. A refusal shows a message and returns false without any call.
        /// </summary>
        public async Task<bool> UpdateAsync()
        {
            if (IsBusy)
            {
                return false;
            }
            IsBusy = true;

            var result = true;
            try
            {
                if (string.IsNullOrWhiteSpace(Model.Name))
                {
                    result = false;
                    DisplayMessage(AppResources.RuleNameCanNotBeEmpty);
                }
                else if (Model.WarningTimeFrom > Model.WarningTimeTo)
                {
                    result = false;
                    DisplayMessage(AppResources.InvalidInterval);
                }
                else
                {
                    await UpdateInternalAsync().ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                result = false;
                DisplayError(ex);
            }
            finally
            {
                IsBusy = false;
            }

            return result;
        }
    }
}
