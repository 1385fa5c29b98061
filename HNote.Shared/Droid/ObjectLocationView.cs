/*
 * Shows and edits an object's latitude and longitude in a fragment: each axis has degree, minute
 * and decimal text fields plus a spinner, all tied to an ObjectLocationViewModel that must be
 * assigned before the view is created. OnCreateView inflates the layout and clears the cached
 * controls. OnViewCreated then fills the spinners from the view model's Lats and Longs lists,
 * wires the selection and property-change handlers and the phone-location command, and binds the
 * six text fields. Spinner choices flow to SelectedLat and SelectedLong, and changes to those
 * properties flow back into the spinners. OnDestroy undoes the bindings and the subscription.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Helpers;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.ComponentModel;
using HNote.Shared;

namespace HNote.Droid
{
    public class ObjectLocationView : Fragment
    {
        private Android.Views.View view;
        /// <summary>
        /// Holds every binding made in SetBindings so that OnDestroy can detach them all and empty
        /// the list.
        /// </summary>
        readonly List<Binding> bindings = new List<Binding>();
        EditText latDegreeEditText;
        EditText latMinuteEditText;
        EditText latDecimalEditText;
        EditText longDegreeEditText;
        EditText longMinuteEditText;
        EditText longDecimalEditText;
        Spinner latSpinner;
        Spinner longSpinner;
        Button phoneLocationButton;

        /// <summary>
        /// Must be set from outside before the view is created; OnViewCreated and OnDestroy use it
        /// with no null check.
        /// </summary>
        public ObjectLocationViewModel ObjectLocationViewModel { get; set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override void OnDestroy()
        {
            foreach (var item in bindings)
            {
                item.Detach();
            }
            bindings.Clear();
            // The handler is removed before the view model's own OnDestroy runs, so no change
            // raised during that call reaches OnPropertyChanged.
            ObjectLocationViewModel.PropertyChanged -= OnPropertyChanged;
            ObjectLocationViewModel.OnDestroy();
            base.OnDestroy();
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
        {

            view = inflater.Inflate(Resource.Layout.ObjectLocationDescriptionFragment, container, false);
            // A view made again, after the back stack, gets its own controls: none cached from the
            // view before is kept.
            latDegreeEditText = latMinuteEditText = latDecimalEditText = null;
            longDegreeEditText = longMinuteEditText = longDecimalEditText = null;
            latSpinner = longSpinner = null;
            phoneLocationButton = null;
            return view;
        }

        public override void OnViewCreated(Android.Views.View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // Both spinners list the view model's strings in the same order, so a list index and a
            // spinner position name the same entry; UpdateLatSpinnerFromVM and the item handlers
            // rely on this.
            var latAdapter = new ArrayAdapter<string>(Activity, Android.Resource.Layout.SimpleSpinnerItem, ObjectLocationViewModel.Lats);
            var longAdapter = new ArrayAdapter<string>(Activity, Android.Resource.Layout.SimpleSpinnerItem, ObjectLocationViewModel.Longs);
            latAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            longAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            LatSpinner.Adapter = latAdapter;
            LongSpinner.Adapter = longAdapter;
            // The spinners take their first selection from SelectedLat and SelectedLong before the
            // selection handlers are attached, so the view model's value, not simply position 0,
            // is what is shown first.
            UpdateLatSpinnerFromVM();
            UpdateLongSpinnerFromVM();
            LatSpinner.ItemSelected += OnLatItemSelected;
            LongSpinner.ItemSelected += OnLongItemSelected;

            // This subscription lets the spinners follow SelectedLat and SelectedLong when the
            // view model changes them, for example after the phone location is applied. A view made
            // again replaces the handler rather than adding a second one.
            ObjectLocationViewModel.PropertyChanged -= OnPropertyChanged;
            ObjectLocationViewModel.PropertyChanged += OnPropertyChanged;
            // MvvmLight's SetCommand runs UsePhoneLocationCommand on each Click, and the command's
            // CanExecute state can enable or disable the button.
            PhoneLocationButton.SetCommand("Click", ObjectLocationViewModel.UsePhoneLocationCommand);
            PhoneLocationButton.Click += (sender, e) => { };

            SetBindings();
        }

        private void SetBindings()
        {
            // Each binding takes a view model property as source and an EditText's Text as target;
            // reading the target getter here is what first looks that control up in the view.
            bindings.Add(this.SetBinding(() => ObjectLocationViewModel.LatDegrees, () => LatDegreeEditText.Text));
            bindings.Add(this.SetBinding(() => ObjectLocationViewModel.LatMinutes, () => LatMinuteEditText.Text));
            bindings.Add(this.SetBinding(() => ObjectLocationViewModel.LatDecimal, () => LatDecimalEditText.Text));
            bindings.Add(this.SetBinding(() => ObjectLocationViewModel.LongDegrees, () => LongDegreeEditText.Text));
            bindings.Add(this.SetBinding(() => ObjectLocationViewModel.LongMinutes, () => LongMinuteEditText.Text));
            bindings.Add(this.SetBinding(() => ObjectLocationViewModel.LongDecimal, () => LongDecimalEditText.Text));
        }
        /// <summary>
        /// Only the two selection properties are handled. Names are compared as plain strings, so a
        /// renamed property would stop syncing its spinner without any error.
        /// </summary>
        void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedLat")
                UpdateLatSpinnerFromVM();
            else if (e.PropertyName == "SelectedLong")
                UpdateLongSpinnerFromVM();
        }

        private void UpdateLatSpinnerFromVM()
        {
            // For example, if Lats holds two entries and SelectedLat equals the second, IndexOf
            // gives 1 and the spinner moves to position 1.
            var index = ObjectLocationViewModel.Lats.IndexOf(ObjectLocationViewModel.SelectedLat);
            LatSpinner.SetSelection(index);
        }

        private void UpdateLongSpinnerFromVM()
        {
            var index = ObjectLocationViewModel.Longs.IndexOf(ObjectLocationViewModel.SelectedLong);
            LongSpinner.SetSelection(index);
        }

        private void OnLatItemSelected(object sender, Android.Widget.AdapterView.ItemSelectedEventArgs e)
        {
            // The item at the chosen position is turned into its string and written to the view
            // model; since the adapter lists Lats, this is the same value UpdateLatSpinnerFromVM
            // later searches for.
            var item = ((Android.Widget.Spinner)sender).GetItemAtPosition(e.Position);
            ObjectLocationViewModel.SelectedLat = item.ToString();
        }

        private void OnLongItemSelected(object sender, Android.Widget.AdapterView.ItemSelectedEventArgs e)
        {
            // Works like the latitude handler, but for the longitude spinner and SelectedLong.
            var item = ((Android.Widget.Spinner)sender).GetItemAtPosition(e.Position);
            ObjectLocationViewModel.SelectedLong = item.ToString();
        }

        /// <summary>
        /// Each control is looked up once for each view and cached. The view field is only set in
        /// OnCreateView, so these properties must not be read before then.
        /// </summary>
        public EditText LatDegreeEditText => latDegreeEditText ?? (latDegreeEditText = view.FindViewById<EditText>(Resource.Id.ObjectLocationDescriptionLatDegreesEditText));
        public EditText LatMinuteEditText => latMinuteEditText ?? (latMinuteEditText = view.FindViewById<EditText>(Resource.Id.ObjectLocationDescriptionLatMinutesEditText));
        public EditText LatDecimalEditText => latDecimalEditText ?? (latDecimalEditText = view.FindViewById<EditText>(Resource.Id.ObjectLocationDescriptionLatDecimalEditText));

        public EditText LongDegreeEditText => longDegreeEditText ?? (longDegreeEditText = view.FindViewById<EditText>(Resource.Id.ObjectLocationDescriptionLongDegreesEditText));
        public EditText LongMinuteEditText => longMinuteEditText ?? (longMinuteEditText = view.FindViewById<EditText>(Resource.Id.ObjectLocationDescriptionLongMinutesEditText));
        public EditText LongDecimalEditText => longDecimalEditText ?? (longDecimalEditText = view.FindViewById<EditText>(Resource.Id.ObjectLocationDescriptionLongDecimalEditText));

        /// <summary>
        /// FindViewById gives null when no view has the id, and a null is not cached, so the lookup
        /// runs again on the next read.
        /// </summary>
        public Spinner LatSpinner => latSpinner ?? (latSpinner = view.FindViewById<Spinner>(Resource.Id.ObjecLocationDescriptionLatSpinner));
        public Spinner LongSpinner => longSpinner ?? (longSpinner = view.FindViewById<Spinner>(Resource.Id.ObjecLocationDescriptionLongSpinner));

        public Button PhoneLocationButton => phoneLocationButton ?? (phoneLocationButton = view.FindViewById<Button>(Resource.Id.ObjectLocationDescriptionUsePhoneLocationButton));

    }
}
