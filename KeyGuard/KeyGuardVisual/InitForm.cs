/*
 * Dialog that lets the user pick a KeyGuard panel from the driver's configuration, asks the core's
 * network manager to initialize it, and shows progress until it succeeds, fails, is stopped or
 * times out. The constructor fills the combo box and closes the form when there is no database
 * connection or no panel. StartInit and Stop send message 267 with code 3 or 4 and the panel's SDN
 * as text. SetProgress parses progress strings and updates the controls through Invoke.
 * IsInitialize is set only by SetVisual and decides whether stopping or closing needs
 * confirmation, while NoAnswerTimer resets the view when no answer arrives in time.
 */
using System;
using System.Windows.Forms;
using TelnoLio.Bastion.IKDv2;

namespace KeyGuardVisual
{
    public sealed partial class InitForm : Form
    {
        #region Поля
        /// <summary>
        /// Provides the DBManager checked at construction and the NetManager used to send commands.
        /// </summary>
        readonly Jaldevan.Bastion.Com.IBCore FCore;
        /// <summary>
        /// Driver whose second child holds the panels and whose Socket is the target of every
        /// command.
        /// </summary>
        readonly Jaldevan.Bastion.Com.IBSubDevice FDrv;
        /// <summary>
        /// True from SetVisual(true) until SetVisual(false); while false, StopInit does nothing and
        /// returns true.
        /// </summary>
        bool IsInitialize;
        #endregion

        #region Конструкторы и деструкторы
        public InitForm(Jaldevan.Bastion.Com.IBCore ACore, Jaldevan.Bastion.Com.IBSubDevice ADrv)
        {
            InitializeComponent();

            FCore = ACore;
            FDrv = ADrv;

            // Each failed check below shows a warning, calls Close and returns without filling the
            // combo box.
            if (!ACore.DBManager.IsDBConnected)
            {
                MessageBox.Show("Нет связи с сервером базы данных.", "Инициализация", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                Close();
                return;
            }

            if (ADrv != null)
            {
                IBUnknownList DrvList = ADrv.Childs;
                if (DrvList.Count > 1)
                {
                    // Panels are the children of the driver's second child, which is why Count
                    // must exceed 1 before index 1 is read.
                    IBUnknownList PanelList = (DrvList[1] as Jaldevan.Bastion.Com.IBSubDevice).Childs;
                    if (PanelList.Count == 0)
                    {
                        MessageBox.Show("В конфигурации нет ключниц KeyGuard. Повторите конфигурирование драйвера.", "Инициализация", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        Close();
                        return;
                    }

                    for (int i = 0; i < PanelList.Count; i++)
                    {
                        // Anonymous items are read back through dynamic, Text for the progress
                        // label and Value converted to int in StartInit and Stop.
                        PanelComboBox.Items.Add(new { Text = (PanelList[i] as Jaldevan.Bastion.Com.IBSubDevice).Name, Value = (PanelList[i] as Jaldevan.Bastion.Com.IBSubDevice).SDN });
                    }

                    PanelComboBox.DisplayMember = "Text";
                    PanelComboBox.ValueMember = "Value";
                    // The list is known to be non-empty here, so selecting index 0 leaves
                    // SelectedItem non-null for StartInit.
                    PanelComboBox.SelectedIndex = 0;
                }
                else
                {
                    MessageBox.Show("В конфигурации нет ключниц KeyGuard. Повторите конфигурирование драйвера.", "Инициализация", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    Close();
                    return;
                }
            }
            else
            {
                MessageBox.Show("Не сконфигурирован драйвер KeyGuard. Повторите конфигурирование драйвера.", "Инициализация", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                Close();
                return;
            }
        }
        #endregion

        #region Методы
        void InitButton_Click(object sender, EventArgs e)
        {
            StartInit();
        }

        void StopButton_Click(object sender, EventArgs e)
        {
            StopInit();
        }

        void InitForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing is cancelled only when a run is active and the user declines the stop
            // confirmation.
            e.Cancel = !StopInit();
        }

        void StartInit()
        {
            int PanelSDN = ((dynamic)PanelComboBox.SelectedItem).Value;
            FCore.NetManager.SendMessage(PanelSDN.ToString(), FDrv.Socket, 267, 3);
            // The short 7000 ms wait covers the first reply; a sync code later lengthens it to
            // 30000 ms.
            NoAnswerTimer.Interval = CONST.NoAnswerTimerInitInterval;
            SetVisual(true);
        }

        void Stop()
        {
            // The view is reset before code 4 is sent, so IsInitialize is already false
            // afterwards.
            SetVisual(false);
            int PanelSDN = ((dynamic)PanelComboBox.SelectedItem).Value;
            FCore.NetManager.SendMessage(PanelSDN.ToString(), FDrv.Socket, 267, 4);
        }

        /// <summary>
        /// Returns false only when a run is active, ANoData is false and the user cancels the
        /// question; ANoData true stops without asking.
        /// </summary>
        bool StopInit(bool ANoData = false)
        {
            bool Result = true;
            if (IsInitialize)
            {
                if (!ANoData)
                {
                    if (MessageBox.Show("Вы уверены, что хотите прервать инициализацию?", "Инициализация", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK) Stop();
                    else Result = false;
                }
                else if (ANoData == true) Stop();
            }
            return Result;
        }

        public void SetProgress(string AStr)
        {
            // Any string containing "true", in any case, means no active passes were found, and
            // the run is stopped without a question.
            if (AStr.ToLower().Contains("true"))
            {
                MessageBox.Show("Не найдены активные пропуска с уровнем доступа, содержащие в себе ключи инициализируемой ключницы.", "Инициализация", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                StopInit(true);
                return;
            }
            else
            {
                // The second semicolon-separated field is the code, so "5;42" gives 42; this parse
                // sits outside the try block.
                Int16 Progress = Int16.Parse(AStr.Split(';')[1]);
                try
                {
                    // Codes -2 and -1 stop the timer, report the failure and return to the
                    // selection panel.
                    if (Progress == CONST.ProgressFail_DeviceNoAnswer)
                    {
                        NoAnswerTimer.Enabled = false;
                        this.Invoke(new Action(() => { ShowMessage("Оборудование не на связи. Инициализация прервана.", MessageBoxIcon.Exclamation); }));
                        SetVisual(false);
                        return;
                    }
                    else if (Progress == CONST.ProgressFail_DeviceCommunicationError)
                    {
                        NoAnswerTimer.Enabled = false;
                        this.Invoke(new Action(() => { ShowMessage("Ошибка работы с оборудованием. Инициализация прервана.", MessageBoxIcon.Exclamation); }));
                        SetVisual(false);
                        return;
                    }
                    else if (Progress == CONST.ProgressStateSync)
                    {
                        // Disabling and re-enabling restarts the countdown with the longer
                        // interval; the code then continues to the checks below.
                        NoAnswerTimer.Enabled = false;
                        NoAnswerTimer.Interval = CONST.NoAnswerTimerSyncInterval;
                        NoAnswerTimer.Enabled = true;
                    }
                    // Any value of 100 or more ends the run successfully and resets the view.
                    if (Progress >= CONST.ProgressSuccessEnd)
                    {
                        this.Invoke(new Action(() => { ShowMessage("Инициализация успешно завершена", MessageBoxIcon.Information); }));
                        SetVisual(false);
                        return;
                    }
                    else
                    {
                        // Ordinary percentages do not restart NoAnswerTimer, so its countdown
                        // keeps running from the last start or sync code.
                        this.Invoke(new Action(() => { ProgressBar.Value = Progress; }));
                        this.Invoke(new Action(() => { ProgressPercentValue.Text = Progress + "%"; }));
                        Application.DoEvents();
                    }
                }
                catch
                {
                }
            }
        }

        void ShowMessage(string AText, MessageBoxIcon AIcon)
        {
            MessageBox.Show(AText, "Инициализация", MessageBoxButtons.OK, AIcon);
        }

        /// <summary>
        /// Swaps the two overlapping panels, switches the timer to match, and resets the bar to 0
        /// and the text to "0%" in both directions.
        /// </summary>
        void SetVisual(bool AInitInProgress)
        {
            IsInitialize = AInitInProgress;
            try
            {
                if (AInitInProgress)
                {
                    NoAnswerTimer.Enabled = true;
                    this.Invoke(new Action(() => { PreparePanel.Visible = false; }));
                    this.Invoke(new Action(() => { ProgressPanel.Visible = true; }));
                    this.Invoke(new Action(() => { ProgressNameValue.Text = ((dynamic)PanelComboBox.SelectedItem).Text; }));
                }
                else
                {
                    NoAnswerTimer.Enabled = false;
                    this.Invoke(new Action(() => { PreparePanel.Visible = true; }));
                    this.Invoke(new Action(() => { ProgressPanel.Visible = false; }));
                    this.Invoke(new Action(() => { ProgressNameValue.Text = ""; }));
                }
                this.Invoke(new Action(() => { ProgressBar.Value = 0; }));
                this.Invoke(new Action(() => { ProgressPercentValue.Text = "0%"; }));
                Application.DoEvents();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Fires once a full interval passes without a reset; it only resets the view and does not
        /// send the stop code.
        /// </summary>
        void NoAnswerTimer_Tick(object sender, EventArgs e)
        {
            SetVisual(false);
            ShowMessage("Нет ответа от сервера оборудования", MessageBoxIcon.Exclamation);
        }
        #endregion
    }
}
