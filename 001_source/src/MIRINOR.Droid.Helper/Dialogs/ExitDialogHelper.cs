/*
 * Shows a confirm-exit alert built from the given context. Choosing Exit calls
 * page.OnExitDialog(), while Cancel only closes the dialog. The method returns right after Show,
 * without waiting for the user's choice.
 */
using Android.App;
using Android.Content;

namespace MIRINOR.Droid.Helper
{
    public class ExitDialogHelper
    {
        public static void ShowExitDialog(Context ctx, IExitDialog page)
        {
            Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(ctx);
            alert.SetTitle("Confirm Exit");
            alert.SetMessage("Please confirm if you would like to exit the application.");
            alert.SetPositiveButton("Exit", (senderAlert, args) =>
            {
                page.OnExitDialog();
            });

            alert.SetNegativeButton("Cancel", (senderAlert, args) =>
            {
            });
            Dialog dialog = alert.Create();
            dialog.Show();
        }
    }
}
