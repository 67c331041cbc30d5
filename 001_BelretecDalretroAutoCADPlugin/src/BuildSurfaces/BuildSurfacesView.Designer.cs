namespace Belretec.Dalretro.AutoCADPlugin.BuildSurfaces
{
    partial class BuildSurfacesView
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BuildSurfacesView));
            this.btnBuildSurfaces = new System.Windows.Forms.Button();
            this.cbxStratumSurfaceGeologyField = new System.Windows.Forms.ComboBox();
            this.label18 = new System.Windows.Forms.Label();
            this.cbBuildTopSurface = new System.Windows.Forms.CheckBox();
            this.cbBuildStratumSurfaces = new System.Windows.Forms.CheckBox();
            this.btnClose = new System.Windows.Forms.Button();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.btnHelp = new System.Windows.Forms.Button();
            this.cbDynamicDifferential = new System.Windows.Forms.CheckBox();
            this.lblTopSurfaceName = new System.Windows.Forms.Label();
            this.cbxTopSurfaceName = new System.Windows.Forms.ComboBox();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.groupBox7 = new System.Windows.Forms.GroupBox();
            this.cbShowLensPolylines = new System.Windows.Forms.CheckBox();
            this.rbLensPolylines3d = new System.Windows.Forms.RadioButton();
            this.rbLensPolylines2d = new System.Windows.Forms.RadioButton();
            this.label6 = new System.Windows.Forms.Label();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.rbMatchStrataByElevation = new System.Windows.Forms.RadioButton();
            this.rbMatchStrataByDepth = new System.Windows.Forms.RadioButton();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.tbExtensionPointDistance = new System.Windows.Forms.TextBox();
            this.rbExtensionPointDistanceUserDefined = new System.Windows.Forms.RadioButton();
            this.rbExtensionPointDistanceRelative = new System.Windows.Forms.RadioButton();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.rbExtensionPointCalculateElevationFromStratumSlope = new System.Windows.Forms.RadioButton();
            this.rbExtensionPointCopyStratumElevation = new System.Windows.Forms.RadioButton();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.tbLensExtensionPercent = new System.Windows.Forms.TextBox();
            this.rbInsertPointCalculateElevationFromStratumSlope = new System.Windows.Forms.RadioButton();
            this.rbInsertPointCopyStratumDepth = new System.Windows.Forms.RadioButton();
            this.rbInsertPointCopyStratumElevation = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.btnBuildLensSurfaces = new System.Windows.Forms.Button();
            this.btnSelectNone = new System.Windows.Forms.Button();
            this.btnSelectAll = new System.Windows.Forms.Button();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.cbBuildSurface = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.SurfaceName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.richTextBox2 = new System.Windows.Forms.RichTextBox();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cbTrimEdgeTriangles = new System.Windows.Forms.CheckBox();
            this.tbEdgeTrianglesMaximumLength = new System.Windows.Forms.TextBox();
            this.rbEdgeTrianglesUseMaximumLength = new System.Windows.Forms.RadioButton();
            this.tbEdgeTrianglesTrimmedMeanPercent = new System.Windows.Forms.TextBox();
            this.rbEdgeTrianglesUseTrimmedMean = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.statusStrip1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.groupBox7.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.tabPage2.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // btnBuildSurfaces
            // 
            this.btnBuildSurfaces.Enabled = false;
            this.btnBuildSurfaces.Location = new System.Drawing.Point(6, 128);
            this.btnBuildSurfaces.Name = "btnBuildSurfaces";
            this.btnBuildSurfaces.Size = new System.Drawing.Size(150, 23);
            this.btnBuildSurfaces.TabIndex = 3;
            this.btnBuildSurfaces.Text = "Build Surfaces";
            this.btnBuildSurfaces.UseVisualStyleBackColor = true;
            this.btnBuildSurfaces.Click += new System.EventHandler(this.btnBuildSurfaces_Click);
            // 
            // cbxStratumSurfaceGeologyField
            // 
            this.cbxStratumSurfaceGeologyField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxStratumSurfaceGeologyField.FormattingEnabled = true;
            this.cbxStratumSurfaceGeologyField.Location = new System.Drawing.Point(92, 12);
            this.cbxStratumSurfaceGeologyField.Name = "cbxStratumSurfaceGeologyField";
            this.cbxStratumSurfaceGeologyField.Size = new System.Drawing.Size(300, 21);
            this.cbxStratumSurfaceGeologyField.TabIndex = 0;
            this.cbxStratumSurfaceGeologyField.SelectedIndexChanged += new System.EventHandler(this.cbxStratumSurfaceGeologyField_SelectedIndexChanged);
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label18.Location = new System.Drawing.Point(12, 15);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(74, 13);
            this.label18.TabIndex = 56;
            this.label18.Text = "Geology Field:";
            // 
            // cbBuildTopSurface
            // 
            this.cbBuildTopSurface.AutoSize = true;
            this.cbBuildTopSurface.Location = new System.Drawing.Point(6, 72);
            this.cbBuildTopSurface.Name = "cbBuildTopSurface";
            this.cbBuildTopSurface.Size = new System.Drawing.Size(111, 17);
            this.cbBuildTopSurface.TabIndex = 0;
            this.cbBuildTopSurface.Text = "Build Top Surface";
            this.cbBuildTopSurface.UseVisualStyleBackColor = true;
            this.cbBuildTopSurface.CheckedChanged += new System.EventHandler(this.cbBuildTopSurface_CheckedChanged);
            // 
            // cbBuildStratumSurfaces
            // 
            this.cbBuildStratumSurfaces.AutoSize = true;
            this.cbBuildStratumSurfaces.Checked = true;
            this.cbBuildStratumSurfaces.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbBuildStratumSurfaces.Location = new System.Drawing.Point(6, 95);
            this.cbBuildStratumSurfaces.Name = "cbBuildStratumSurfaces";
            this.cbBuildStratumSurfaces.Size = new System.Drawing.Size(133, 17);
            this.cbBuildStratumSurfaces.TabIndex = 1;
            this.cbBuildStratumSurfaces.Text = "Build Stratum Surfaces";
            this.cbBuildStratumSurfaces.UseVisualStyleBackColor = true;
            this.cbBuildStratumSurfaces.CheckedChanged += new System.EventHandler(this.cbBuildStratumSurfaces_CheckedChanged);
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.Location = new System.Drawing.Point(638, 566);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(80, 23);
            this.btnClose.TabIndex = 2;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1});
            this.statusStrip1.Location = new System.Drawing.Point(0, 601);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(816, 22);
            this.statusStrip1.TabIndex = 0;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(118, 17);
            this.toolStripStatusLabel1.Text = "toolStripStatusLabel1";
            // 
            // btnHelp
            // 
            this.btnHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnHelp.Location = new System.Drawing.Point(724, 566);
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Size = new System.Drawing.Size(80, 23);
            this.btnHelp.TabIndex = 3;
            this.btnHelp.Text = "Help";
            this.btnHelp.UseVisualStyleBackColor = true;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // cbDynamicDifferential
            // 
            this.cbDynamicDifferential.AutoSize = true;
            this.cbDynamicDifferential.Location = new System.Drawing.Point(6, 23);
            this.cbDynamicDifferential.Name = "cbDynamicDifferential";
            this.cbDynamicDifferential.Size = new System.Drawing.Size(221, 17);
            this.cbDynamicDifferential.TabIndex = 0;
            this.cbDynamicDifferential.Text = "Build Surfaces Using Dynamic Differential";
            this.cbDynamicDifferential.UseVisualStyleBackColor = true;
            this.cbDynamicDifferential.CheckedChanged += new System.EventHandler(this.cbDynamicDifferential_CheckedChanged);
            // 
            // lblTopSurfaceName
            // 
            this.lblTopSurfaceName.AutoSize = true;
            this.lblTopSurfaceName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTopSurfaceName.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblTopSurfaceName.Location = new System.Drawing.Point(6, 53);
            this.lblTopSurfaceName.Name = "lblTopSurfaceName";
            this.lblTopSurfaceName.Size = new System.Drawing.Size(121, 13);
            this.lblTopSurfaceName.TabIndex = 1;
            this.lblTopSurfaceName.Text = "Existing Ground Surface";
            // 
            // cbxTopSurfaceName
            // 
            this.cbxTopSurfaceName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxTopSurfaceName.FormattingEnabled = true;
            this.cbxTopSurfaceName.Location = new System.Drawing.Point(133, 50);
            this.cbxTopSurfaceName.Name = "cbxTopSurfaceName";
            this.cbxTopSurfaceName.Size = new System.Drawing.Size(261, 21);
            this.cbxTopSurfaceName.TabIndex = 1;
            this.cbxTopSurfaceName.SelectedIndexChanged += new System.EventHandler(this.cbxTopSurface_SelectedIndexChanged);
            // 
            // tabControl1
            // 
            this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Location = new System.Drawing.Point(12, 140);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(792, 410);
            this.tabControl1.TabIndex = 1;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.groupBox7);
            this.tabPage1.Controls.Add(this.label6);
            this.tabPage1.Controls.Add(this.groupBox6);
            this.tabPage1.Controls.Add(this.groupBox3);
            this.tabPage1.Controls.Add(this.btnBuildLensSurfaces);
            this.tabPage1.Controls.Add(this.btnSelectNone);
            this.tabPage1.Controls.Add(this.btnSelectAll);
            this.tabPage1.Controls.Add(this.dataGridView1);
            this.tabPage1.Controls.Add(this.richTextBox2);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(784, 384);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Build Individual Lens Surfaces";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // groupBox7
            // 
            this.groupBox7.Controls.Add(this.cbShowLensPolylines);
            this.groupBox7.Controls.Add(this.rbLensPolylines3d);
            this.groupBox7.Controls.Add(this.rbLensPolylines2d);
            this.groupBox7.Location = new System.Drawing.Point(5, 300);
            this.groupBox7.Name = "groupBox7";
            this.groupBox7.Size = new System.Drawing.Size(363, 46);
            this.groupBox7.TabIndex = 68;
            this.groupBox7.TabStop = false;
            this.groupBox7.Text = "Lens Boundary Polylines";
            // 
            // cbShowLensPolylines
            // 
            this.cbShowLensPolylines.AutoSize = true;
            this.cbShowLensPolylines.Location = new System.Drawing.Point(6, 20);
            this.cbShowLensPolylines.Name = "cbShowLensPolylines";
            this.cbShowLensPolylines.Size = new System.Drawing.Size(123, 17);
            this.cbShowLensPolylines.TabIndex = 1;
            this.cbShowLensPolylines.Text = "Show Lens Polylines";
            this.cbShowLensPolylines.UseVisualStyleBackColor = true;
            this.cbShowLensPolylines.CheckedChanged += new System.EventHandler(this.cbShowLensPolylines_CheckedChanged);
            // 
            // rbLensPolylines3d
            // 
            this.rbLensPolylines3d.AutoSize = true;
            this.rbLensPolylines3d.Checked = true;
            this.rbLensPolylines3d.Enabled = false;
            this.rbLensPolylines3d.Location = new System.Drawing.Point(232, 19);
            this.rbLensPolylines3d.Name = "rbLensPolylines3d";
            this.rbLensPolylines3d.Size = new System.Drawing.Size(83, 17);
            this.rbLensPolylines3d.TabIndex = 0;
            this.rbLensPolylines3d.TabStop = true;
            this.rbLensPolylines3d.Text = "3D Polylines";
            this.rbLensPolylines3d.UseVisualStyleBackColor = true;
            // 
            // rbLensPolylines2d
            // 
            this.rbLensPolylines2d.AutoSize = true;
            this.rbLensPolylines2d.Enabled = false;
            this.rbLensPolylines2d.Location = new System.Drawing.Point(139, 19);
            this.rbLensPolylines2d.Name = "rbLensPolylines2d";
            this.rbLensPolylines2d.Size = new System.Drawing.Size(83, 17);
            this.rbLensPolylines2d.TabIndex = 0;
            this.rbLensPolylines2d.Text = "2D Polylines";
            this.rbLensPolylines2d.UseVisualStyleBackColor = true;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label6.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label6.Location = new System.Drawing.Point(378, 36);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(89, 13);
            this.label6.TabIndex = 1;
            this.label6.Text = "Surfaces to build:";
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.rbMatchStrataByElevation);
            this.groupBox6.Controls.Add(this.rbMatchStrataByDepth);
            this.groupBox6.Location = new System.Drawing.Point(6, 55);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(362, 50);
            this.groupBox6.TabIndex = 70;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "Match Strata By";
            // 
            // rbMatchStrataByElevation
            // 
            this.rbMatchStrataByElevation.AutoSize = true;
            this.rbMatchStrataByElevation.Location = new System.Drawing.Point(70, 23);
            this.rbMatchStrataByElevation.Name = "rbMatchStrataByElevation";
            this.rbMatchStrataByElevation.Size = new System.Drawing.Size(69, 17);
            this.rbMatchStrataByElevation.TabIndex = 1;
            this.rbMatchStrataByElevation.Text = "Elevation";
            this.rbMatchStrataByElevation.UseVisualStyleBackColor = true;
            // 
            // rbMatchStrataByDepth
            // 
            this.rbMatchStrataByDepth.AutoSize = true;
            this.rbMatchStrataByDepth.Checked = true;
            this.rbMatchStrataByDepth.Location = new System.Drawing.Point(6, 23);
            this.rbMatchStrataByDepth.Name = "rbMatchStrataByDepth";
            this.rbMatchStrataByDepth.Size = new System.Drawing.Size(54, 17);
            this.rbMatchStrataByDepth.TabIndex = 0;
            this.rbMatchStrataByDepth.TabStop = true;
            this.rbMatchStrataByDepth.Text = "Depth";
            this.rbMatchStrataByDepth.UseVisualStyleBackColor = true;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.groupBox4);
            this.groupBox3.Controls.Add(this.groupBox2);
            this.groupBox3.Location = new System.Drawing.Point(6, 115);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(362, 175);
            this.groupBox3.TabIndex = 68;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Lens Points";
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.tbExtensionPointDistance);
            this.groupBox4.Controls.Add(this.rbExtensionPointDistanceUserDefined);
            this.groupBox4.Controls.Add(this.rbExtensionPointDistanceRelative);
            this.groupBox4.Controls.Add(this.label4);
            this.groupBox4.Controls.Add(this.label5);
            this.groupBox4.Controls.Add(this.label3);
            this.groupBox4.Controls.Add(this.rbExtensionPointCalculateElevationFromStratumSlope);
            this.groupBox4.Controls.Add(this.rbExtensionPointCopyStratumElevation);
            this.groupBox4.Location = new System.Drawing.Point(6, 86);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(350, 83);
            this.groupBox4.TabIndex = 67;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Boundary Extension Points";
            // 
            // tbExtensionPointDistance
            // 
            this.tbExtensionPointDistance.Location = new System.Drawing.Point(235, 23);
            this.tbExtensionPointDistance.Name = "tbExtensionPointDistance";
            this.tbExtensionPointDistance.Size = new System.Drawing.Size(60, 20);
            this.tbExtensionPointDistance.TabIndex = 0;
            this.tbExtensionPointDistance.Text = "100";
            this.tbExtensionPointDistance.Validating += new System.ComponentModel.CancelEventHandler(this.tbExtensionPointDistance_Validating);
            // 
            // rbExtensionPointDistanceUserDefined
            // 
            this.rbExtensionPointDistanceUserDefined.AutoSize = true;
            this.rbExtensionPointDistanceUserDefined.Location = new System.Drawing.Point(138, 24);
            this.rbExtensionPointDistanceUserDefined.Name = "rbExtensionPointDistanceUserDefined";
            this.rbExtensionPointDistanceUserDefined.Size = new System.Drawing.Size(87, 17);
            this.rbExtensionPointDistanceUserDefined.TabIndex = 3;
            this.rbExtensionPointDistanceUserDefined.TabStop = true;
            this.rbExtensionPointDistanceUserDefined.Text = "User Defined";
            this.rbExtensionPointDistanceUserDefined.UseVisualStyleBackColor = true;
            this.rbExtensionPointDistanceUserDefined.CheckedChanged += new System.EventHandler(this.rbExtensionPointDistance_CheckedChanged);
            // 
            // rbExtensionPointDistanceRelative
            // 
            this.rbExtensionPointDistanceRelative.AutoSize = true;
            this.rbExtensionPointDistanceRelative.Checked = true;
            this.rbExtensionPointDistanceRelative.Location = new System.Drawing.Point(68, 24);
            this.rbExtensionPointDistanceRelative.Name = "rbExtensionPointDistanceRelative";
            this.rbExtensionPointDistanceRelative.Size = new System.Drawing.Size(64, 17);
            this.rbExtensionPointDistanceRelative.TabIndex = 3;
            this.rbExtensionPointDistanceRelative.TabStop = true;
            this.rbExtensionPointDistanceRelative.Text = "Relative";
            this.rbExtensionPointDistanceRelative.UseVisualStyleBackColor = true;
            this.rbExtensionPointDistanceRelative.CheckedChanged += new System.EventHandler(this.rbExtensionPointDistance_CheckedChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(52, 50);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(206, 26);
            this.label4.TabIndex = 2;
            this.label4.Text = "Extension point elevations are copied from\r\nthe stratum elevation";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 26);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(52, 13);
            this.label5.TabIndex = 2;
            this.label5.Text = "Distance:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 50);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(40, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "NOTE:";
            // 
            // rbExtensionPointCalculateElevationFromStratumSlope
            // 
            this.rbExtensionPointCalculateElevationFromStratumSlope.AutoSize = true;
            this.rbExtensionPointCalculateElevationFromStratumSlope.ForeColor = System.Drawing.Color.Red;
            this.rbExtensionPointCalculateElevationFromStratumSlope.Location = new System.Drawing.Point(264, 37);
            this.rbExtensionPointCalculateElevationFromStratumSlope.Name = "rbExtensionPointCalculateElevationFromStratumSlope";
            this.rbExtensionPointCalculateElevationFromStratumSlope.Size = new System.Drawing.Size(211, 17);
            this.rbExtensionPointCalculateElevationFromStratumSlope.TabIndex = 1;
            this.rbExtensionPointCalculateElevationFromStratumSlope.Text = "Calculate Elevation From Stratum Slope";
            this.rbExtensionPointCalculateElevationFromStratumSlope.UseVisualStyleBackColor = true;
            this.rbExtensionPointCalculateElevationFromStratumSlope.Visible = false;
            // 
            // rbExtensionPointCopyStratumElevation
            // 
            this.rbExtensionPointCopyStratumElevation.AutoSize = true;
            this.rbExtensionPointCopyStratumElevation.ForeColor = System.Drawing.Color.Red;
            this.rbExtensionPointCopyStratumElevation.Location = new System.Drawing.Point(264, 14);
            this.rbExtensionPointCopyStratumElevation.Name = "rbExtensionPointCopyStratumElevation";
            this.rbExtensionPointCopyStratumElevation.Size = new System.Drawing.Size(135, 17);
            this.rbExtensionPointCopyStratumElevation.TabIndex = 0;
            this.rbExtensionPointCopyStratumElevation.Text = "Copy Stratum Elevation";
            this.rbExtensionPointCopyStratumElevation.UseVisualStyleBackColor = true;
            this.rbExtensionPointCopyStratumElevation.Visible = false;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.tbLensExtensionPercent);
            this.groupBox2.Controls.Add(this.rbInsertPointCalculateElevationFromStratumSlope);
            this.groupBox2.Controls.Add(this.rbInsertPointCopyStratumDepth);
            this.groupBox2.Controls.Add(this.rbInsertPointCopyStratumElevation);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Location = new System.Drawing.Point(6, 23);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(350, 53);
            this.groupBox2.TabIndex = 67;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Interior Insert Points";
            // 
            // tbLensExtensionPercent
            // 
            this.tbLensExtensionPercent.Location = new System.Drawing.Point(147, 23);
            this.tbLensExtensionPercent.Name = "tbLensExtensionPercent";
            this.tbLensExtensionPercent.Size = new System.Drawing.Size(60, 20);
            this.tbLensExtensionPercent.TabIndex = 0;
            this.tbLensExtensionPercent.Text = "50";
            this.tbLensExtensionPercent.Validating += new System.ComponentModel.CancelEventHandler(this.tbLensExtensionPercent_Validating);
            // 
            // rbInsertPointCalculateElevationFromStratumSlope
            // 
            this.rbInsertPointCalculateElevationFromStratumSlope.AutoSize = true;
            this.rbInsertPointCalculateElevationFromStratumSlope.ForeColor = System.Drawing.Color.Red;
            this.rbInsertPointCalculateElevationFromStratumSlope.Location = new System.Drawing.Point(221, 5);
            this.rbInsertPointCalculateElevationFromStratumSlope.Name = "rbInsertPointCalculateElevationFromStratumSlope";
            this.rbInsertPointCalculateElevationFromStratumSlope.Size = new System.Drawing.Size(211, 17);
            this.rbInsertPointCalculateElevationFromStratumSlope.TabIndex = 2;
            this.rbInsertPointCalculateElevationFromStratumSlope.Text = "Calculate Elevation From Stratum Slope";
            this.rbInsertPointCalculateElevationFromStratumSlope.UseVisualStyleBackColor = true;
            this.rbInsertPointCalculateElevationFromStratumSlope.Visible = false;
            // 
            // rbInsertPointCopyStratumDepth
            // 
            this.rbInsertPointCopyStratumDepth.AutoSize = true;
            this.rbInsertPointCopyStratumDepth.Checked = true;
            this.rbInsertPointCopyStratumDepth.ForeColor = System.Drawing.Color.Red;
            this.rbInsertPointCopyStratumDepth.Location = new System.Drawing.Point(221, 20);
            this.rbInsertPointCopyStratumDepth.Name = "rbInsertPointCopyStratumDepth";
            this.rbInsertPointCopyStratumDepth.Size = new System.Drawing.Size(120, 17);
            this.rbInsertPointCopyStratumDepth.TabIndex = 0;
            this.rbInsertPointCopyStratumDepth.TabStop = true;
            this.rbInsertPointCopyStratumDepth.Text = "Copy Stratum Depth";
            this.rbInsertPointCopyStratumDepth.UseVisualStyleBackColor = true;
            this.rbInsertPointCopyStratumDepth.Visible = false;
            // 
            // rbInsertPointCopyStratumElevation
            // 
            this.rbInsertPointCopyStratumElevation.AutoSize = true;
            this.rbInsertPointCopyStratumElevation.ForeColor = System.Drawing.Color.Red;
            this.rbInsertPointCopyStratumElevation.Location = new System.Drawing.Point(221, 36);
            this.rbInsertPointCopyStratumElevation.Name = "rbInsertPointCopyStratumElevation";
            this.rbInsertPointCopyStratumElevation.Size = new System.Drawing.Size(135, 17);
            this.rbInsertPointCopyStratumElevation.TabIndex = 1;
            this.rbInsertPointCopyStratumElevation.Text = "Copy Stratum Elevation";
            this.rbInsertPointCopyStratumElevation.UseVisualStyleBackColor = true;
            this.rbInsertPointCopyStratumElevation.Visible = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 26);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(135, 13);
            this.label1.TabIndex = 62;
            this.label1.Text = "Lens Extension Distance %";
            // 
            // btnBuildLensSurfaces
            // 
            this.btnBuildLensSurfaces.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnBuildLensSurfaces.Location = new System.Drawing.Point(628, 357);
            this.btnBuildLensSurfaces.Name = "btnBuildLensSurfaces";
            this.btnBuildLensSurfaces.Size = new System.Drawing.Size(150, 23);
            this.btnBuildLensSurfaces.TabIndex = 3;
            this.btnBuildLensSurfaces.Text = "Build Surfaces";
            this.btnBuildLensSurfaces.UseVisualStyleBackColor = true;
            this.btnBuildLensSurfaces.Click += new System.EventHandler(this.btnBuildLensSurfaces_Click);
            // 
            // btnSelectNone
            // 
            this.btnSelectNone.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSelectNone.Location = new System.Drawing.Point(522, 357);
            this.btnSelectNone.Name = "btnSelectNone";
            this.btnSelectNone.Size = new System.Drawing.Size(100, 23);
            this.btnSelectNone.TabIndex = 2;
            this.btnSelectNone.Text = "Select None";
            this.btnSelectNone.UseVisualStyleBackColor = true;
            this.btnSelectNone.Click += new System.EventHandler(this.btnSelectNone_Click);
            // 
            // btnSelectAll
            // 
            this.btnSelectAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSelectAll.Location = new System.Drawing.Point(416, 357);
            this.btnSelectAll.Name = "btnSelectAll";
            this.btnSelectAll.Size = new System.Drawing.Size(100, 23);
            this.btnSelectAll.TabIndex = 1;
            this.btnSelectAll.Text = "Select All";
            this.btnSelectAll.UseVisualStyleBackColor = true;
            this.btnSelectAll.Click += new System.EventHandler(this.btnSelectAll_Click);
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.AllowUserToResizeRows = false;
            this.dataGridView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridView1.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.cbBuildSurface,
            this.SurfaceName});
            this.dataGridView1.Location = new System.Drawing.Point(378, 55);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView1.Size = new System.Drawing.Size(400, 293);
            this.dataGridView1.TabIndex = 0;
            this.dataGridView1.CellMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dataGridView1_CellMouseClick);
            // 
            // cbBuildSurface
            // 
            this.cbBuildSurface.FillWeight = 50F;
            this.cbBuildSurface.HeaderText = "Build";
            this.cbBuildSurface.Name = "cbBuildSurface";
            this.cbBuildSurface.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // SurfaceName
            // 
            this.SurfaceName.FillWeight = 350F;
            this.SurfaceName.HeaderText = "Surface Name";
            this.SurfaceName.Name = "SurfaceName";
            this.SurfaceName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // richTextBox2
            // 
            this.richTextBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.richTextBox2.BackColor = System.Drawing.SystemColors.Window;
            this.richTextBox2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBox2.ForeColor = System.Drawing.SystemColors.ControlText;
            this.richTextBox2.Location = new System.Drawing.Point(6, 10);
            this.richTextBox2.Name = "richTextBox2";
            this.richTextBox2.Size = new System.Drawing.Size(772, 39);
            this.richTextBox2.TabIndex = 8;
            this.richTextBox2.TabStop = false;
            this.richTextBox2.Text = "This method builds each surface individually and applies lensng.\nLensing allows the surface to extend beyond the end of stratum data.";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.cbBuildTopSurface);
            this.tabPage2.Controls.Add(this.cbBuildStratumSurfaces);
            this.tabPage2.Controls.Add(this.btnBuildSurfaces);
            this.tabPage2.Controls.Add(this.richTextBox1);
            this.tabPage2.Location = new System.Drawing.Point(4, 24);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(784, 382);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Build Full Stratum Surfaces";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // richTextBox1
            // 
            this.richTextBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.richTextBox1.BackColor = System.Drawing.SystemColors.Window;
            this.richTextBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBox1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.richTextBox1.Location = new System.Drawing.Point(6, 10);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.Size = new System.Drawing.Size(810, 52);
            this.richTextBox1.TabIndex = 9;
            this.richTextBox1.TabStop = false;
            this.richTextBox1.Text = resources.GetString("richTextBox1.Text");
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.label2);
            this.groupBox5.Controls.Add(this.cbTrimEdgeTriangles);
            this.groupBox5.Controls.Add(this.tbEdgeTrianglesMaximumLength);
            this.groupBox5.Controls.Add(this.rbEdgeTrianglesUseMaximumLength);
            this.groupBox5.Controls.Add(this.tbEdgeTrianglesTrimmedMeanPercent);
            this.groupBox5.Controls.Add(this.rbEdgeTrianglesUseTrimmedMean);
            this.groupBox5.Location = new System.Drawing.Point(422, 43);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(382, 81);
            this.groupBox5.TabIndex = 69;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Edge Triangles";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(136, 24);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(87, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Maximum Length";
            // 
            // cbTrimEdgeTriangles
            // 
            this.cbTrimEdgeTriangles.AutoSize = true;
            this.cbTrimEdgeTriangles.Location = new System.Drawing.Point(6, 23);
            this.cbTrimEdgeTriangles.Name = "cbTrimEdgeTriangles";
            this.cbTrimEdgeTriangles.Size = new System.Drawing.Size(120, 17);
            this.cbTrimEdgeTriangles.TabIndex = 0;
            this.cbTrimEdgeTriangles.Text = "Trim Edge Triangles";
            this.cbTrimEdgeTriangles.UseVisualStyleBackColor = true;
            this.cbTrimEdgeTriangles.CheckedChanged += new System.EventHandler(this.cbTrimEdgeTriangles_CheckedChanged);
            // 
            // tbEdgeTrianglesMaximumLength
            // 
            this.tbEdgeTrianglesMaximumLength.Enabled = false;
            this.tbEdgeTrianglesMaximumLength.Location = new System.Drawing.Point(233, 21);
            this.tbEdgeTrianglesMaximumLength.Name = "tbEdgeTrianglesMaximumLength";
            this.tbEdgeTrianglesMaximumLength.Size = new System.Drawing.Size(60, 20);
            this.tbEdgeTrianglesMaximumLength.TabIndex = 3;
            this.tbEdgeTrianglesMaximumLength.Validating += new System.ComponentModel.CancelEventHandler(this.tbEdgeTrianglesMaximumLength_Validating);
            // 
            // rbEdgeTrianglesUseMaximumLength
            // 
            this.rbEdgeTrianglesUseMaximumLength.AutoSize = true;
            this.rbEdgeTrianglesUseMaximumLength.Checked = true;
            this.rbEdgeTrianglesUseMaximumLength.Enabled = false;
            this.rbEdgeTrianglesUseMaximumLength.ForeColor = System.Drawing.Color.Red;
            this.rbEdgeTrianglesUseMaximumLength.Location = new System.Drawing.Point(6, 51);
            this.rbEdgeTrianglesUseMaximumLength.Name = "rbEdgeTrianglesUseMaximumLength";
            this.rbEdgeTrianglesUseMaximumLength.Size = new System.Drawing.Size(108, 17);
            this.rbEdgeTrianglesUseMaximumLength.TabIndex = 2;
            this.rbEdgeTrianglesUseMaximumLength.TabStop = true;
            this.rbEdgeTrianglesUseMaximumLength.Text = "Maximum Length:";
            this.rbEdgeTrianglesUseMaximumLength.UseVisualStyleBackColor = true;
            this.rbEdgeTrianglesUseMaximumLength.Visible = false;
            // 
            // tbEdgeTrianglesTrimmedMeanPercent
            // 
            this.tbEdgeTrianglesTrimmedMeanPercent.Enabled = false;
            this.tbEdgeTrianglesTrimmedMeanPercent.ForeColor = System.Drawing.Color.Red;
            this.tbEdgeTrianglesTrimmedMeanPercent.Location = new System.Drawing.Point(316, 50);
            this.tbEdgeTrianglesTrimmedMeanPercent.Name = "tbEdgeTrianglesTrimmedMeanPercent";
            this.tbEdgeTrianglesTrimmedMeanPercent.Size = new System.Drawing.Size(60, 20);
            this.tbEdgeTrianglesTrimmedMeanPercent.TabIndex = 1;
            this.tbEdgeTrianglesTrimmedMeanPercent.Text = "5";
            this.tbEdgeTrianglesTrimmedMeanPercent.Visible = false;
            this.tbEdgeTrianglesTrimmedMeanPercent.Validating += new System.ComponentModel.CancelEventHandler(this.tbEdgeTrianglesTrimmedMeanPercent_Validating);
            // 
            // rbEdgeTrianglesUseTrimmedMean
            // 
            this.rbEdgeTrianglesUseTrimmedMean.AutoSize = true;
            this.rbEdgeTrianglesUseTrimmedMean.Enabled = false;
            this.rbEdgeTrianglesUseTrimmedMean.ForeColor = System.Drawing.Color.Red;
            this.rbEdgeTrianglesUseTrimmedMean.Location = new System.Drawing.Point(200, 51);
            this.rbEdgeTrianglesUseTrimmedMean.Name = "rbEdgeTrianglesUseTrimmedMean";
            this.rbEdgeTrianglesUseTrimmedMean.Size = new System.Drawing.Size(109, 17);
            this.rbEdgeTrianglesUseTrimmedMean.TabIndex = 0;
            this.rbEdgeTrianglesUseTrimmedMean.Text = "Trimmed Mean %:";
            this.rbEdgeTrianglesUseTrimmedMean.UseVisualStyleBackColor = true;
            this.rbEdgeTrianglesUseTrimmedMean.Visible = false;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cbDynamicDifferential);
            this.groupBox1.Controls.Add(this.lblTopSurfaceName);
            this.groupBox1.Controls.Add(this.cbxTopSurfaceName);
            this.groupBox1.Location = new System.Drawing.Point(12, 43);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(400, 81);
            this.groupBox1.TabIndex = 61;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Dynamic Differential";
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            this.errorProvider1.RightToLeft = true;
            // 
            // BuildSurfacesView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(816, 623);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.groupBox5);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.label18);
            this.Controls.Add(this.cbxStratumSurfaceGeologyField);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BuildSurfacesView";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Build Stratum Surfaces";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.BuildSurfacesView_FormClosed);
            this.Load += new System.EventHandler(this.BuildSurfacesView_Load);
            this.Shown += new System.EventHandler(this.BuildSurfacesView_Shown);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.groupBox7.ResumeLayout(false);
            this.groupBox7.PerformLayout();
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnBuildSurfaces;
        private System.Windows.Forms.ComboBox cbxStratumSurfaceGeologyField;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.CheckBox cbBuildTopSurface;
        private System.Windows.Forms.CheckBox cbBuildStratumSurfaces;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.Button btnHelp;
        private System.Windows.Forms.CheckBox cbDynamicDifferential;
        private System.Windows.Forms.Label lblTopSurfaceName;
        private System.Windows.Forms.ComboBox cbxTopSurfaceName;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RichTextBox richTextBox2;
        private System.Windows.Forms.RichTextBox richTextBox1;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.TextBox tbLensExtensionPercent;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.RadioButton rbMatchStrataByDepth;
        private System.Windows.Forms.RadioButton rbMatchStrataByElevation;
        private System.Windows.Forms.ErrorProvider errorProvider1;
        private System.Windows.Forms.Button btnSelectNone;
        private System.Windows.Forms.Button btnSelectAll;
        private System.Windows.Forms.Button btnBuildLensSurfaces;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.RadioButton rbExtensionPointCalculateElevationFromStratumSlope;
        private System.Windows.Forms.RadioButton rbExtensionPointCopyStratumElevation;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RadioButton rbInsertPointCalculateElevationFromStratumSlope;
        private System.Windows.Forms.RadioButton rbInsertPointCopyStratumElevation;
        private System.Windows.Forms.RadioButton rbInsertPointCopyStratumDepth;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.TextBox tbEdgeTrianglesTrimmedMeanPercent;
        private System.Windows.Forms.TextBox tbEdgeTrianglesMaximumLength;
        private System.Windows.Forms.RadioButton rbEdgeTrianglesUseTrimmedMean;
        private System.Windows.Forms.RadioButton rbEdgeTrianglesUseMaximumLength;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.CheckBox cbTrimEdgeTriangles;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.RadioButton rbExtensionPointDistanceUserDefined;
        private System.Windows.Forms.RadioButton rbExtensionPointDistanceRelative;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox tbExtensionPointDistance;
        private System.Windows.Forms.GroupBox groupBox7;
        private System.Windows.Forms.CheckBox cbShowLensPolylines;
        private System.Windows.Forms.RadioButton rbLensPolylines3d;
        private System.Windows.Forms.RadioButton rbLensPolylines2d;
        private System.Windows.Forms.DataGridViewCheckBoxColumn cbBuildSurface;
        private System.Windows.Forms.DataGridViewTextBoxColumn SurfaceName;
        private System.Windows.Forms.Label label6;
    }
}
