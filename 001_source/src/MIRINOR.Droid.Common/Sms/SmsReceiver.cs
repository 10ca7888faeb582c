/*
 * Listens for incoming SMS broadcasts and turns each PDU into a message. For a message whose
 * sender matches an entry in OperatorNumbers.contactNumbers, it extracts the code that follows
 * "(OTP) is" up to the next period. The code goes to a listener if setOnSmsReceivedListener was
 * called; otherwise it is stored under the "otp" preference key. The message body is held in a
 * SecureString between reading and parsing. Exceptions are logged rather than thrown, both per
 * message and for the whole broadcast.
 */
using System;
using System.Security;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Telephony;
using MIRINOR.Common.Enums;
using MIRINOR.Common.Helpers;
using MIRINOR.Common.Portable;

namespace MIRINOR.Droid.Common.Sms
{

    [BroadcastReceiver(Enabled = true, Exported = true, Label = "SMS Receiver", Permission = "android.permission.BROADCAST_SMS")]
    [IntentFilter(new[] { "android.provider.Telephony.SMS_RECEIVED" })]
    public class SmsReceiver : BroadcastReceiver
    {

        static readonly string IntentAction = "android.provider.Telephony.SMS_RECEIVED";
        public string senderOrigin = "";

        private OnSmsReceivedListener listener;

        public void setOnSmsReceivedListener(Context context)
        {
            // The cast throws InvalidCastException if the context does not implement
            // OnSmsReceivedListener.
            this.listener = (OnSmsReceivedListener)context;
        }
        public void setSenderOrigin(string so)
        {
            this.senderOrigin = so;
        }


        static bool isFromValidOperator(string s)
        {
            // All whitespace is removed before comparing, so a sender shown as "12 34 56" matches
            // a stored "123456". The match is otherwise exact and case-sensitive.
            s = Regex.Replace(s, "\\s", "");
            for (int i = 0; i < OperatorNumbers.contactNumbers.Length; i++)
            {
                if (s.Equals(OperatorNumbers.contactNumbers[i]))
                {
                    return true;
                }
            }
            return false;
        }

        static string getOtp(SecureString ss)
        {
            var message = SecureStringHelper.FromSecureString(ss);
            // Example: for "Your one time password (OTP) is 4821. Valid for 5 minutes", the start
            // moves past the marker, the end is the next ".", and Trim yields "4821". If the
            // marker or a following period is missing, the result is an empty string, which
            // OnReceive still passes on.
            string str = "(OTP) is";
            int index = message.IndexOf(str);
            if (index == -1)
            {
                return "";
            }
            index += str.Length;
            int end = message.IndexOf(".", index);
            if (end == -1)
            {
                return "";
            }
            string otp = message.Substring(index, end - index).Trim();
            message = null;
            return otp;
        }
        public override void OnReceive(Context context, Android.Content.Intent intent)
        {
            try
            {
                // The receiver is exported, so intents with any other action are ignored here.
                if (intent.Action != IntentAction)
                {
                    return;
                }

                Bundle bundle = intent.Extras;
                if (bundle == null) return;

                // "pdus" holds one byte array per message part. Each part is copied out of Java
                // memory and handled separately, so every part is matched and parsed on its own.
                // If the extra is absent, the Handle access throws and the outer catch logs it.
                Java.Lang.Object[] pdus = Android.Runtime.JNIEnv.GetArray<Java.Lang.Object>(bundle.Get("pdus").Handle);
                SmsMessage[] msgs = new SmsMessage[pdus.Length];
                for (int i = 0; i < msgs.Length; i++)
                {
                    byte[] data = new byte[Android.Runtime.JNIEnv.GetArrayLength(pdus[i].Handle)];
                    Android.Runtime.JNIEnv.CopyArray(pdus[i].Handle, data);
                    msgs[i] = SmsMessage.CreateFromPdu(data);
                    string senderAddress = msgs[i].DisplayOriginatingAddress;
                    SecureString feedback = new SecureString();
                    SecureStringHelper.AppendString(feedback, msgs[i].DisplayMessageBody);
                    // Failures for one message are logged here, so the loop continues with the
                    // next PDU.
                    try
                    {
                        if (isFromValidOperator(senderAddress))
                        {
                            if (this.listener != null)
                            {
                                this.listener.onSmsReceived(getOtp(feedback));
                            }
                            else
                            {
                                // With no listener, the code is persisted for later reading. Each
                                // matching message overwrites the previous value.
                                PreferenceHelper.AddOrUpdateValue("otp", getOtp(feedback));
                            }

                        }
                    }
                    catch (Exception exception)
                    {
                        Logger.Log(exception, false);
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Log(exception, false);
            }
        }
    }
}
