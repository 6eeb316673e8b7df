namespace DriverConfig
{
    partial class ConfigForm
    {
        /// <summary>
        /// Обязательная переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором форм Windows

        /// <summary>
        /// Требуемый метод для поддержки конструктора — не изменяйте
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.MainSplit = new System.Windows.Forms.SplitContainer();
            this.TreeView = new DriverConfig.TTreeViewEx();
            this.TreeMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.TreeImageList = new System.Windows.Forms.ImageList(this.components);
            this.RightSplit = new System.Windows.Forms.SplitContainer();
            this.PropertyGrid = new DriverConfig.TPropertyGridEx();
            this.RightTabs = new System.Windows.Forms.TabControl();
            this.ChildsTabPage = new System.Windows.Forms.TabPage();
            this.ChildListView = new DriverConfig.TListViewEx();
            this.ChildNameColumn = new System.Windows.Forms.ColumnHeader();
            this.ChildAddrColumn = new System.Windows.Forms.ColumnHeader();
            this.ChildTypeColumn = new System.Windows.Forms.ColumnHeader();
            this.GroupTabPage = new System.Windows.Forms.TabPage();
            this.GroupLayout = new System.Windows.Forms.TableLayoutPanel();
            this.GroupAvailableLabel = new System.Windows.Forms.Label();
            this.GroupSelectedLabel = new System.Windows.Forms.Label();
            this.GroupAvailableListBox = new System.Windows.Forms.ListBox();
            this.GroupButtonsPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.GroupAddButton = new System.Windows.Forms.Button();
            this.GroupRemoveButton = new System.Windows.Forms.Button();
            this.GroupSelectedListBox = new System.Windows.Forms.ListBox();
            this.BottomPanel = new System.Windows.Forms.Panel();
            this.ImportLink = new System.Windows.Forms.LinkLabel();
            this.ExportLink = new System.Windows.Forms.LinkLabel();
            this.ImportClearLink = new System.Windows.Forms.LinkLabel();
            this.ProgressBar = new System.Windows.Forms.ProgressBar();
            this.ButtonOK = new System.Windows.Forms.Button();
            this.ButtonCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.MainSplit)).BeginInit();
            this.MainSplit.Panel1.SuspendLayout();
            this.MainSplit.Panel2.SuspendLayout();
            this.MainSplit.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.RightSplit)).BeginInit();
            this.RightSplit.Panel1.SuspendLayout();
            this.RightSplit.Panel2.SuspendLayout();
            this.RightSplit.SuspendLayout();
            this.RightTabs.SuspendLayout();
            this.ChildsTabPage.SuspendLayout();
            this.GroupTabPage.SuspendLayout();
            this.GroupLayout.SuspendLayout();
            this.GroupButtonsPanel.SuspendLayout();
            this.BottomPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // MainSplit
            // 
            this.MainSplit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MainSplit.Location = new System.Drawing.Point(0, 0);
            this.MainSplit.Name = "MainSplit";
            this.MainSplit.Panel1.Controls.Add(this.TreeView);
            this.MainSplit.Panel2.Controls.Add(this.RightSplit);
            this.MainSplit.Size = new System.Drawing.Size(884, 521);
            this.MainSplit.SplitterDistance = 320;
            this.MainSplit.TabIndex = 0;
            // 
            // TreeView
            // 
            this.TreeView.ContextMenuStrip = this.TreeMenu;
            this.TreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TreeView.HideSelection = false;
            this.TreeView.ImageList = this.TreeImageList;
            this.TreeView.Location = new System.Drawing.Point(0, 0);
            this.TreeView.Name = "TreeView";
            this.TreeView.Size = new System.Drawing.Size(320, 521);
            this.TreeView.TabIndex = 0;
            this.TreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.TreeView_AfterSelect);
            // 
            // TreeMenu
            // 
            this.TreeMenu.Name = "TreeMenu";
            this.TreeMenu.Size = new System.Drawing.Size(61, 4);
            this.TreeMenu.Opening += new System.ComponentModel.CancelEventHandler(this.TreeMenu_Opening);
            // 
            // TreeImageList
            // 
            this.TreeImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.TreeImageList.ImageSize = new System.Drawing.Size(16, 16);
            this.TreeImageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // RightSplit
            // 
            this.RightSplit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.RightSplit.Location = new System.Drawing.Point(0, 0);
            this.RightSplit.Name = "RightSplit";
            this.RightSplit.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.RightSplit.Panel1.Controls.Add(this.PropertyGrid);
            this.RightSplit.Panel2.Controls.Add(this.RightTabs);
            this.RightSplit.Size = new System.Drawing.Size(560, 521);
            this.RightSplit.SplitterDistance = 260;
            this.RightSplit.TabIndex = 0;
            // 
            // PropertyGrid
            // 
            this.PropertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PropertyGrid.Location = new System.Drawing.Point(0, 0);
            this.PropertyGrid.Name = "PropertyGrid";
            this.PropertyGrid.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            this.PropertyGrid.Size = new System.Drawing.Size(560, 260);
            this.PropertyGrid.TabIndex = 0;
            this.PropertyGrid.ToolbarVisible = false;
            // 
            // RightTabs
            // 
            this.RightTabs.Controls.Add(this.ChildsTabPage);
            this.RightTabs.Controls.Add(this.GroupTabPage);
            this.RightTabs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.RightTabs.Location = new System.Drawing.Point(0, 0);
            this.RightTabs.Name = "RightTabs";
            this.RightTabs.SelectedIndex = 0;
            this.RightTabs.Size = new System.Drawing.Size(560, 257);
            this.RightTabs.TabIndex = 0;
            // 
            // ChildsTabPage
            // 
            this.ChildsTabPage.Controls.Add(this.ChildListView);
            this.ChildsTabPage.Location = new System.Drawing.Point(4, 22);
            this.ChildsTabPage.Name = "ChildsTabPage";
            this.ChildsTabPage.Size = new System.Drawing.Size(552, 231);
            this.ChildsTabPage.TabIndex = 0;
            this.ChildsTabPage.Text = "Дочерние устройства";
            this.ChildsTabPage.UseVisualStyleBackColor = true;
            // 
            // ChildListView
            // 
            this.ChildListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.ChildNameColumn,
            this.ChildAddrColumn,
            this.ChildTypeColumn});
            this.ChildListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ChildListView.FullRowSelect = true;
            this.ChildListView.HideSelection = false;
            this.ChildListView.Location = new System.Drawing.Point(0, 0);
            this.ChildListView.MultiSelect = false;
            this.ChildListView.Name = "ChildListView";
            this.ChildListView.Size = new System.Drawing.Size(552, 231);
            this.ChildListView.SmallImageList = this.TreeImageList;
            this.ChildListView.TabIndex = 0;
            this.ChildListView.UseCompatibleStateImageBehavior = false;
            this.ChildListView.View = System.Windows.Forms.View.Details;
            // 
            // ChildNameColumn
            // 
            this.ChildNameColumn.Text = "Название";
            this.ChildNameColumn.Width = 300;
            // 
            // ChildAddrColumn
            // 
            this.ChildAddrColumn.Text = "Адрес";
            this.ChildAddrColumn.Width = 80;
            // 
            // ChildTypeColumn
            // 
            this.ChildTypeColumn.Text = "Тип";
            this.ChildTypeColumn.Width = 80;
            // 
            // GroupTabPage
            // 
            this.GroupTabPage.Controls.Add(this.GroupLayout);
            this.GroupTabPage.Location = new System.Drawing.Point(4, 22);
            this.GroupTabPage.Name = "GroupTabPage";
            this.GroupTabPage.Size = new System.Drawing.Size(552, 231);
            this.GroupTabPage.TabIndex = 1;
            this.GroupTabPage.Text = "Группа";
            this.GroupTabPage.UseVisualStyleBackColor = true;
            // 
            // GroupLayout
            // 
            this.GroupLayout.ColumnCount = 3;
            this.GroupLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.GroupLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.GroupLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.GroupLayout.Controls.Add(this.GroupAvailableLabel, 0, 0);
            this.GroupLayout.Controls.Add(this.GroupSelectedLabel, 2, 0);
            this.GroupLayout.Controls.Add(this.GroupAvailableListBox, 0, 1);
            this.GroupLayout.Controls.Add(this.GroupButtonsPanel, 1, 1);
            this.GroupLayout.Controls.Add(this.GroupSelectedListBox, 2, 1);
            this.GroupLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GroupLayout.Location = new System.Drawing.Point(0, 0);
            this.GroupLayout.Name = "GroupLayout";
            this.GroupLayout.RowCount = 2;
            this.GroupLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.GroupLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.GroupLayout.Size = new System.Drawing.Size(552, 231);
            this.GroupLayout.TabIndex = 0;
            // 
            // GroupAvailableLabel
            // 
            this.GroupAvailableLabel.AutoSize = true;
            this.GroupAvailableLabel.Name = "GroupAvailableLabel";
            this.GroupAvailableLabel.Text = "Доступные устройства";
            // 
            // GroupSelectedLabel
            // 
            this.GroupSelectedLabel.AutoSize = true;
            this.GroupSelectedLabel.Name = "GroupSelectedLabel";
            this.GroupSelectedLabel.Text = "Устройства в группе";
            // 
            // GroupAvailableListBox
            // 
            this.GroupAvailableListBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GroupAvailableListBox.IntegralHeight = false;
            this.GroupAvailableListBox.Name = "GroupAvailableListBox";
            this.GroupAvailableListBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.GroupAvailableListBox.TabIndex = 0;
            // 
            // GroupButtonsPanel
            // 
            this.GroupButtonsPanel.Controls.Add(this.GroupAddButton);
            this.GroupButtonsPanel.Controls.Add(this.GroupRemoveButton);
            this.GroupButtonsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GroupButtonsPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.GroupButtonsPanel.Name = "GroupButtonsPanel";
            this.GroupButtonsPanel.TabIndex = 1;
            // 
            // GroupAddButton
            // 
            this.GroupAddButton.Name = "GroupAddButton";
            this.GroupAddButton.Size = new System.Drawing.Size(40, 25);
            this.GroupAddButton.TabIndex = 0;
            this.GroupAddButton.Text = ">";
            this.GroupAddButton.UseVisualStyleBackColor = true;
            this.GroupAddButton.Click += new System.EventHandler(this.GroupAddButton_Click);
            // 
            // GroupRemoveButton
            // 
            this.GroupRemoveButton.Name = "GroupRemoveButton";
            this.GroupRemoveButton.Size = new System.Drawing.Size(40, 25);
            this.GroupRemoveButton.TabIndex = 1;
            this.GroupRemoveButton.Text = "<";
            this.GroupRemoveButton.UseVisualStyleBackColor = true;
            this.GroupRemoveButton.Click += new System.EventHandler(this.GroupRemoveButton_Click);
            // 
            // GroupSelectedListBox
            // 
            this.GroupSelectedListBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GroupSelectedListBox.IntegralHeight = false;
            this.GroupSelectedListBox.Name = "GroupSelectedListBox";
            this.GroupSelectedListBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.GroupSelectedListBox.TabIndex = 2;
            // 
            // BottomPanel
            // 
            this.BottomPanel.Controls.Add(this.ImportLink);
            this.BottomPanel.Controls.Add(this.ExportLink);
            this.BottomPanel.Controls.Add(this.ImportClearLink);
            this.BottomPanel.Controls.Add(this.ProgressBar);
            this.BottomPanel.Controls.Add(this.ButtonOK);
            this.BottomPanel.Controls.Add(this.ButtonCancel);
            this.BottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.BottomPanel.Location = new System.Drawing.Point(0, 521);
            this.BottomPanel.Name = "BottomPanel";
            this.BottomPanel.Size = new System.Drawing.Size(884, 40);
            this.BottomPanel.TabIndex = 1;
            // 
            // ImportLink
            // 
            this.ImportLink.AutoSize = true;
            this.ImportLink.Location = new System.Drawing.Point(12, 13);
            this.ImportLink.Name = "ImportLink";
            this.ImportLink.TabIndex = 0;
            this.ImportLink.TabStop = true;
            this.ImportLink.Text = "Импорт";
            this.ImportLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ImportLink_LinkClicked);
            // 
            // ExportLink
            // 
            this.ExportLink.AutoSize = true;
            this.ExportLink.Location = new System.Drawing.Point(70, 13);
            this.ExportLink.Name = "ExportLink";
            this.ExportLink.TabIndex = 0;
            this.ExportLink.TabStop = true;
            this.ExportLink.Text = "Экспорт";
            this.ExportLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ExportLink_LinkClicked);
            // 
            // ImportClearLink
            // 
            this.ImportClearLink.AutoSize = true;
            this.ImportClearLink.Location = new System.Drawing.Point(135, 13);
            this.ImportClearLink.Name = "ImportClearLink";
            this.ImportClearLink.TabIndex = 0;
            this.ImportClearLink.TabStop = true;
            this.ImportClearLink.Text = "Очистить конфигурацию";
            this.ImportClearLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ImportClearLink_LinkClicked);
            // 
            // ProgressBar
            // 
            this.ProgressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.ProgressBar.Location = new System.Drawing.Point(300, 10);
            this.ProgressBar.Name = "ProgressBar";
            this.ProgressBar.Size = new System.Drawing.Size(380, 20);
            this.ProgressBar.TabIndex = 1;
            this.ProgressBar.Visible = false;
            // 
            // ButtonOK
            // 
            this.ButtonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ButtonOK.Location = new System.Drawing.Point(696, 8);
            this.ButtonOK.Name = "ButtonOK";
            this.ButtonOK.Size = new System.Drawing.Size(85, 25);
            this.ButtonOK.TabIndex = 2;
            this.ButtonOK.Text = "ОК";
            this.ButtonOK.UseVisualStyleBackColor = true;
            this.ButtonOK.Click += new System.EventHandler(this.ButtonOK_Click);
            // 
            // ButtonCancel
            // 
            this.ButtonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.ButtonCancel.Location = new System.Drawing.Point(787, 8);
            this.ButtonCancel.Name = "ButtonCancel";
            this.ButtonCancel.Size = new System.Drawing.Size(85, 25);
            this.ButtonCancel.TabIndex = 3;
            this.ButtonCancel.Text = "Отмена";
            this.ButtonCancel.UseVisualStyleBackColor = true;
            // 
            // ConfigForm
            // 
            this.AcceptButton = this.ButtonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.ButtonCancel;
            this.ClientSize = new System.Drawing.Size(884, 561);
            this.Controls.Add(this.MainSplit);
            this.Controls.Add(this.BottomPanel);
            this.MinimumSize = new System.Drawing.Size(640, 400);
            this.Name = "ConfigForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Конфигурация драйвера";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ConfigForm_FormClosed);
            this.MainSplit.Panel1.ResumeLayout(false);
            this.MainSplit.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.MainSplit)).EndInit();
            this.MainSplit.ResumeLayout(false);
            this.RightSplit.Panel1.ResumeLayout(false);
            this.RightSplit.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.RightSplit)).EndInit();
            this.RightSplit.ResumeLayout(false);
            this.RightTabs.ResumeLayout(false);
            this.ChildsTabPage.ResumeLayout(false);
            this.GroupTabPage.ResumeLayout(false);
            this.GroupLayout.ResumeLayout(false);
            this.GroupLayout.PerformLayout();
            this.GroupButtonsPanel.ResumeLayout(false);
            this.BottomPanel.ResumeLayout(false);
            this.BottomPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        internal System.Windows.Forms.SplitContainer MainSplit;
        internal TTreeViewEx TreeView;
        internal System.Windows.Forms.ContextMenuStrip TreeMenu;
        internal System.Windows.Forms.ImageList TreeImageList;
        internal System.Windows.Forms.SplitContainer RightSplit;
        internal TPropertyGridEx PropertyGrid;
        internal System.Windows.Forms.TabControl RightTabs;
        internal System.Windows.Forms.TabPage ChildsTabPage;
        internal TListViewEx ChildListView;
        internal System.Windows.Forms.ColumnHeader ChildNameColumn;
        internal System.Windows.Forms.ColumnHeader ChildAddrColumn;
        internal System.Windows.Forms.ColumnHeader ChildTypeColumn;
        internal System.Windows.Forms.TabPage GroupTabPage;
        internal System.Windows.Forms.TableLayoutPanel GroupLayout;
        internal System.Windows.Forms.Label GroupAvailableLabel;
        internal System.Windows.Forms.Label GroupSelectedLabel;
        internal System.Windows.Forms.ListBox GroupAvailableListBox;
        internal System.Windows.Forms.FlowLayoutPanel GroupButtonsPanel;
        internal System.Windows.Forms.Button GroupAddButton;
        internal System.Windows.Forms.Button GroupRemoveButton;
        internal System.Windows.Forms.ListBox GroupSelectedListBox;
        internal System.Windows.Forms.Panel BottomPanel;
        internal System.Windows.Forms.LinkLabel ImportLink;
        internal System.Windows.Forms.LinkLabel ExportLink;
        internal System.Windows.Forms.LinkLabel ImportClearLink;
        internal System.Windows.Forms.ProgressBar ProgressBar;
        internal System.Windows.Forms.Button ButtonOK;
        internal System.Windows.Forms.Button ButtonCancel;
    }
}
