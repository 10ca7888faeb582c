/*
 * Shows a date picker dialog that starts at the stored "Date" preference and only allows dates
 * from a hundred years ago up to today. OnDateSet writes the chosen date back to that preference
 * and passes it to the callback given to NewInstance, so the next time the dialog opens it starts
 * from the last choice. Android counts months from zero, so the month is shifted by one in each
 * direction.
 */
using System;

using Android.App;
using Android.OS;
using Android.Util;
using MIRINOR.Common.Portable;

namespace MIRINOR.Droid.Views
{
    public class DatePickerFrag : DialogFragment,DatePickerDialog.IOnDateSetListener
    {
        private DatePickerDialog dialog;
        public static readonly string TAG = "X:"+ typeof(DatePickerFrag).Name.ToUpper();

        /// <summary>
        /// Starts as an empty delegate so OnDateSet can call it without a null check when the
        /// fragment was made without NewInstance.
        /// </summary>
        Action<DateTime> _dateSelectedHandler = delegate { };

        public static DatePickerFrag NewInstance(Action<DateTime> onDateSelected)
        {
            var frag = new DatePickerFrag
            {
                _dateSelectedHandler = onDateSelected
            };
            return frag;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            DateTime currently = PreferenceHelper.GetValueOrDefault("Date", DateTime.Today);
            // API levels above 19 get the app's themed dialog. Older levels use the Holo theme
            // with spinners and no calendar view.
            if ((int)Build.VERSION.SdkInt > 19)
            {
                dialog = new DatePickerDialog(Activity, Resource.Style.DatePickerDialogTheme , this, currently.Year, currently.Month - 1, currently.Day);
            }
            else
            {
                dialog = new DatePickerDialog(Activity, (int)DateDialogTheme.Holo, this, currently.Year, currently.Month - 1, currently.Day);
                dialog.DatePicker.CalendarViewShown = false;
                dialog.DatePicker.SpinnersShown = true;
            }
            Java.Util.Calendar maxDate = Java.Util.Calendar.Instance;
            Java.Util.Calendar minDate = Java.Util.Calendar.Instance;
            maxDate.Add(Java.Util.CalendarField.Year, -100);
            minDate.Add(Java.Util.CalendarField.Year, 0);
            // The variable named maxDate holds the date a hundred years before today and becomes
            // the lower bound. minDate stays at today and becomes the upper bound.
            dialog.DatePicker.MinDate = maxDate.TimeInMillis;
            dialog.DatePicker.MaxDate =minDate.TimeInMillis;
            return dialog;
        }


        public void OnDateSet(Android.Widget.DatePicker view, int year, int monthOfYear, int dayOfMonth)
        {
            var dateSelected = new DateTime(year, monthOfYear+1, dayOfMonth);
            PreferenceHelper.AddOrUpdateValue("Date", dateSelected);
            Log.Debug(TAG, dateSelected.ToLongDateString());
            _dateSelectedHandler(dateSelected);
        }


    };    
}
