/*
 * Fragment that keeps the UserRegistrationModel passed to its constructor in a private field and,
 * in OnCreateView, returns whatever the base Fragment returns, inflating no layout of its own.
 */
using Android.OS;
using Android.Views;
using MIRINOR.Common.Model;

namespace MIRINOR.Droid.Views
{
    public class SetupTNCFrag : Android.Support.V4.App.Fragment
    {
        private UserRegistrationModel registration;
        public SetupTNCFrag(MIRINOR.Common.Model.UserRegistrationModel model)
        {
            registration = model;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return base.OnCreateView(inflater, container, savedInstanceState);
        }

    }
}
