/*
 * Shows and edits a weekly schedule: one check box per weekday plus a time-of-day editor.
 * DayCheckBoxChecked and SetDayCheckState map System.DayOfWeek onto the seven boxes, and the
 * legacy setters fill the control from a day bit mask and an HHMMSS string. ch_CheckedChanged
 * keeps at least one day checked while the control is enabled.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace SelroLia.DOCs.ServerSetup
{
    public partial class ScheduleSettingsControl : DevExpress.XtraEditors.XtraUserControl
    {
        public ScheduleSettingsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Flag values follow the same layout as the legacy mask read by SetLegacyWeekDays: Sunday
        /// is bit 0 through Saturday at bit 6.
        /// </summary>
        [Flags]
        private enum DayOfWeek
        {
            None      = 0x00,
            Sunday    = 0x01,
            Monday    = 0x02,
            Tuesday   = 0x04,
            Wednesday = 0x08,
            Thursday  = 0x10,
            Friday    = 0x20,
            Saturday  = 0x40
        }

        public bool DayCheckBoxChecked(System.DayOfWeek day)
        {
            switch (day)
            {
                case System.DayOfWeek.Sunday: return this.chSunday.Checked;
                case System.DayOfWeek.Monday: return this.chMonday.Checked;
                case System.DayOfWeek.Tuesday: return this.chTuesday.Checked;
                case System.DayOfWeek.Wednesday: return this.chWednesday.Checked;
                case System.DayOfWeek.Thursday: return this.chThursday.Checked;
                case System.DayOfWeek.Friday: return this.chFriday.Checked;
                case System.DayOfWeek.Saturday: return this.chSaturday.Checked;
            }

            // Values outside Sunday..Saturday match no box and report unchecked.
            return false;
        }

        /// <summary>
        /// A value outside Sunday..Saturday leaves every box unchanged.
        /// </summary>
        public void SetDayCheckState(System.DayOfWeek day, bool check)
        {
            switch (day)
            {
                case System.DayOfWeek.Sunday: this.chSunday.Checked = check; break;
                case System.DayOfWeek.Monday: this.chMonday.Checked = check; break;
                case System.DayOfWeek.Tuesday: this.chTuesday.Checked = check; break;
                case System.DayOfWeek.Wednesday: this.chWednesday.Checked = check; break;
                case System.DayOfWeek.Thursday: this.chThursday.Checked = check; break;
                case System.DayOfWeek.Friday: this.chFriday.Checked = check; break;
                case System.DayOfWeek.Saturday: this.chSaturday.Checked = check; break;
            }
        }

        public DateTime TimeOfDay
        {
            get => this.tePerDay.Time;
            set => this.tePerDay.Time = value;
        }

        private void ch_CheckedChanged(object sender, EventArgs e)
        {
            // Checks all seven System.DayOfWeek values, so the warning appears only when the
            // change just made left no day checked; while the control is disabled, any state is
            // allowed.
            if (this.Enabled && !Enum.GetValues(typeof(System.DayOfWeek)).Cast<System.DayOfWeek>().Any(DayCheckBoxChecked))
            {
                DevExpress.XtraEditors.XtraMessageBox.Show(
                    this,
                    ServerSetup.Properties.Resources.DayNotSelectedError,
                    this.Text, 
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                ((DevExpress.XtraEditors.CheckEdit)sender).Checked = true;
            }
        }

        public void SetLegacyWeekDays(int value)
        {
            // Check the selected days before any box is cleared.
            for (int i = 0; i < 7; i++)
            {
                // Bit i maps to System.DayOfWeek i, so 0x22 sets Monday (bit 1) and Friday (bit
                // 5).
                if ((value & (1 << i)) != 0)
                    SetDayCheckState((System.DayOfWeek)i, true);
            }

            // Because ch_CheckedChanged re-checks a box when it sees none checked, the boxes are
            // cleared only after the new days are on; for example, going from Sunday alone to
            // Monday alone never passes through an empty set.
            this.chSunday.Checked    = ((value & 0x01) != 0);
            this.chMonday.Checked    = ((value & 0x02) != 0);
            this.chTuesday.Checked   = ((value & 0x04) != 0);
            this.chWednesday.Checked = ((value & 0x08) != 0);
            this.chThursday.Checked  = ((value & 0x10) != 0);
            this.chFriday.Checked    = ((value & 0x20) != 0);
            this.chSaturday.Checked  = ((value & 0x40) != 0);
        }

        public void SetLegacyTimeOfDay(string value)
        {
            // Null or anything shorter than six characters falls back to the current time.
            if (value == null || value.Length < 6)
            {
                this.tePerDay.Time = DateTime.Now;
                return;
            }

            // Expects HHMMSS, for example "143005" gives 14:30:05, and characters after the sixth
            // are ignored. A pair that fails to parse becomes 0, and an hour above 23 or a minute
            // or second above 59 makes the DateTime constructor throw.
            Int32.TryParse(value.Substring(0, 2), out int hour);
            Int32.TryParse(value.Substring(2, 2), out int minute);
            Int32.TryParse(value.Substring(4, 2), out int second);

            this.tePerDay.Time = new DateTime(1, 1, 1, hour, minute, second);
        }
    }
}
