namespace DRADELIN.Spec
{
    partial class frmEditSpec
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.ctrlHeader = new DRADELIN.Controls.ctrlHeaderPanel();
            this.pnlMain = new System.Windows.Forms.Panel();
            this.btnClear = new DRADELIN.Controls.XButton();
            this.ddlCustomBodyType = new System.Windows.Forms.ComboBox();
            this.ddlCustomPrivod = new System.Windows.Forms.ComboBox();
            this.label11 = new System.Windows.Forms.Label();
            this.txtFrendlyName = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.ddlComplectations = new System.Windows.Forms.ComboBox();
            this.label9 = new System.Windows.Forms.Label();
            this.txtColor = new System.Windows.Forms.TextBox();
            this.infoEngine = new DRADELIN.Controls.ctrlInfoPanel();
            this.infoBody = new DRADELIN.Controls.ctrlInfoPanel();
            this.infoPrivod = new DRADELIN.Controls.ctrlInfoPanel();
            this.infoGeneration = new DRADELIN.Controls.ctrlInfoPanel();
            this.btnSave = new DRADELIN.Controls.XButton();
            this.btnLoadFromAct = new DRADELIN.Controls.XButton();
            this.label8 = new System.Windows.Forms.Label();
            this.ddlModifications = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.ddlPowerLSs = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.ddlV3s = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.ddlTransmissions = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.ddlEngines = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.ddlYears = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.ddlModels = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.ddlBrands = new System.Windows.Forms.ComboBox();
            this.btnClose = new DRADELIN.Controls.XButton();
            this.pnlMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // ctrlHeader
            // 
            this.ctrlHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.ctrlHeader.Location = new System.Drawing.Point(0, 0);
            this.ctrlHeader.Name = "ctrlHeader";
            this.ctrlHeader.ShowBlurButton = false;
            this.ctrlHeader.Size = new System.Drawing.Size(776, 34);
            this.ctrlHeader.TabIndex = 0;
            this.ctrlHeader.ViewCloseButton = true;
            this.ctrlHeader.ViewTurnButton = true;
            // 
            // pnlMain
            // 
            this.pnlMain.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlMain.Controls.Add(this.btnClear);
            this.pnlMain.Controls.Add(this.ddlCustomBodyType);
            this.pnlMain.Controls.Add(this.ddlCustomPrivod);
            this.pnlMain.Controls.Add(this.label11);
            this.pnlMain.Controls.Add(this.txtFrendlyName);
            this.pnlMain.Controls.Add(this.label10);
            this.pnlMain.Controls.Add(this.ddlComplectations);
            this.pnlMain.Controls.Add(this.label9);
            this.pnlMain.Controls.Add(this.txtColor);
            this.pnlMain.Controls.Add(this.infoEngine);
            this.pnlMain.Controls.Add(this.infoBody);
            this.pnlMain.Controls.Add(this.infoPrivod);
            this.pnlMain.Controls.Add(this.infoGeneration);
            this.pnlMain.Controls.Add(this.btnSave);
            this.pnlMain.Controls.Add(this.btnLoadFromAct);
            this.pnlMain.Controls.Add(this.label8);
            this.pnlMain.Controls.Add(this.ddlModifications);
            this.pnlMain.Controls.Add(this.label7);
            this.pnlMain.Controls.Add(this.ddlPowerLSs);
            this.pnlMain.Controls.Add(this.label6);
            this.pnlMain.Controls.Add(this.ddlV3s);
            this.pnlMain.Controls.Add(this.label5);
            this.pnlMain.Controls.Add(this.ddlTransmissions);
            this.pnlMain.Controls.Add(this.label4);
            this.pnlMain.Controls.Add(this.ddlEngines);
            this.pnlMain.Controls.Add(this.label3);
            this.pnlMain.Controls.Add(this.ddlYears);
            this.pnlMain.Controls.Add(this.label2);
            this.pnlMain.Controls.Add(this.ddlModels);
            this.pnlMain.Controls.Add(this.label1);
            this.pnlMain.Controls.Add(this.ddlBrands);
            this.pnlMain.Controls.Add(this.btnClose);
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Location = new System.Drawing.Point(0, 34);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new System.Drawing.Size(776, 441);
            this.pnlMain.TabIndex = 1;
            // 
            // btnClear
            // 
            this.btnClear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnClear.BackColor = System.Drawing.Color.FromArgb(255, 182, 16);
            this.btnClear.ButtonStyle = DRADELIN.Controls.XButtonStyle.Orange;
            this.btnClear.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnClear.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.btnClear.ForeColor = System.Drawing.Color.White;
            this.btnClear.Location = new System.Drawing.Point(119, 399);
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(90, 28);
            this.btnClear.TabIndex = 31;
            this.btnClear.Text = "Очистить";
            this.btnClear.UseVisualStyleBackColor = false;
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // ddlCustomBodyType
            // 
            this.ddlCustomBodyType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ddlCustomBodyType.FormattingEnabled = true;
            this.ddlCustomBodyType.Items.AddRange(new object[] {
            "Седан",
            "Универсал",
            "Хэтчбек",
            "Лифтбек",
            "Купе",
            "Лимузин",
            "Кабриолет",
            "Внедорожник"});
            this.ddlCustomBodyType.Location = new System.Drawing.Point(119, 347);
            this.ddlCustomBodyType.Name = "ddlCustomBodyType";
            this.ddlCustomBodyType.Size = new System.Drawing.Size(213, 21);
            this.ddlCustomBodyType.TabIndex = 30;
            this.ddlCustomBodyType.Visible = false;
            // 
            // ddlCustomPrivod
            // 
            this.ddlCustomPrivod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ddlCustomPrivod.FormattingEnabled = true;
            this.ddlCustomPrivod.Items.AddRange(new object[] {
            "передний",
            "задний",
            "полный"});
            this.ddlCustomPrivod.Location = new System.Drawing.Point(489, 315);
            this.ddlCustomPrivod.Name = "ddlCustomPrivod";
            this.ddlCustomPrivod.Size = new System.Drawing.Size(213, 21);
            this.ddlCustomPrivod.TabIndex = 29;
            this.ddlCustomPrivod.Visible = false;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(11, 10);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(141, 13);
            this.label11.TabIndex = 28;
            this.label11.Text = "Альтернативное название";
            // 
            // txtFrendlyName
            // 
            this.txtFrendlyName.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            this.txtFrendlyName.Location = new System.Drawing.Point(12, 27);
            this.txtFrendlyName.Name = "txtFrendlyName";
            this.txtFrendlyName.Size = new System.Drawing.Size(742, 26);
            this.txtFrendlyName.TabIndex = 27;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(229, 244);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(81, 13);
            this.label10.TabIndex = 26;
            this.label10.Text = "Комплектация";
            // 
            // ddlComplectations
            // 
            this.ddlComplectations.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.ddlComplectations.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.ddlComplectations.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            this.ddlComplectations.FormattingEnabled = true;
            this.ddlComplectations.Location = new System.Drawing.Point(232, 260);
            this.ddlComplectations.Name = "ddlComplectations";
            this.ddlComplectations.Size = new System.Drawing.Size(200, 28);
            this.ddlComplectations.TabIndex = 25;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(11, 246);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(70, 13);
            this.label9.TabIndex = 24;
            this.label9.Text = "Цвет кузова";
            // 
            // txtColor
            // 
            this.txtColor.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.txtColor.Location = new System.Drawing.Point(14, 262);
            this.txtColor.Name = "txtColor";
            this.txtColor.Size = new System.Drawing.Size(198, 26);
            this.txtColor.TabIndex = 23;
            // 
            // infoEngine
            // 
            this.infoEngine.AutoWidth = true;
            this.infoEngine.BtnEditBackColor = System.Drawing.Color.FromArgb(0, 166, 208);
            this.infoEngine.ButtonToolTipText = "";
            this.infoEngine.ButtonToolTipText_2 = "";
            this.infoEngine.ButtonToolTipText_3 = "";
            this.infoEngine.DataValueType = DRADELIN.Controls.DataValueTypes.String;
            this.infoEngine.ForceDisableOneClickEvent = false;
            this.infoEngine.Location = new System.Drawing.Point(384, 342);
            this.infoEngine.Margin = new System.Windows.Forms.Padding(0);
            this.infoEngine.Name = "infoEngine";
            this.infoEngine.OneClickAction = false;
            this.infoEngine.Size = new System.Drawing.Size(370, 33);
            this.infoEngine.SmallFontValue = true;
            this.infoEngine.TabIndex = 22;
            this.infoEngine.Title = "Двигатель";
            this.infoEngine.TitleCursor = null;
            this.infoEngine.TitlePanelWidth = 100;
            this.infoEngine.TitleToolTipText = "";
            this.infoEngine.TitleViewMode = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.Normal;
            this.infoEngine.TitleViewMode2 = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.Normal;
            this.infoEngine.Value = "...";
            this.infoEngine.ValueCursor = null;
            this.infoEngine.ViewBorderTypes = DRADELIN.Controls.XTypes.BorderTypes.Bottom;
            this.infoEngine.ViewMode = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.Normal;
            this.infoEngine.ViewMode_2 = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.Normal;
            this.infoEngine.ViewMode_3 = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.Normal;
            this.infoEngine.ValueChanged += new System.EventHandler(this.infoEngine_ValueChanged);
            // 
            // infoBody
            // 
            this.infoBody.AutoWidth = true;
            this.infoBody.BtnEditBackColor = System.Drawing.Color.FromArgb(0, 166, 208);
            this.infoBody.ButtonToolTipText = "";
            this.infoBody.ButtonToolTipText_2 = "";
            this.infoBody.ButtonToolTipText_3 = "";
            this.infoBody.DataValueType = DRADELIN.Controls.DataValueTypes.String;
            this.infoBody.ForceDisableOneClickEvent = false;
            this.infoBody.Location = new System.Drawing.Point(11, 342);
            this.infoBody.Margin = new System.Windows.Forms.Padding(0);
            this.infoBody.Name = "infoBody";
            this.infoBody.OneClickAction = false;
            this.infoBody.Size = new System.Drawing.Size(370, 33);
            this.infoBody.SmallFontValue = true;
            this.infoBody.TabIndex = 21;
            this.infoBody.Title = "Кузов";
            this.infoBody.TitleCursor = null;
            this.infoBody.TitlePanelWidth = 100;
            this.infoBody.TitleToolTipText = "";
            this.infoBody.TitleViewMode = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.Normal;
            this.infoBody.TitleViewMode2 = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.Normal;
            this.infoBody.Value = "...";
            this.infoBody.ValueCursor = null;
            this.infoBody.ViewBorderTypes = DRADELIN.Controls.XTypes.BorderTypes.Bottom;
            this.infoBody.ViewMode = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.Normal;
            this.infoBody.ViewMode_2 = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.Normal;
            this.infoBody.ViewMode_3 = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.Normal;
            this.infoBody.ValueChanged += new System.EventHandler(this.infoBody_ValueChanged);
            // 
            // infoPrivod
            // 
            this.infoPrivod.AutoWidth = true;
            this.infoPrivod.BtnEditBackColor = System.Drawing.Color.FromArgb(0, 166, 208);
            this.infoPrivod.ButtonToolTipText = "";
            this.infoPrivod.ButtonToolTipText_2 = "";
            this.infoPrivod.ButtonToolTipText_3 = "";
            this.infoPrivod.DataValueType = DRADELIN.Controls.DataValueTypes.String;
            this.infoPrivod.ForceDisableOneClickEvent = false;
            this.infoPrivod.Location = new System.Drawing.Point(384, 309);
            this.infoPrivod.Margin = new System.Windows.Forms.Padding(0);
            this.infoPrivod.Name = "infoPrivod";
            this.infoPrivod.OneClickAction = false;
            this.infoPrivod.Size = new System.Drawing.Size(370, 33);
            this.infoPrivod.SmallFontValue = true;
            this.infoPrivod.TabIndex = 20;
            this.infoPrivod.Title = "Привод";
            this.infoPrivod.TitleCursor = null;
            this.infoPrivod.TitlePanelWidth = 100;
            this.infoPrivod.TitleToolTipText = "";
            this.infoPrivod.TitleViewMode = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.Normal;
            this.infoPrivod.TitleViewMode2 = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.Normal;
            this.infoPrivod.Value = "...";
            this.infoPrivod.ValueCursor = null;
            this.infoPrivod.ViewBorderTypes = DRADELIN.Controls.XTypes.BorderTypes.Bottom;
            this.infoPrivod.ViewMode = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.Normal;
            this.infoPrivod.ViewMode_2 = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.Normal;
            this.infoPrivod.ViewMode_3 = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.Normal;
            this.infoPrivod.ValueChanged += new System.EventHandler(this.infoPrivod_ValueChanged);
            // 
            // infoGeneration
            // 
            this.infoGeneration.AutoWidth = true;
            this.infoGeneration.BtnEditBackColor = System.Drawing.Color.FromArgb(0, 166, 208);
            this.infoGeneration.ButtonToolTipText = "";
            this.infoGeneration.ButtonToolTipText_2 = "";
            this.infoGeneration.ButtonToolTipText_3 = "";
            this.infoGeneration.DataValueType = DRADELIN.Controls.DataValueTypes.String;
            this.infoGeneration.ForceDisableOneClickEvent = false;
            this.infoGeneration.Location = new System.Drawing.Point(11, 309);
            this.infoGeneration.Margin = new System.Windows.Forms.Padding(0);
            this.infoGeneration.Name = "infoGeneration";
            this.infoGeneration.OneClickAction = false;
            this.infoGeneration.Size = new System.Drawing.Size(370, 33);
            this.infoGeneration.SmallFontValue = true;
            this.infoGeneration.TabIndex = 19;
            this.infoGeneration.Title = "Поколение";
            this.infoGeneration.TitleCursor = null;
            this.infoGeneration.TitlePanelWidth = 100;
            this.infoGeneration.TitleToolTipText = "";
            this.infoGeneration.TitleViewMode = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.Normal;
            this.infoGeneration.TitleViewMode2 = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.Normal;
            this.infoGeneration.Value = "...";
            this.infoGeneration.ValueCursor = null;
            this.infoGeneration.ViewBorderTypes = DRADELIN.Controls.XTypes.BorderTypes.Bottom;
            this.infoGeneration.ViewMode = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.Normal;
            this.infoGeneration.ViewMode_2 = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.Normal;
            this.infoGeneration.ViewMode_3 = DRADELIN.Controls.ctrlInfoPanel.CustomViewModes.Normal;
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnSave.BackColor = System.Drawing.Color.FromArgb(103, 230, 103);
            this.btnSave.ButtonStyle = DRADELIN.Controls.XButtonStyle.Green;
            this.btnSave.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSave.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.btnSave.ForeColor = System.Drawing.Color.White;
            this.btnSave.Location = new System.Drawing.Point(664, 399);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(90, 28);
            this.btnSave.TabIndex = 18;
            this.btnSave.Text = "Сохранить";
            this.btnSave.UseVisualStyleBackColor = false;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnLoadFromAct
            // 
            this.btnLoadFromAct.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnLoadFromAct.BackColor = System.Drawing.Color.FromArgb(0, 166, 208);
            this.btnLoadFromAct.ButtonStyle = DRADELIN.Controls.XButtonStyle.Blue;
            this.btnLoadFromAct.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnLoadFromAct.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.btnLoadFromAct.ForeColor = System.Drawing.Color.White;
            this.btnLoadFromAct.Location = new System.Drawing.Point(432, 399);
            this.btnLoadFromAct.Name = "btnLoadFromAct";
            this.btnLoadFromAct.Size = new System.Drawing.Size(209, 28);
            this.btnLoadFromAct.TabIndex = 17;
            this.btnLoadFromAct.Text = "Загрузить из акта осмотра";
            this.btnLoadFromAct.UseVisualStyleBackColor = false;
            this.btnLoadFromAct.Click += new System.EventHandler(this.btnLoadFromAct_Click);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(11, 185);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(78, 13);
            this.label8.TabIndex = 16;
            this.label8.Text = "Модификация";
            // 
            // ddlModifications
            // 
            this.ddlModifications.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ddlModifications.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ddlModifications.FormattingEnabled = true;
            this.ddlModifications.Location = new System.Drawing.Point(11, 201);
            this.ddlModifications.Name = "ddlModifications";
            this.ddlModifications.Size = new System.Drawing.Size(743, 28);
            this.ddlModifications.TabIndex = 15;
            this.ddlModifications.SelectedIndexChanged += new System.EventHandler(this.ddlModifications_SelectedIndexChanged);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(339, 129);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(60, 13);
            this.label7.TabIndex = 14;
            this.label7.Text = "Мощность";
            // 
            // ddlPowerLSs
            // 
            this.ddlPowerLSs.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.ddlPowerLSs.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.ddlPowerLSs.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            this.ddlPowerLSs.FormattingEnabled = true;
            this.ddlPowerLSs.Location = new System.Drawing.Point(342, 145);
            this.ddlPowerLSs.Name = "ddlPowerLSs";
            this.ddlPowerLSs.Size = new System.Drawing.Size(90, 28);
            this.ddlPowerLSs.TabIndex = 13;
            this.ddlPowerLSs.Leave += new System.EventHandler(this.FilterModifications);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(226, 129);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(60, 13);
            this.label6.TabIndex = 12;
            this.label6.Text = "Объем (л.)";
            // 
            // ddlV3s
            // 
            this.ddlV3s.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.ddlV3s.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.ddlV3s.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            this.ddlV3s.FormattingEnabled = true;
            this.ddlV3s.Location = new System.Drawing.Point(229, 145);
            this.ddlV3s.Name = "ddlV3s";
            this.ddlV3s.Size = new System.Drawing.Size(90, 28);
            this.ddlV3s.TabIndex = 11;
            this.ddlV3s.Leave += new System.EventHandler(this.FilterModifications);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(119, 129);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(50, 13);
            this.label5.TabIndex = 10;
            this.label5.Text = "Коробка";
            // 
            // ddlTransmissions
            // 
            this.ddlTransmissions.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.ddlTransmissions.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.ddlTransmissions.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            this.ddlTransmissions.FormattingEnabled = true;
            this.ddlTransmissions.Location = new System.Drawing.Point(122, 145);
            this.ddlTransmissions.Name = "ddlTransmissions";
            this.ddlTransmissions.Size = new System.Drawing.Size(90, 28);
            this.ddlTransmissions.TabIndex = 9;
            this.ddlTransmissions.Leave += new System.EventHandler(this.FilterModifications);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(11, 129);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(62, 13);
            this.label4.TabIndex = 8;
            this.label4.Text = "Двигатель";
            // 
            // ddlEngines
            // 
            this.ddlEngines.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.ddlEngines.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.ddlEngines.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ddlEngines.FormattingEnabled = true;
            this.ddlEngines.Location = new System.Drawing.Point(14, 145);
            this.ddlEngines.Name = "ddlEngines";
            this.ddlEngines.Size = new System.Drawing.Size(90, 28);
            this.ddlEngines.TabIndex = 7;
            this.ddlEngines.Leave += new System.EventHandler(this.FilterModifications);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(448, 66);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(71, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "Год выпуска";
            // 
            // ddlYears
            // 
            this.ddlYears.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.ddlYears.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.ddlYears.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            this.ddlYears.FormattingEnabled = true;
            this.ddlYears.Location = new System.Drawing.Point(451, 82);
            this.ddlYears.Name = "ddlYears";
            this.ddlYears.Size = new System.Drawing.Size(90, 28);
            this.ddlYears.TabIndex = 5;
            this.ddlYears.Leave += new System.EventHandler(this.ddlYears_Leave);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(229, 66);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(46, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Модель";
            // 
            // ddlModels
            // 
            this.ddlModels.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.ddlModels.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.ddlModels.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            this.ddlModels.FormattingEnabled = true;
            this.ddlModels.Location = new System.Drawing.Point(232, 82);
            this.ddlModels.Name = "ddlModels";
            this.ddlModels.Size = new System.Drawing.Size(200, 28);
            this.ddlModels.TabIndex = 3;
            this.ddlModels.Leave += new System.EventHandler(this.ddlModels_Leave);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(11, 66);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(40, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Марка";
            // 
            // ddlBrands
            // 
            this.ddlBrands.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.ddlBrands.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.ddlBrands.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            this.ddlBrands.FormattingEnabled = true;
            this.ddlBrands.Location = new System.Drawing.Point(12, 82);
            this.ddlBrands.Name = "ddlBrands";
            this.ddlBrands.Size = new System.Drawing.Size(200, 28);
            this.ddlBrands.TabIndex = 1;
            this.ddlBrands.Leave += new System.EventHandler(this.ddlBrands_Leave);
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnClose.BackColor = System.Drawing.Color.FromArgb(204, 206, 219);
            this.btnClose.ButtonStyle = DRADELIN.Controls.XButtonStyle.Gray;
            this.btnClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnClose.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.btnClose.ForeColor = System.Drawing.Color.White;
            this.btnClose.Location = new System.Drawing.Point(12, 399);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(90, 28);
            this.btnClose.TabIndex = 0;
            this.btnClose.Text = "Закрыть";
            this.btnClose.UseVisualStyleBackColor = false;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // frmEditSpec
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(776, 475);
            this.Controls.Add(this.pnlMain);
            this.Controls.Add(this.ctrlHeader);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "frmEditSpec";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Спецификация ТС";
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            this.ResumeLayout(false);
        }

        private DRADELIN.Controls.ctrlHeaderPanel ctrlHeader;
        private System.Windows.Forms.Panel pnlMain;
        private DRADELIN.Controls.XButton btnClose;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox ddlBrands;
        private System.Windows.Forms.ComboBox ddlModels;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox ddlYears;
        private System.Windows.Forms.ComboBox ddlEngines;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.ComboBox ddlPowerLSs;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ComboBox ddlV3s;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox ddlTransmissions;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox ddlModifications;
        private System.Windows.Forms.Label label8;
        private DRADELIN.Controls.XButton btnSave;
        private DRADELIN.Controls.XButton btnLoadFromAct;
        private DRADELIN.Controls.ctrlInfoPanel infoEngine;
        private DRADELIN.Controls.ctrlInfoPanel infoBody;
        private DRADELIN.Controls.ctrlInfoPanel infoPrivod;
        private DRADELIN.Controls.ctrlInfoPanel infoGeneration;
        private System.Windows.Forms.TextBox txtColor;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.ComboBox ddlComplectations;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.TextBox txtFrendlyName;
        private System.Windows.Forms.ComboBox ddlCustomPrivod;
        private System.Windows.Forms.ComboBox ddlCustomBodyType;
        private DRADELIN.Controls.XButton btnClear;
    }
}
