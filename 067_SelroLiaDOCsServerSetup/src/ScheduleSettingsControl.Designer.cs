namespace SelroLia.DOCs.ServerSetup
{
    partial class ScheduleSettingsControl
    {
        private System.ComponentModel.IContainer components = null;

        public DevExpress.XtraEditors.TimeEdit tePerDay;
        public DevExpress.XtraEditors.CheckEdit chSunday;
        public DevExpress.XtraEditors.CheckEdit chSaturday;
        public DevExpress.XtraEditors.CheckEdit chFriday;
        public DevExpress.XtraEditors.CheckEdit chThursday;
        public DevExpress.XtraEditors.CheckEdit chWednesday;
        public DevExpress.XtraEditors.CheckEdit chTuesday;
        public DevExpress.XtraEditors.CheckEdit chMonday;
        public DevExpress.XtraEditors.LabelControl lc1;
        public DevExpress.XtraEditors.ComboBoxEdit cbFrequency;
        public DevExpress.XtraEditors.LabelControl lс2;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScheduleSettingsControl));
            this.tePerDay = new DevExpress.XtraEditors.TimeEdit();
            this.chSunday = new DevExpress.XtraEditors.CheckEdit();
            this.chSaturday = new DevExpress.XtraEditors.CheckEdit();
            this.chFriday = new DevExpress.XtraEditors.CheckEdit();
            this.chThursday = new DevExpress.XtraEditors.CheckEdit();
            this.chWednesday = new DevExpress.XtraEditors.CheckEdit();
            this.chTuesday = new DevExpress.XtraEditors.CheckEdit();
            this.chMonday = new DevExpress.XtraEditors.CheckEdit();
            this.lc1 = new DevExpress.XtraEditors.LabelControl();
            this.cbFrequency = new DevExpress.XtraEditors.ComboBoxEdit();
            this.lс2 = new DevExpress.XtraEditors.LabelControl();
            ((System.ComponentModel.ISupportInitialize)(this.tePerDay.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chSunday.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chSaturday.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chFriday.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chThursday.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chWednesday.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chTuesday.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chMonday.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbFrequency.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // tePerDay
            // 
            resources.ApplyResources(this.tePerDay, "tePerDay");
            this.tePerDay.Name = "tePerDay";
            this.tePerDay.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton()});
            // 
            // chSunday
            // 
            resources.ApplyResources(this.chSunday, "chSunday");
            this.chSunday.Name = "chSunday";
            this.chSunday.Properties.Caption = resources.GetString("chSunday.Properties.Caption");
            this.chSunday.EditValueChanged += new System.EventHandler(this.ch_CheckedChanged);
            // 
            // chSaturday
            // 
            resources.ApplyResources(this.chSaturday, "chSaturday");
            this.chSaturday.Name = "chSaturday";
            this.chSaturday.Properties.Caption = resources.GetString("chSaturday.Properties.Caption");
            this.chSaturday.EditValueChanged += new System.EventHandler(this.ch_CheckedChanged);
            // 
            // chFriday
            // 
            resources.ApplyResources(this.chFriday, "chFriday");
            this.chFriday.Name = "chFriday";
            this.chFriday.Properties.Caption = resources.GetString("chFriday.Properties.Caption");
            this.chFriday.EditValueChanged += new System.EventHandler(this.ch_CheckedChanged);
            // 
            // chThursday
            // 
            resources.ApplyResources(this.chThursday, "chThursday");
            this.chThursday.Name = "chThursday";
            this.chThursday.Properties.Caption = resources.GetString("chThursday.Properties.Caption");
            this.chThursday.EditValueChanged += new System.EventHandler(this.ch_CheckedChanged);
            // 
            // chWednesday
            // 
            resources.ApplyResources(this.chWednesday, "chWednesday");
            this.chWednesday.Name = "chWednesday";
            this.chWednesday.Properties.Caption = resources.GetString("chWednesday.Properties.Caption");
            this.chWednesday.EditValueChanged += new System.EventHandler(this.ch_CheckedChanged);
            // 
            // chTuesday
            // 
            resources.ApplyResources(this.chTuesday, "chTuesday");
            this.chTuesday.Name = "chTuesday";
            this.chTuesday.Properties.Caption = resources.GetString("chTuesday.Properties.Caption");
            this.chTuesday.EditValueChanged += new System.EventHandler(this.ch_CheckedChanged);
            // 
            // chMonday
            // 
            resources.ApplyResources(this.chMonday, "chMonday");
            this.chMonday.Name = "chMonday";
            this.chMonday.Properties.Caption = resources.GetString("chMonday.Properties.Caption");
            this.chMonday.EditValueChanged += new System.EventHandler(this.ch_CheckedChanged);
            // 
            // lc1
            // 
            resources.ApplyResources(this.lc1, "lc1");
            this.lc1.Name = "lc1";
            // 
            // cbFrequency
            // 
            resources.ApplyResources(this.cbFrequency, "cbFrequency");
            this.cbFrequency.Name = "cbFrequency";
            this.cbFrequency.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("cbFrequency.Properties.Buttons"))))});
            this.cbFrequency.Properties.Items.AddRange(new object[] {
                resources.GetString("cbFrequency.Properties.Items"),
                resources.GetString("cbFrequency.Properties.Items1"),
                resources.GetString("cbFrequency.Properties.Items2")});
            // 
            // lс2
            // 
            resources.ApplyResources(this.lс2, "lс2");
            this.lс2.Name = "lс2";
            // 
            // ScheduleSettingsControl
            // 
            this.Appearance.BackColor = ((System.Drawing.Color)(resources.GetObject("ScheduleSettingsControl.Appearance.BackColor")));
            this.Appearance.Options.UseBackColor = true;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lс2);
            this.Controls.Add(this.cbFrequency);
            this.Controls.Add(this.lc1);
            this.Controls.Add(this.tePerDay);
            this.Controls.Add(this.chSunday);
            this.Controls.Add(this.chSaturday);
            this.Controls.Add(this.chFriday);
            this.Controls.Add(this.chThursday);
            this.Controls.Add(this.chWednesday);
            this.Controls.Add(this.chTuesday);
            this.Controls.Add(this.chMonday);
            this.Name = "ScheduleSettingsControl";
            ((System.ComponentModel.ISupportInitialize)(this.tePerDay.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chSunday.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chSaturday.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chFriday.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chThursday.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chWednesday.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chTuesday.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chMonday.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbFrequency.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
