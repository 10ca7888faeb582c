using System;

namespace MIRINOR.Common.Test
{
    /// <summary>
    /// Class used to Handle Errors and Raising and Processing of Errors
    /// </summary>
    public class Error
    {
        public static Action<Exception, string> OnNotifyError { get; set; }

        /// <summary>
        /// args must match a constructor of T, or Activator throws before anything is reported.
        /// This method never returns normally: the handler is notified with a null message, then
        /// the exception is thrown.
        /// </summary>
        public static void Raise<T>(params object[] args) where T : Exception
        {
            Process((T)Activator.CreateInstance(typeof(T), args), null, false);
        }


        /// <summary>
        /// Notifies the registered error handler and rethrows unhandled errors.
        /// </summary>
        /// <param name="e"></param>
        /// <param name="message"></param>
        /// <param name="isHandled">Set it true if this error is handled
        /// and set it to false if unhandled and should be thrown to stop
        /// program from continuing for certainty of correct program</param>
        public static void Process(Exception e, string message = null, bool isHandled = true)
        {
            // The handler runs first; if it throws, that exception propagates in place of e.
            if (OnNotifyError != null)
                OnNotifyError(e, message);

            // With isHandled true, e is only reported and execution continues.
            if (!isHandled)
            {
                throw e;
            }
        }
    }
}
