/*
 * Shows the bundled terms of use in a WebView with an accept button. Accepting records that the
 * first run is over and asks the hosting SetupView to show the welcome screen.
 */
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using MIRINOR.Common.Portable;

namespace MIRINOR.Droid.Views
{
    public class SetupTermsFrag : Android.Support.V4.App.Fragment
    {
        private WebView _webview;
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var _view = inflater.Inflate(Resource.Layout.FragmentSetupWebview, null);
            _webview = _view.FindViewById<WebView>(Resource.Id.termswebview);
            // Loaded from the app's assets folder; JavaScript and DOM storage are turned on just
            // after the load call.
            _webview.LoadUrl("file:///android_asset/termsofuse.html");
            WebSettings webSettings = _webview.Settings;
            webSettings.JavaScriptEnabled = true;
            webSettings.DomStorageEnabled = true;
            // A plain WebViewClient keeps link navigation inside this WebView instead of handing
            // it to a browser.
            _webview.SetWebViewClient(new WebViewClient());
            var btnAccept = _view.FindViewById<Button>(Resource.Id.acceptbtn);
            btnAccept.Click += Acceptbtn_Click;
            var toolbar = _view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            return _view;
        }

        /// <summary>
        /// The flag is saved even when the current activity is not SetupView; in that case no
        /// screen change follows.
        /// </summary>
        private void Acceptbtn_Click(object sender, System.EventArgs e)
        {
            // Terms accepted: the first run is complete. Recognized in subsequent runs.
            PreferenceHelper.AddOrUpdateValue("firstrun", false);

            var cact = WirelessSGApp.CurrentActivity;
            if (cact is SetupView)
            {
                var setup = (SetupView)cact;
                setup.ShowWelcomeFragment();
            }
        }
    }
}
