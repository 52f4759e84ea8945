/*
 * Class tree of the work time reference that creates every class as a WorkTimeType and offers
 * lookups for the seven known classes by GUID.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.WorkTime
{
    public class WorkTimeTypes : SpecialClassTree<WorkTimeType>
    {
        /// <summary>
        /// These GUIDs are the keys that the WorkTimeType flags and the lookup properties below
        /// pass to IsInherit and Find.
        /// </summary>
        public class Keys
        {
            public static readonly Guid
            WorkTime = new Guid("b2f12ed4-a73f-49b8-adfc-27e4e02e430e"),
            Yearly = new Guid("0c25161c-5c36-4027-9aec-8f755d8be5e6"),
            Daily = new Guid("31d854a9-1ac5-4128-b71e-ccd118411c15"),
            Monthely = new Guid("64a85002-9cfd-49ec-8397-e22e8de56157"),
            Weekl = new Guid("50bf7978-fb15-4fcf-b9bc-e1e2eae66741"),
            Date = new Guid("c6a05d7c-36f6-48e6-bd6e-7ab242224b0c"),
            Periodical = new Guid("5b324cd2-ebb6-4d90-8f08-b1a5c9d793b6");
        }

        internal WorkTimeTypes(ParameterGroup group) : base(group) { }

        /// <summary>
        /// Each property calls Find on every access; nothing is cached.
        /// </summary>
        public WorkTimeType WorkTime { get { return Find(Keys.WorkTime); } }
        public WorkTimeType Yearly { get { return Find(Keys.Yearly); } }
        public WorkTimeType Daily { get { return Find(Keys.Daily); } }
        public WorkTimeType Monthely { get { return Find(Keys.Monthely); } }
        public WorkTimeType Weekl { get { return Find(Keys.Weekl); } }
        public WorkTimeType Date { get { return Find(Keys.Date); } }
        public WorkTimeType Periodical { get { return Find(Keys.Periodical); } }

        /// <summary>
        /// classGuid is ignored: all classes share one CLR type and differ only by the keys they
        /// inherit.
        /// </summary>
        protected override WorkTimeType CreateClassObject(Guid classGuid)
        {
            return new WorkTimeType(this);
        }
    }
}
