/*
 * A class within the calendar-changes tree. Its flags report whether it inherits from one of the
 * key classes in CalendarChangesTypes. IsWorkDay drives defaulting, recalculation and duration
 * checks in CalendarChangeObject.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.CalendarChanges
{
    public class CalendarChangesType : ClassObject
    {
        internal CalendarChangesType(CalendarChangesTypes owner)
            : base(owner)
        {
        }

        public new CalendarChangesTypes Classes
        {
            get
            {
                return (CalendarChangesTypes)base.Classes;
            }
        }

        public bool IsCalendarChangesClassObject
        {
            get
            {
                return base.IsInherit(CalendarChangesTypes.Keys.CalendarChangesClassObject);
            }
        }

        /// <summary>
        /// IsWorkDay and IsNonWorkDay are checked separately against different keys, so they are
        /// not forced to be opposites.
        /// </summary>
        public bool IsWorkDay
        {
            get
            {
                return base.IsInherit(CalendarChangesTypes.Keys.CalendarWorkClassObject);
            }
        }

        public bool IsNonWorkDay
        {
            get
            {
                return base.IsInherit(CalendarChangesTypes.Keys.CalendarNonWorkClassObject);
            }
        }
    }
}
