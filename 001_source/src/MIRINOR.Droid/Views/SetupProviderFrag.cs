/*
 * Collects an NRIC or FIN, a mobile number entered twice, a telecom operator and agreement to the
 * terms, then asks AmsHelper to validate and register the account off the UI thread. OnCreateView
 * wires every widget, defaults the operator to M1 and leaves Next disabled until the terms box is
 * ticked. Focus-loss handlers show or hide an inline error label for each field. NextBtn_Click
 * runs the full check through Validator.validateRegistrationFields before any network work, and a
 * result carrying USER_EXISTS is handed to the hosting SetupView for the OTP step, while every
 * other outcome ends in a toast. The provider field is the shared state: operator buttons write
 * it, and the terms link, logo images and registration call read it.
 */
using System;
using Android.OS;
using Android.Views;
using System.Threading.Tasks;
using JavaBool = Java.Lang.Boolean;
using Android.Widget;
using Android.Graphics.Drawables;
using MIRINOR.Common.Helpers;
using Android.App;
using Android.Gms.Common;
using Android.Support.V4.App;
using Android.Runtime;
using Android.Text;
using Android.Content;
using MIRINOR.Common.Enums;
using Android.Text.Method;
using MIRINOR.Common.Portable;
using Android.Net;
using MIRINOR.Droid.Helper;
using MIRINOR.Common.AMS;
using MIRINOR.Common.Model;
using Android.Net.Wifi;
using MIRINOR.Common.Service;
namespace MIRINOR.Droid.Views
{
    public class SetupProviderFrag : Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// None only until OnCreateView calls M1ProviderDefault; each operator click overwrites it,
        /// and NextBtn_Click reads it at click time, so the last operator tapped is the one sent.
        /// </summary>
        private MIRINOR.Common.Enums.TelcoEnum provider = MIRINOR.Common.Enums.TelcoEnum.None;

        private TextView nricLbl, mobileLbl, cmobileLbl;
        private EditText nrictxt, mobiletxt, cmobiletxt;
        private TextView nricError, mobileError, cmobileError;
        private ImageView m1btn;
        private ImageView myrepublicbtn;
        private ImageView singtelbtn;
        private ImageView starhubbtn;
        private LinearLayout termspanel;
        private TextView toctxt;
        private CheckBox chkterms;
        private Button nextBtn;
        /// <summary>
        /// Gates EnableNextBtn: while this is false that method changes nothing, and the Next
        /// button's state comes only from the terms checkbox handler.
        /// </summary>
        private bool enableNextBtnCheck;
        private LinearLayout providerLayout;
        private TextView selectProviderText;

        /// <summary>
        /// Created on the first Next press that passes every check, then reused for later presses.
        /// </summary>
        ProgressDialog progress;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // Inflated without a parent, so the root gets no layout parameters from container.
            var _view = inflater.Inflate(Resource.Layout.FragmentSetupProvider, null);
            providerLayout = _view.FindViewById<LinearLayout>(Resource.Id.providerlayout);
            selectProviderText = _view.FindViewById<TextView>(Resource.Id.selectprovidertxt);
            // With the operator row and its caption hidden, the operator stays at the M1 default
            // set by M1ProviderDefault unless a button click changes it.
            providerLayout.Visibility = ViewStates.Gone;
            selectProviderText.Visibility = ViewStates.Gone;
            m1btn = _view.FindViewById<ImageView>(Resource.Id.m1btn);
            myrepublicbtn = _view.FindViewById<ImageView>(Resource.Id.myrepublicbtn);
            singtelbtn = _view.FindViewById<ImageView>(Resource.Id.singtelbtn);
            starhubbtn = _view.FindViewById<ImageView>(Resource.Id.starhubbtn);
            m1btn.Click += M1btn_Click;
            myrepublicbtn.Click += Myrepublicbtn_Click;
            singtelbtn.Click += Singtelbtn_Click;
            starhubbtn.Click += Starhubbtn_Click;
            nricLbl = _view.FindViewById<TextView>(Resource.Id.nriclbl);
            nrictxt = _view.FindViewById<EditText>(Resource.Id.nrictxt);
            nricError = _view.FindViewById<TextView>(Resource.Id.nricerror);
            nrictxt.FocusChange += Nrictxt_FocusChange;
            mobileLbl = _view.FindViewById<TextView>(Resource.Id.mobilelbl);
            mobiletxt = _view.FindViewById<EditText>(Resource.Id.mobiletxt);
            mobileError = _view.FindViewById<TextView>(Resource.Id.mobileerror);
            mobiletxt.FocusChange += Mobiletxt_FocusChange;

            cmobileLbl = _view.FindViewById<TextView>(Resource.Id.confirmmobilelbl);
            cmobiletxt = _view.FindViewById<EditText>(Resource.Id.confirmmobiletxt);
            cmobileError = _view.FindViewById<TextView>(Resource.Id.confirmmobileerror);
            cmobiletxt.FocusChange += Cmobiletxt_FocusChange;
            toctxt = _view.FindViewById<TextView>(Resource.Id.toctxt);
            // LinkMovementMethod is what lets the anchor span built by Html.FromHtml in the terms
            // text respond to taps.
            toctxt.LinksClickable = true;
            toctxt.MovementMethod = LinkMovementMethod.Instance;
            chkterms = _view.FindViewById<CheckBox>(Resource.Id.chktc);
            var cancelBtn = _view.FindViewById<Button>(Resource.Id.cancelbtn);
            cancelBtn.Click += CancelBtn_Click;
            nextBtn = _view.FindViewById<Button>(Resource.Id.nextbtn);
            nextBtn.Click += NextBtn_Click;
            // Next starts disabled; the checkbox click below is what re-enables it, swapping the
            // background between the enabled and disabled drawables to match.
            nextBtn.Enabled = false;
            chkterms.Click += (object e, EventArgs o) => {
                if (chkterms.Checked)
                {
                    nextBtn.Enabled = true;
                    nextBtn.SetBackgroundResource(Resource.Drawable.button_selector);
                }
                else
                {
                    nextBtn.Enabled = false;
                    nextBtn.SetBackgroundResource(Resource.Drawable.button_disabled);
                }
            };
            termspanel = _view.FindViewById<LinearLayout>(Resource.Id.termspanel);
            // Called last because it uses termspanel, toctxt and nextBtn, which must already be
            // found.
            M1ProviderDefault();

            return _view;
        }

		/// <summary>
		/// Trims and drops a leading +65, so "+6591234567" becomes "91234567". Only the text after
		/// the prefix is kept and it is not trimmed again, so "+65 91234567" becomes " 91234567".
		/// </summary>
		private string getSanitisedMobile (TextView txt)
		{
			var ret = txt.Text.Trim ();
			if (ret.StartsWith ("+65")) {
				ret = ret.Substring (3);
			}
			return ret;
		}

        /// <summary>
        /// Gaining focus moves the caret to the end. Losing focus first reports an invalid number,
        /// and only a valid one is compared with the sanitised first field, so "+6591234567"
        /// against "91234567" counts as a match; Equals is an exact ordinal comparison.
        /// </summary>
        private void Cmobiletxt_FocusChange(object sender, View.FocusChangeEventArgs e)
		{
			if(e.HasFocus)
			{
				cmobiletxt.SetSelection(cmobiletxt.Text.Length);
			}
			else
			{
				string text = getSanitisedMobile (cmobiletxt);
				if (!Validator.IsMobileValid (text))
				{
					cmobileError.Visibility = ViewStates.Visible;
                    cmobileError.Text = "Please enter a valid mobile number";
				}
                else if (text.Equals (getSanitisedMobile (mobiletxt)))
                {
                    cmobileError.Visibility = ViewStates.Invisible;
                }
                else
                {
                    cmobileError.Visibility = ViewStates.Visible;
                    cmobileError.Text = "Mobile number does not match";
                }
			}
		}

        /// <summary>
        /// Same prefix stripping as getSanitisedMobile, done inline; only visibility is toggled,
        /// and Invisible keeps the label's space so the form does not shift.
        /// </summary>
        private void Mobiletxt_FocusChange(object sender, View.FocusChangeEventArgs e)
		{
			if(e.HasFocus)
			{
				mobiletxt.SetSelection(mobiletxt.Text.Length);
			}
			else
			{
				string text = mobiletxt.Text.Trim();
				if (text.StartsWith ("+65"))
				{
					text = text.Substring (3);
				}
				if (!Validator.IsMobileValid (text))
				{
					mobileError.Visibility = ViewStates.Visible;
				}
				else{
					mobileError.Visibility = ViewStates.Invisible;		
				}
			}
		}

        /// <summary>
        /// The trimmed, upper-cased value is written back into the field, so lower-case input is
        /// shown in capitals; passing either the NRIC or the FIN check clears the error.
        /// </summary>
        private void Nrictxt_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
			if (!e.HasFocus)
			{
                string text = nrictxt.Text.Trim().ToUpper();
                nrictxt.Text = text;
				if (Validator.IsNricValid (text) || Validator.IsFinValid (text))
				{
					nricError.Visibility = ViewStates.Invisible;
				}
				else{
					nricError.Visibility = ViewStates.Visible;		
				}
			}
        }
        /// <summary>
        /// Validation runs first and yields null or empty on success, otherwise a message to toast.
        /// After it come the network check, the terms check, then the dialog and background call,
        /// and every early exit returns before the dialog appears.
        /// </summary>
        private void NextBtn_Click(object sender, EventArgs e)
        {
            var valid = Validator.validateRegistrationFields(nrictxt.Text.Trim().ToUpper(), mobiletxt.Text.Trim(), cmobiletxt.Text.Trim(), provider);
            if (string.IsNullOrEmpty(valid))
            {
                if (!NetInfo.HasNetworkConnection)
                {
                    ToastHelper.ShowMessage(AmsStatusCode.STR_NO_NETWORK);
                    return;
                }
                else
			    {
				    // Checked again at click time, so the request is never sent unless the box is
				    // ticked at that moment.
				    if (!chkterms.Checked)
				    {
						ToastHelper.ShowMessage("Please agree to the terms and condition before proceeding.");
						return;
			    	}

					// Unlike getSanitisedMobile, the remainder is trimmed again, so "+65 91234567"
					// is sent as "91234567".
					string mobile = mobiletxt.Text.Trim();
					if (mobile.StartsWith ("+65"))
					{
						mobile = mobile.Substring (3).Trim();
					}

                    if (progress == null)
                    {
                        progress = new ProgressDialog(this.Context);

                        progress.SetTitle("Processing");
                        progress.SetMessage("Please wait as we fetch your user credentials");
                        // Not cancelable, so Back cannot close it while the request runs; only the
                        // continuation dismisses it.
                        progress.SetCancelable(false);
                    }
                    progress.Show();

                    // The host's SMS receiver is started before the request is sent, and only when
                    // the current activity is SetupView.
                    var cact = WirelessSGApp.CurrentActivity;
                    if (cact is SetupView)
                    {
                        var setup = (SetupView)cact;
                        setup.startSMSReceiver();
                    }

                    // Written by the task body and read by the continuation, which runs only after
                    // the task finishes. If the call throws, the continuation still runs with
                    // model left null and shows the connection message.
                    UserRegistrationModel model = null;
                    // Created unstarted so the continuation is attached before t.Start() queues
                    // it; the NRIC is read from the view again inside the worker.
                    Task t = new Task(delegate
                    {
                        model = AmsHelper.Instance.ValidateAndRegisterAccount(nrictxt.Text.Trim().ToUpper(), mobile, provider, WirelessSGConfig.AutoRegisterUserToAms);

                    });
                    // Scheduled on the synchronization context captured during the click. The
                    // dialog is dismissed even when Activity is null, but RunOnUiThread and the
                    // result handling are then skipped.
                    t.ContinueWith(delegate
                    {
                        progress.Dismiss();
                        Activity?.RunOnUiThread(() =>
                        {
                            if (model != null)
                            {
                                // Only USER_EXISTS continues to the OTP step. Any other code is
                                // toasted with its message and code, e.g. message "Failed" with
                                // code 12 gives "An error has occurred. Failed (12)".
                                if (model.revStatusCode == AmsStatusCode.USER_EXISTS)
                                {
                                    ShowOTPFragment(model);
                                } else
                                {
                                    ToastHelper.ShowMessage("An error has occurred. " + model.statusmessage + " (" + model.statuscode + ")");
                                    return;
                                }
                                
                            }
                            else
                            {
                                ToastHelper.ShowMessage("An error has occurred connecting to the service provider. Please contact the service provider for more information.");
                                return;
                            }
                        });
                    },
                        TaskScheduler.FromCurrentSynchronizationContext()
                    );
                    t.Start();

                }
            }
            else
            {
                ToastHelper.ShowMessage(valid);
                return;
            }
        }

        /// <summary>
        /// Hands the model to the hosting SetupView; with any other current activity nothing
        /// happens.
        /// </summary>
        private void ShowOTPFragment(MIRINOR.Common.Model.UserRegistrationModel model)
        {
            var cact = WirelessSGApp.CurrentActivity;
            if (cact is SetupView)
            {
                var setup = (SetupView)cact;
                setup.ShowOTPFragment(model);
            }
        }

        /// <summary>
        /// Same pattern for the welcome screen, which Cancel uses.
        /// </summary>
        private void ShowWelcomeFragment()
        {
            var cact = WirelessSGApp.CurrentActivity;
            if (cact is SetupView)
            {
                var setup = (SetupView)cact;
                setup.ShowWelcomeFragment();
            }
        }
        private void CancelBtn_Click(object sender, EventArgs e)
        {
            ShowWelcomeFragment();
        } 
        private void Starhubbtn_Click(object sender, EventArgs e)
        {
            provider = TelcoEnum.StarHub;
            SelectOperator();
        }
        /// <summary>
        /// Puts the operator's terms URL into the href; Html.FromHtml renders "&amp;amp;" as
        /// "&amp;" and the anchor as a link span.
        /// </summary>
        public string MakeTermsText(TelcoEnum provider)
        {
            var url = AmsHelper.Instance.GetOperatorTermsUrl(provider);
            return string.Format("Please review the <a href=\"{0}\">terms &amp; conditions</a> on the usage of the Wireless@SG",url );
        }
        /// <summary>
        /// Shows the terms panel and rebuilds the terms text, because the link depends on the
        /// operator. Each of the four logos gets its glow image when it matches provider and its
        /// dark image otherwise, so at most one glows and none do for None.
        /// </summary>
        private void SelectOperator()
        {
            termspanel.Visibility = ViewStates.Visible;
			toctxt.SetText (Html.FromHtml(MakeTermsText(provider)), TextView.BufferType.Spannable);
			if(provider == TelcoEnum.M1)
			{
                m1btn.SetImageResource(Resource.Drawable.m1bigwithglow);
			}
			else
			{
                m1btn.SetImageResource(Resource.Drawable.m1bigdark);
			}
			if(provider == TelcoEnum.Singtel)
			{
                singtelbtn.SetImageResource(Resource.Drawable.singteltransglow);
			}
			else
			{
                singtelbtn.SetImageResource(Resource.Drawable.singtelnoglow);
			}
            if (provider == TelcoEnum.StarHub)
            {
                starhubbtn.SetImageResource(Resource.Drawable.starhubsmallglow);
            }
            else
            {
                starhubbtn.SetImageResource(Resource.Drawable.starhubsmalldark);
            }
			if(provider == TelcoEnum.MyRepublic)
			{
                myrepublicbtn.SetImageResource(Resource.Drawable.myrepublicgloww);
			}
			else
			{
                myrepublicbtn.SetImageResource(Resource.Drawable.myrepublicg);
			}
			EnableNextBtn ();
        }
        /// <summary>
        /// Sets M1 and its terms text without touching the logo images, so they keep their layout
        /// images until an operator is tapped.
        /// </summary>
        private void M1ProviderDefault()
		{
			termspanel.Visibility = ViewStates.Visible;
			provider = TelcoEnum.M1;
			toctxt.SetText (Html.FromHtml(MakeTermsText(provider)), TextView.BufferType.Spannable);
			EnableNextBtn ();
		}
		/// <summary>
		/// Acts only when enableNextBtnCheck is true. Next is disabled for no operator, an empty
		/// NRIC or mobile, mobile fields that differ as raw text without prefix stripping, or an
		/// unticked box; the single | evaluates both mobile tests as one operand of the || chain.
		/// </summary>
		private void EnableNextBtn()
		{
			if (enableNextBtnCheck == true) {
				if (provider == TelcoEnum.None || nrictxt.Text == "" || mobiletxt.Text == "" | (mobiletxt.Text != cmobiletxt.Text) || !chkterms.Checked) {
					nextBtn.Enabled = false;
				} else {
					nextBtn.Enabled = true;
				}
			}
		}
        /// <summary>
        /// Each operator handler only sets provider and refreshes the form through SelectOperator.
        /// </summary>
        private void Singtelbtn_Click(object sender, EventArgs e)
        {
            provider = TelcoEnum.Singtel;
            SelectOperator();
        }
        private void Myrepublicbtn_Click(object sender, EventArgs e)
        {
            provider = TelcoEnum.MyRepublic;
            SelectOperator();
        }
        private void M1btn_Click(object sender, EventArgs e)
        {
            provider = TelcoEnum.M1;
            SelectOperator();
        }
    }
}
