/*
 * Callback that ExitDialogHelper invokes once the user confirms exiting.
 */
namespace MIRINOR.Droid.Helper
{
    public interface IExitDialog
    {
        void OnExitDialog();
    }
}
