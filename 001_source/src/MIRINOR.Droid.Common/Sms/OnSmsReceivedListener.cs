/*
 * Callback contract through which a one-time code read from an incoming SMS is handed to its
 * consumer.
 */
using System;

namespace MIRINOR.Droid.Common.Sms
{
    public interface OnSmsReceivedListener
    {
        void onSmsReceived(String otp);
    }
}
