/*
 * Runs a blocking UI call on its own STA thread and lets the test thread find its windows, press
 * message box buttons, and read private fields by reflection. WaitForm polls
 * Application.OpenForms. Answer and On marshal their work onto the form's thread with Invoke.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace KeyGuard.Tests
{
    /// <summary>
    /// Поток окон: запускает вызов ядра (DrvWindows), ищет открытые окна и отвечает на сообщения (Mono MessageBoxForm)
    /// </summary>
    public sealed class TUiThread
    {
        private readonly Thread FThread;

        /// <summary>
        /// WinForms needs an STA thread. The action usually blocks inside a modal window until the
        /// test closes it.
        /// </summary>
        public TUiThread(Action AAction)
        {
            FThread = new Thread(() => AAction());
            FThread.SetApartmentState(ApartmentState.STA);
            FThread.Start();
        }

        /// <summary>
        /// Returns false if the action is still running after the timeout, for example when a form
        /// stayed open.
        /// </summary>
        public bool Join(int ATimeoutMs = 10000)
        {
            return FThread.Join(ATimeoutMs);
        }

        /// <summary>
        /// Polls until a visible form of type T, with its handle created and passing ACondition,
        /// appears. It fails the test if none shows up within the timeout.
        /// </summary>
        public static T WaitForm<T>(Func<T, bool> ACondition = null, int ATimeoutMs = 10000) where T : Form
        {
            T LResult = null;
            SpinWait.SpinUntil(() =>
            {
                try
                {
                    // OpenForms can change on the UI thread during enumeration; the exception is
                    // ignored and the next spin tries again.
                    LResult = Application.OpenForms.OfType<T>().FirstOrDefault(x => x.IsHandleCreated && x.Visible && (ACondition == null || ACondition(x)));
                }
                catch (InvalidOperationException)
                {
                }
                return LResult != null;
            }, ATimeoutMs);
            Assert.NotNull(LResult);
            return LResult;
        }

        /// <summary>
        /// Ждёт окно сообщения, нажимает кнопку и возвращает текст сообщения
        /// </summary>
        public static string Answer(string AButton = "OK")
        {
            // The type is matched by name only, since MessageBoxForm is not referenced directly.
            var LBox = WaitForm<Form>(x => x.GetType().Name == "MessageBoxForm");
            // The text is read before the click, because the box closes afterwards.
            var LText = (string)LBox.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(LBox);
            // The click runs on the box's thread. First throws if no button has that text.
            LBox.Invoke(new Action(() => LBox.Controls.OfType<Button>().First(x => x.Text == AButton).PerformClick()));
            // Waits up to 5 s for the box to close; a timeout here is not reported.
            SpinWait.SpinUntil(() => LBox.IsDisposed || !LBox.Visible, 5000);
            return LText;
        }

        /// <summary>
        /// Reads only non-public instance fields. A wrong name leaves GetField returning null, so
        /// GetValue throws.
        /// </summary>
        public static T Field<T>(object AObject, string AName)
        {
            return (T)AObject.GetType().GetField(AName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(AObject);
        }

        /// <summary>
        /// Invoke runs AFunc on the control's thread and blocks until it returns.
        /// </summary>
        public static TResult On<TResult>(Control AControl, Func<TResult> AFunc)
        {
            return (TResult)AControl.Invoke(AFunc);
        }
    }
}
