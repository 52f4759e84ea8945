/*
 * The class tree for calendar changes. Its keys identify the root class and the work-day and
 * non-work-day classes. The lookup properties return those classes by key. Every class the tree
 * creates is a CalendarChangesType, so callers can cast any class in it and read its work-day
 * flags.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.CalendarChanges
{
    public class CalendarChangesTypes : SpecialClassTree<CalendarChangesType>
    {
        public class Keys
        {
            public static readonly Guid CalendarChangesClassObject = new Guid("751e602a-3542-4482-af40-ad78f90557ad");
            public static readonly Guid CalendarWorkClassObject = new Guid("3ca3e0f6-d08f-473c-a58a-d1a68987f16b");
            public static readonly Guid CalendarNonWorkClassObject = new Guid("322ad746-83f6-4f01-ac0b-e6b7b6a8f70c");
        }

        internal CalendarChangesTypes(ParameterGroup group)
            : base(group)
        {
        }

        public CalendarChangesType CalendarChangesClassObject
        {
            get
            {
                return Find(Keys.CalendarChangesClassObject);
            }
        }

        public CalendarChangesType CalendarWorkClassObject
        {
            get
            {
                return Find(Keys.CalendarWorkClassObject);
            }
        }

        public CalendarChangesType CalendarNonWorkClassObject
        {
            get
            {
                return Find(Keys.CalendarNonWorkClassObject);
            }
        }

        /// <summary>
        /// The guid is not used; every class in this tree gets the same type.
        /// </summary>
        protected override CalendarChangesType CreateClassObject(Guid classGuid)
        {
            return new CalendarChangesType(this);
        }
    }
}
