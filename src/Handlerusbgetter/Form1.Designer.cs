namespace Handlerusbgetter
{
    partial class Form1
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private  System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.listBoxdisplay = new System.Windows.Forms.ListBox();
            this.buttonlink = new System.Windows.Forms.Button();
            this.colorDialog1 = new System.Windows.Forms.ColorDialog();
            this.comboBoxcom = new System.Windows.Forms.ComboBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.dataGridView2 = new System.Windows.Forms.DataGridView();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.buttoneraseall = new System.Windows.Forms.Button();
            this.buttongetrecord = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.NONUMBER = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CountryID = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.NationalID = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colorDialog2 = new System.Windows.Forms.ColorDialog();
            this.buttontotxt = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView2)).BeginInit();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // listBoxdisplay
            // 
            resources.ApplyResources(this.listBoxdisplay, "listBoxdisplay");
            this.listBoxdisplay.FormattingEnabled = true;
            this.listBoxdisplay.Name = "listBoxdisplay";
            // 
            // buttonlink
            // 
            resources.ApplyResources(this.buttonlink, "buttonlink");
            this.buttonlink.Name = "buttonlink";
            this.buttonlink.UseVisualStyleBackColor = true;
            this.buttonlink.Click += new System.EventHandler(this.buttonlink_Click);
            // 
            // comboBoxcom
            // 
            resources.ApplyResources(this.comboBoxcom, "comboBoxcom");
            this.comboBoxcom.FormattingEnabled = true;
            this.comboBoxcom.Name = "comboBoxcom";
            this.comboBoxcom.DropDown += new System.EventHandler(this.comboxcomdropdown);
            // 
            // groupBox2
            // 
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Controls.Add(this.dataGridView2);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // dataGridView2
            // 
            resources.ApplyResources(this.dataGridView2, "dataGridView2");
            this.dataGridView2.AllowUserToAddRows = false;
            this.dataGridView2.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView2.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewTextBoxColumn1,
            this.dataGridViewTextBoxColumn2});
            this.dataGridView2.MultiSelect = false;
            this.dataGridView2.Name = "dataGridView2";
            this.dataGridView2.RowHeadersVisible = false;
            this.dataGridView2.RowTemplate.Height = 23;
            // 
            // dataGridViewTextBoxColumn1
            // 
            resources.ApplyResources(this.dataGridViewTextBoxColumn1, "dataGridViewTextBoxColumn1");
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.dataGridViewTextBoxColumn2, "dataGridViewTextBoxColumn2");
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            // 
            // buttoneraseall
            // 
            resources.ApplyResources(this.buttoneraseall, "buttoneraseall");
            this.buttoneraseall.Name = "buttoneraseall";
            this.buttoneraseall.UseVisualStyleBackColor = true;
            this.buttoneraseall.Click += new System.EventHandler(this.buttoneraseall_Click);
            // 
            // buttongetrecord
            // 
            resources.ApplyResources(this.buttongetrecord, "buttongetrecord");
            this.buttongetrecord.Name = "buttongetrecord";
            this.buttongetrecord.UseVisualStyleBackColor = true;
            this.buttongetrecord.Click += new System.EventHandler(this.buttongetrecord_Click);
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.dataGridView1);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // dataGridView1
            // 
            resources.ApplyResources(this.dataGridView1, "dataGridView1");
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.NONUMBER,
            this.CountryID,
            this.NationalID});
            this.dataGridView1.MultiSelect = false;
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.RowTemplate.Height = 23;
            // 
            // NONUMBER
            // 
            resources.ApplyResources(this.NONUMBER, "NONUMBER");
            this.NONUMBER.Name = "NONUMBER";
            // 
            // CountryID
            // 
            resources.ApplyResources(this.CountryID, "CountryID");
            this.CountryID.Name = "CountryID";
            // 
            // NationalID
            // 
            this.NationalID.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.NationalID.FillWeight = 200F;
            resources.ApplyResources(this.NationalID, "NationalID");
            this.NationalID.Name = "NationalID";
            // 
            // buttontotxt
            // 
            resources.ApplyResources(this.buttontotxt, "buttontotxt");
            this.buttontotxt.Name = "buttontotxt";
            this.buttontotxt.UseVisualStyleBackColor = true;
            this.buttontotxt.Click += new System.EventHandler(this.buttontotxt_Click);
            // 
            // button3
            // 
            resources.ApplyResources(this.button3, "button3");
            this.button3.Name = "button3";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // Form1
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.listBoxdisplay);
            this.Controls.Add(this.buttonlink);
            this.Controls.Add(this.comboBoxcom);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.buttoneraseall);
            this.Controls.Add(this.buttongetrecord);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.buttontotxt);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.label1);
            this.Name = "Form1";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Onclosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.groupBox2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView2)).EndInit();
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ListBox listBoxdisplay;
        private System.Windows.Forms.Button buttonlink;
        private System.Windows.Forms.ColorDialog colorDialog1;
        private System.Windows.Forms.ComboBox comboBoxcom;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.DataGridView dataGridView2;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private System.Windows.Forms.Button buttoneraseall;
        private System.Windows.Forms.Button buttongetrecord;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.DataGridViewTextBoxColumn NONUMBER;
        private System.Windows.Forms.DataGridViewTextBoxColumn CountryID;
        private System.Windows.Forms.DataGridViewTextBoxColumn NationalID;
        private System.Windows.Forms.ColorDialog colorDialog2;
        private System.Windows.Forms.Button buttontotxt;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.Label label1;
    }
}
