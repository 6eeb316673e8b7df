/*
 * UI tests for InitForm. The form is opened by the driver's DrvWindows(ActionInit) on a TUiThread,
 * with THostRun providing the host. Buttons are pressed through BeginInvoke, message boxes are
 * answered with TUiThread.Answer, and driver answers are fed with ReceiveNetString. Tests check
 * panel visibility, control values and lines in the host output such as "id=3: 110". Each test
 * ends by closing the form and requiring the UI thread to finish.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using KeyGuardDrv;
using KeyGuardVisual;
using Xunit;

namespace KeyGuard.Tests.Visual
{
    /// <summary>
    /// Окно инициализации (005), открытое драйвером
    /// </summary>
    public class InitFormTests
    {
        /// <summary>
        /// DrvWindows blocks the UI thread while the form is open, so the form is found with
        /// WaitForm from the test thread.
        /// </summary>
        private static InitForm Open(THostRun ARun, out TUiThread AUi)
        {
            AUi = new TUiThread(() => ARun.Host.DriverClass.DrvWindows(KeyGuardClass.ActionInit));
            return TUiThread.WaitForm<InitForm>();
        }

        private static bool Visible(InitForm AForm, string APanel)
        {
            // Polls the panel's Visible on the form's thread for up to 5 s.
            return System.Threading.SpinWait.SpinUntil(() => TUiThread.On(AForm, () => TUiThread.Field<Panel>(AForm, APanel).Visible), 5000);
        }

        private static void Click(InitForm AForm, string AButton)
        {
            // BeginInvoke does not wait, so a click that opens a modal message box does not block
            // the test thread that must answer it.
            AForm.BeginInvoke(new Action(() => TUiThread.Field<Button>(AForm, AButton).PerformClick()));
        }

        [Fact]
        public void ListsCabinetsWithFirstSelected()
        {
            using (var LRun = new THostRun())
            {
                var LForm = Open(LRun, out var LUi);
                var LCombo = TUiThread.Field<ComboBox>(LForm, "PanelComboBox");
                Assert.Equal(new[] { "Ключница 1", "Ключница 2" }, TUiThread.On(LForm, () => LCombo.Items.Cast<object>().Select(x => LCombo.GetItemText(x)).ToArray()));
                Assert.Equal(0, TUiThread.On(LForm, () => LCombo.SelectedIndex));
                Click(LForm, "CancelButton");
                Assert.True(LUi.Join());
            }
        }

        /// <summary>
        /// Without "licence" the server is off. The form shows a no-connection message, the host
        /// logs code 6 for SDN 110, and the form returns to PreparePanel.
        /// </summary>
        [Fact]
        public void InitWithServerOffShowsNoConnectionAndReturns()
        {
            using (var LRun = new THostRun())
            {
                var LForm = Open(LRun, out var LUi);
                Click(LForm, "InitButton");
                Assert.Equal("Оборудование не на связи. Инициализация прервана.", TUiThread.Answer());
                Assert.True(LRun.WaitFor("SDN=110 код=6 "));
                Assert.Contains("id=3: 110", LRun.Text);
                Assert.True(Visible(LForm, "PreparePanel"));
                Click(LForm, "CancelButton");
                Assert.True(LUi.Join());
            }
        }

        /// <summary>
        /// Each ReceiveNetString("110;x", 5) stands in for one driver answer. A -3 answer sets
        /// NoAnswerTimer to 30000 ms, and 42 moves the bar and label to 42.
        /// </summary>
        [Fact]
        public void ShowsEachAnswerOfTheDriver()
        {
            using (var LRun = new THostRun())
            {
                LRun.Host.Execute("licence");
                var LForm = Open(LRun, out var LUi);
                Click(LForm, "InitButton");
                Assert.True(LRun.WaitFor("id=3: 110"));
                Assert.True(Visible(LForm, "ProgressPanel"));
                var LDriver = LRun.Host.DriverClass;
                LDriver.ReceiveNetString("110;-3", 5);
                Assert.Equal(30000, TUiThread.On(LForm, () => TUiThread.Field<Timer>(LForm, "NoAnswerTimer").Interval));
                LDriver.ReceiveNetString("110;42", 5);
                Assert.Equal(42, TUiThread.On(LForm, () => TUiThread.Field<ProgressBar>(LForm, "ProgressBar").Value));
                Assert.Equal("42%", TUiThread.On(LForm, () => TUiThread.Field<Label>(LForm, "ProgressPercentValue").Text));
                Click(LForm, "InitButton");
                // Answers that show a modal box are posted to the form's thread with BeginInvoke,
                // so this thread is free to press the box's button.
                LForm.BeginInvoke(new Action(() => LDriver.ReceiveNetString("110;100", 5)));
                Assert.Equal("Инициализация успешно завершена", TUiThread.Answer());
                Assert.True(Visible(LForm, "PreparePanel"));
                Click(LForm, "InitButton");
                LForm.BeginInvoke(new Action(() => LDriver.ReceiveNetString("110;-1", 5)));
                Assert.Equal("Ошибка работы с оборудованием. Инициализация прервана.", TUiThread.Answer());
                Click(LForm, "InitButton");
                LForm.BeginInvoke(new Action(() => LDriver.ReceiveNetString("110;True", 5)));
                Assert.StartsWith("Не найдены активные пропуска", TUiThread.Answer());
                Assert.True(LRun.WaitFor("id=4: 110"));
                Assert.True(Visible(LForm, "PreparePanel"));
                Click(LForm, "CancelButton");
                Assert.True(LUi.Join());
            }
        }

        /// <summary>
        /// On Stop, Cancel keeps ProgressPanel and OK aborts. Closing during init asks too: after
        /// Cancel the UI thread is still in DrvWindows, and only OK ends it. One abort comes from
        /// Stop and one from Close, so exactly two "id=4: 110" lines are expected.
        /// </summary>
        [Fact]
        public void StopAndCloseAskBeforeAbort()
        {
            using (var LRun = new THostRun())
            {
                LRun.Host.Execute("licence");
                var LForm = Open(LRun, out var LUi);
                Click(LForm, "InitButton");
                Click(LForm, "StopButton");
                Assert.Equal("Вы уверены, что хотите прервать инициализацию?", TUiThread.Answer("Cancel"));
                Assert.True(Visible(LForm, "ProgressPanel"));
                Click(LForm, "StopButton");
                TUiThread.Answer("OK");
                Assert.True(LRun.WaitFor("id=4: 110"));
                Assert.True(Visible(LForm, "PreparePanel"));
                Click(LForm, "InitButton");
                LForm.BeginInvoke(new Action(LForm.Close));
                TUiThread.Answer("Cancel");
                Assert.False(LUi.Join(500));
                LForm.BeginInvoke(new Action(LForm.Close));
                TUiThread.Answer("OK");
                Assert.True(LUi.Join());
                Assert.Equal(2, LRun.Text.Split('\n').Count(x => x.Contains("id=4: 110")));
            }
        }

        [Fact]
        public void RefusesToOpenWithoutDatabaseCabinetsOrDriver()
        {
            var LTree = Path.GetTempFileName();
            var LText = File.ReadAllText(Path.Combine(THostRun.Samples, "tree.xml"));
            // Cuts out everything from the SDN 110 device up to and including the first
            // "</Device>" of the last closing sequence; 9 is the length of "</Device>".
            File.WriteAllText(LTree, LText.Remove(LText.IndexOf("<Device SDN=\"110\""), LText.LastIndexOf("</Device>\n    </Device>\n  </Device>") - LText.IndexOf("<Device SDN=\"110\"") + 9));
            // Each case breaks one precondition, and LMessages gives the message it should produce
            // at the same index. The precondition is either the database, the cabinets in the
            // tree, or the configured driver.
            var LCases = new[]
            {
                Tuple.Create<string, Action<THostRun>>(null, x => x.Host.Execute("db off")),
                Tuple.Create<string, Action<THostRun>>(LTree, x => { }),
                Tuple.Create<string, Action<THostRun>>(null, x => x.Host.Core.Roots.Clear())
            };
            var LMessages = new[] { "Нет связи с сервером базы данных.", "В конфигурации нет ключниц KeyGuard", "Не сконфигурирован драйвер KeyGuard" };
            for (var i = 0; i < LCases.Length; i++)
                using (var LRun = new THostRun(LCases[i].Item1))
                {
                    LCases[i].Item2(LRun);
                    var LUi = new TUiThread(() => LRun.Host.DriverClass.DrvWindows(KeyGuardClass.ActionInit));
                    // No form opens in these cases. DrvWindows shows a message box instead and
                    // then returns, so the thread must finish.
                    Assert.StartsWith(LMessages[i], TUiThread.Answer());
                    Assert.True(LUi.Join());
                }
        }
    }
}
