/*
 * Holds a position typed as hemisphere letter, degrees, minutes and decimal minutes for both
 * latitude and longitude, with each bound property raising change notifications through Set. The
 * use-phone-location command asks before overwriting when all six numeric fields are filled, and
 * otherwise fetches the position straight away. Fetching shows a loading dialog, asks the device
 * geolocator for a position with a 10000 ms timeout, splits each coordinate with GeoAngle, and
 * writes the parts into the fields. When location services are off or the request fails, a toast
 * is shown and kept so OnDestroy can dispose it.
 */
using Acr.UserDialogs;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using HNote.Core;
using Plugin.Geolocator;
using System;
using System.Collections.Generic;

namespace HNote.Shared
{
    public class ObjectLocationViewModel : ViewModelBase
    {
        private readonly IUserDialogs dialogs;
        private IDisposable toast;
        /// <summary>
        /// Held as text, null until typed or filled from the device.
        /// </summary>
        private string latDegrees, latMinutes, latDecimal, longDegrees, longMinutes, longDecimal;
        /// <summary>
        /// Defaults are N and W, matching the first entries of Lats and Longs.
        /// </summary>
        private string selectedLat = "N";
        private List<string> lats;
        private string selectedLong = "W";
        private List<string> longs;
        private RelayCommand usePhoneLocationCommand;

        public ObjectLocationViewModel(IUserDialogs dialogs)
        {
            this.dialogs = dialogs;

            this.Lats = new List<string> { "N", "S" };

            this.Longs = new List<string> { "W", "E" };
        }

        public List<string> Lats
        {
            get { return lats; }
            set { Set(ref lats, value); }
        }

        public string SelectedLat
        {
            get { return selectedLat; }
            set { Set(ref selectedLat, value); }
        }

        public List<string> Longs
        {
            get { return longs; }
            set { Set(ref longs, value); }
        }

        public string SelectedLong
        {
            get { return selectedLong; }
            set { Set(ref selectedLong, value); }
        }

        public string LatDegrees
        {
            get { return latDegrees; }
            set { Set(ref latDegrees, value); }
        }

        public string LatMinutes
        {
            get { return latMinutes; }
            set { Set(ref latMinutes, value); }
        }

        public string LatDecimal
        {
            get { return latDecimal; }
            set { Set(ref latDecimal, value); }
        }

        public string LongDegrees
        {
            get { return longDegrees; }
            set { Set(ref longDegrees, value); }
        }

        public string LongMinutes
        {
            get { return longMinutes; }
            set { Set(ref longMinutes, value); }
        }

        public string LongDecimal
        {
            get { return longDecimal; }
            set { Set(ref longDecimal, value); }
        }

        public RelayCommand UsePhoneLocationCommand
        {
            // CanExecute always returns true, so the button is never disabled.
            get { return usePhoneLocationCommand ?? (usePhoneLocationCommand = new RelayCommand(OnUsePhoneLocation, () => true)); }
        }

        private async void OnUsePhoneLocation()
        {
            // Confirmation is asked only when all six fields are non-empty; if any is blank, for
            // example LatDecimal, the fetch runs at once and overwrites the rest.
            if (!string.IsNullOrEmpty(LatDegrees) &&
                !string.IsNullOrEmpty(LatMinutes) &&
                !string.IsNullOrEmpty(LatDecimal) &&
                !string.IsNullOrEmpty(LongDegrees) &&
                !string.IsNullOrEmpty(LongMinutes) &&
                !string.IsNullOrEmpty(LongDecimal))
            {
                var result = await dialogs.ConfirmAsync("Do you want to overwrite your longitude and latitude?", "Location");

                // Declining leaves every field unchanged.
                if(result)
                    FindPhoneLocation();
            }
            else
            {
                FindPhoneLocation();
            }
        }

        /// <summary>
        /// The caller does not await this method; the loading dialog is shown before the enabled
        /// check, and each branch hides it.
        /// </summary>
        private async void FindPhoneLocation()
        {
            var loadingDialog = dialogs.Loading("Acquiring Device Location");
            loadingDialog.Show();

            var locator = CrossGeolocator.Current;
            locator.DesiredAccuracy = 50;

            if (locator.IsGeolocationEnabled)
            {
                try
                {
                    // Timeout is 10000 milliseconds, which is 10 seconds.
                    var result = await locator.GetPositionAsync(10000);

                    GeoAngle latitude = GeoAngle.FromDouble(result.Latitude, true);
                    GeoAngle longitude = GeoAngle.FromDouble(result.Longitude, false);
                    // A negative coordinate sets IsNegative, which maps latitude to S and
                    // longitude to W.
                    SelectedLat = latitude.IsNegative ? "S" : "N";
                    LatDegrees = latitude.Degrees;
                    LatMinutes = latitude.Minutes;
                    LatDecimal = latitude.DecimalMinutes;

                    SelectedLong = longitude.IsNegative ? "W" : "E";
                    LongDegrees = longitude.Degrees;
                    LongMinutes = longitude.Minutes;
                    LongDecimal = longitude.DecimalMinutes;

                    loadingDialog.Hide();
                }
                catch (Exception)
                {
                    loadingDialog.Hide();
                    // The toast handle is stored so OnDestroy can dismiss it.
                    toast = dialogs.Toast(new ToastConfig("Connection Error" + Environment.NewLine +
                          "Could not find device location")
                    {
                        Duration = TimeSpan.FromSeconds(4),
                        Action = new ToastAction()
                    });
                }
            }
            else
            {
                // With location services off, no position request is made.
                loadingDialog.Hide();
                toast = dialogs.Toast(new ToastConfig("Location Services Disabled" + Environment.NewLine +
                       "Please enable location services from your 'settings'")
                {
                    Duration = TimeSpan.FromSeconds(4),
                    Action = new ToastAction()
                });
            }
        }

        /// <summary>
        /// Disposes only the most recently stored toast; call this when the view goes away.
        /// </summary>
        public void OnDestroy()
        {
            if (toast != null)
                toast.Dispose();
        }
    }
}
