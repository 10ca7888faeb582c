/*
 * Keeps a full-screen activity's content above the soft keyboard. On every global layout pass it
 * measures the window's visible height and, when that height has changed, resizes the content
 * frame's first child to fit. Only the subscribed handler refers to the helper instance.
 */
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace MIRINOR.Droid.Common.Helper
{
    // Resizes the content of a full-screen activity to the area left visible by the soft keyboard,
    // which adjustResize does not do for full-screen windows (Android issue 5497).
    public class AndroidBug5497Workaround
    {
        private View mChildOfContent;
        /// <summary>
        /// Starts at 0, so the first layout pass always sets a height.
        /// </summary>
        private int usableHeightPrevious;

        public static void assistActivity(Activity activity, IWindowManager windowManager)
        {
            new AndroidBug5497Workaround(activity);
        }

        private AndroidBug5497Workaround(Activity activity)
        {
            FrameLayout content = activity.FindViewById<FrameLayout>(Android.Resource.Id.Content);
            // The content frame must already hold the activity's view, so call this after
            // SetContentView.
            mChildOfContent = content.GetChildAt(0);
            mChildOfContent.ViewTreeObserver.GlobalLayout += (sender, e) => possiblyResizeChildOfContent();
        }

        private void possiblyResizeChildOfContent()
        {
            int usableHeightNow = computeUsableHeight();
            if (usableHeightNow != usableHeightPrevious)
            {
                int usableHeightSansKeyboard = mChildOfContent.RootView.Height;
                int heightDifference = usableHeightSansKeyboard - usableHeightNow;
                // Example: a root height of 1920 and a visible height of 1000 give a difference of
                // 920, which is above 480, so the child gets 1000. A gap of 120 from the status
                // bar alone restores 1920.
                if (heightDifference > (usableHeightSansKeyboard / 4))
                {
                    // keyboard probably just became visible
                    mChildOfContent.LayoutParameters.Height = usableHeightSansKeyboard - heightDifference;
                }
                else
                {
                    // keyboard probably just became hidden
                    mChildOfContent.LayoutParameters.Height = usableHeightSansKeyboard;
                }
                mChildOfContent.RequestLayout();
                usableHeightPrevious = usableHeightNow;
            }
        }

        private int computeUsableHeight()
        {
            Rect r = new Rect();
            mChildOfContent.GetWindowVisibleDisplayFrame(r);
            return (r.Bottom - r.Top);
        }
    }
}
