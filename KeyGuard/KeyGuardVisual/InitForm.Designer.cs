using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace KeyGuardVisual
{
    partial class InitForm
    {
        IContainer components = null;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        ImageList ImageList;
        Panel PreparePanel;
        Button CancelButton;
        Button InitButton;
        ComboBox PanelComboBox;
        Label PanelLabel;
        Label InfoLabel;
        Panel ProgressPanel;
        Label ProgressNameValue;
        Label ProgressPercentValue;
        Label ProgressPercentText;
        ProgressBar ProgressBar;
        Button FakeInitButton;
        Button StopButton;
        Label ProgressNameText;
        Timer NoAnswerTimer;

        void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InitForm));
            this.ImageList = new System.Windows.Forms.ImageList(this.components);
            this.PreparePanel = new System.Windows.Forms.Panel();
            this.CancelButton = new System.Windows.Forms.Button();
            this.InitButton = new System.Windows.Forms.Button();
            this.PanelComboBox = new System.Windows.Forms.ComboBox();
            this.PanelLabel = new System.Windows.Forms.Label();
            this.InfoLabel = new System.Windows.Forms.Label();
            this.ProgressNameText = new System.Windows.Forms.Label();
            this.StopButton = new System.Windows.Forms.Button();
            this.FakeInitButton = new System.Windows.Forms.Button();
            this.ProgressBar = new System.Windows.Forms.ProgressBar();
            this.ProgressPercentText = new System.Windows.Forms.Label();
            this.ProgressPercentValue = new System.Windows.Forms.Label();
            this.ProgressNameValue = new System.Windows.Forms.Label();
            this.ProgressPanel = new System.Windows.Forms.Panel();
            this.NoAnswerTimer = new System.Windows.Forms.Timer(this.components);
            this.PreparePanel.SuspendLayout();
            this.ProgressPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // ImageList
            // 
            this.ImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ImageList.ImageStream")));
            this.ImageList.TransparentColor = System.Drawing.Color.Black;
            this.ImageList.Images.SetKeyName(0, "1.bmp");
            this.ImageList.Images.SetKeyName(1, "2.bmp");
            // 
            // PreparePanel
            // 
            this.PreparePanel.BackColor = System.Drawing.SystemColors.Control;
            this.PreparePanel.Controls.Add(this.CancelButton);
            this.PreparePanel.Controls.Add(this.InitButton);
            this.PreparePanel.Controls.Add(this.PanelComboBox);
            this.PreparePanel.Controls.Add(this.PanelLabel);
            this.PreparePanel.Controls.Add(this.InfoLabel);
            this.PreparePanel.Location = new System.Drawing.Point(0, 0);
            this.PreparePanel.Name = "PreparePanel";
            this.PreparePanel.Size = new System.Drawing.Size(467, 152);
            this.PreparePanel.TabIndex = 5;
            // 
            // CancelButton
            // 
            this.CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.CancelButton.ImageIndex = 1;
            this.CancelButton.ImageList = this.ImageList;
            this.CancelButton.Location = new System.Drawing.Point(238, 110);
            this.CancelButton.Name = "CancelButton";
            this.CancelButton.Size = new System.Drawing.Size(136, 26);
            this.CancelButton.TabIndex = 3;
            this.CancelButton.Text = "Отмена";
            this.CancelButton.UseVisualStyleBackColor = true;
            // 
            // InitButton
            // 
            this.InitButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.InitButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.InitButton.ImageIndex = 0;
            this.InitButton.ImageList = this.ImageList;
            this.InitButton.Location = new System.Drawing.Point(86, 110);
            this.InitButton.Name = "InitButton";
            this.InitButton.Size = new System.Drawing.Size(136, 26);
            this.InitButton.TabIndex = 2;
            this.InitButton.Text = "Инициализация";
            this.InitButton.UseVisualStyleBackColor = true;
            this.InitButton.Click += new System.EventHandler(this.InitButton_Click);
            // 
            // PanelComboBox
            // 
            this.PanelComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.PanelComboBox.FormattingEnabled = true;
            this.PanelComboBox.Location = new System.Drawing.Point(157, 68);
            this.PanelComboBox.Name = "PanelComboBox";
            this.PanelComboBox.Size = new System.Drawing.Size(281, 21);
            this.PanelComboBox.TabIndex = 1;
            // 
            // PanelLabel
            // 
            this.PanelLabel.AutoSize = true;
            this.PanelLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.PanelLabel.Location = new System.Drawing.Point(23, 72);
            this.PanelLabel.Name = "PanelLabel";
            this.PanelLabel.Size = new System.Drawing.Size(128, 13);
            this.PanelLabel.TabIndex = 14;
            this.PanelLabel.Text = "Ключница KeyGuard:";
            // 
            // InfoLabel
            // 
            this.InfoLabel.Location = new System.Drawing.Point(23, 18);
            this.InfoLabel.Name = "InfoLabel";
            this.InfoLabel.Size = new System.Drawing.Size(420, 46);
            this.InfoLabel.TabIndex = 13;
            this.InfoLabel.Text = "Для полной инициализации с записью всех персон и ассоциированных им ключей выбери" +
    "те необходимую ключницу и нажмите кнопку \"Инициализация\".";
            // 
            // ProgressNameText
            // 
            this.ProgressNameText.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.ProgressNameText.AutoEllipsis = true;
            this.ProgressNameText.AutoSize = true;
            this.ProgressNameText.BackColor = System.Drawing.Color.Transparent;
            this.ProgressNameText.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ProgressNameText.Location = new System.Drawing.Point(23, 18);
            this.ProgressNameText.Name = "ProgressNameText";
            this.ProgressNameText.Size = new System.Drawing.Size(144, 13);
            this.ProgressNameText.TabIndex = 14;
            this.ProgressNameText.Text = "Инициализация ключницы:";
            // 
            // StopButton
            // 
            this.StopButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.StopButton.ImageIndex = 1;
            this.StopButton.ImageList = this.ImageList;
            this.StopButton.Location = new System.Drawing.Point(238, 110);
            this.StopButton.Name = "StopButton";
            this.StopButton.Size = new System.Drawing.Size(136, 26);
            this.StopButton.TabIndex = 4;
            this.StopButton.Text = "Прервать";
            this.StopButton.UseVisualStyleBackColor = true;
            this.StopButton.Click += new System.EventHandler(this.StopButton_Click);
            // 
            // FakeInitButton
            // 
            this.FakeInitButton.Enabled = false;
            this.FakeInitButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.FakeInitButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.FakeInitButton.ImageKey = "1.bmp";
            this.FakeInitButton.ImageList = this.ImageList;
            this.FakeInitButton.Location = new System.Drawing.Point(86, 110);
            this.FakeInitButton.Name = "FakeInitButton";
            this.FakeInitButton.Size = new System.Drawing.Size(136, 26);
            this.FakeInitButton.TabIndex = 16;
            this.FakeInitButton.Text = "Инициализация";
            this.FakeInitButton.UseVisualStyleBackColor = true;
            // 
            // ProgressBar
            // 
            this.ProgressBar.Location = new System.Drawing.Point(26, 68);
            this.ProgressBar.Name = "ProgressBar";
            this.ProgressBar.Size = new System.Drawing.Size(412, 23);
            this.ProgressBar.Step = 1;
            this.ProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.ProgressBar.TabIndex = 17;
            // 
            // ProgressPercentText
            // 
            this.ProgressPercentText.AutoSize = true;
            this.ProgressPercentText.Location = new System.Drawing.Point(23, 43);
            this.ProgressPercentText.Name = "ProgressPercentText";
            this.ProgressPercentText.Size = new System.Drawing.Size(124, 13);
            this.ProgressPercentText.TabIndex = 18;
            this.ProgressPercentText.Text = "Прогресс выполнения:";
            // 
            // ProgressPercentValue
            // 
            this.ProgressPercentValue.AutoSize = true;
            this.ProgressPercentValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ProgressPercentValue.Location = new System.Drawing.Point(146, 43);
            this.ProgressPercentValue.Name = "ProgressPercentValue";
            this.ProgressPercentValue.Size = new System.Drawing.Size(30, 13);
            this.ProgressPercentValue.TabIndex = 19;
            this.ProgressPercentValue.Text = "82%";
            // 
            // ProgressNameValue
            // 
            this.ProgressNameValue.AutoEllipsis = true;
            this.ProgressNameValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ProgressNameValue.Location = new System.Drawing.Point(167, 18);
            this.ProgressNameValue.Name = "ProgressNameValue";
            this.ProgressNameValue.Size = new System.Drawing.Size(268, 13);
            this.ProgressNameValue.TabIndex = 20;
            // 
            // ProgressPanel
            // 
            this.ProgressPanel.BackColor = System.Drawing.SystemColors.Control;
            this.ProgressPanel.Controls.Add(this.ProgressNameValue);
            this.ProgressPanel.Controls.Add(this.ProgressPercentValue);
            this.ProgressPanel.Controls.Add(this.ProgressPercentText);
            this.ProgressPanel.Controls.Add(this.ProgressBar);
            this.ProgressPanel.Controls.Add(this.FakeInitButton);
            this.ProgressPanel.Controls.Add(this.StopButton);
            this.ProgressPanel.Controls.Add(this.ProgressNameText);
            this.ProgressPanel.Location = new System.Drawing.Point(0, 0);
            this.ProgressPanel.Name = "ProgressPanel";
            this.ProgressPanel.Size = new System.Drawing.Size(467, 152);
            this.ProgressPanel.TabIndex = 9;
            // 
            // NoAnswerTimer
            // 
            this.NoAnswerTimer.Interval = 30000;
            this.NoAnswerTimer.Tick += new System.EventHandler(this.NoAnswerTimer_Tick);
            // 
            // InitForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(467, 152);
            this.Controls.Add(this.PreparePanel);
            this.Controls.Add(this.ProgressPanel);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InitForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Инициализация ключниц KeyGuard";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.InitForm_FormClosing);
            this.PreparePanel.ResumeLayout(false);
            this.PreparePanel.PerformLayout();
            this.ProgressPanel.ResumeLayout(false);
            this.ProgressPanel.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
