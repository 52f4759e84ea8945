/*
 * Wraps the work time reference, identified by a fixed GUID, and maps each class of its
 * WorkTimeTypes tree to a matching object type. The nested Factory builds the reference and the
 * tree from a master parameter group.
 */
using System;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.WorkTime
{
    public class WorkTimeReference : SpecialReference<WorkTimeReferenceObject>
    {
        [Obsolete]
        public WorkTimeReference()
            // ReSharper disable once UseObjectOrCollectionInitializer
            : base(new Guid("ae95aab2-269a-4f4a-bbc6-23cfada9d2c6"))
        {
        }

        /// <summary>
        /// Uses the same GUID as the obsolete parameterless constructor.
        /// </summary>
        public WorkTimeReference(ServerConnection connection)
            : base(connection, new Guid("ae95aab2-269a-4f4a-bbc6-23cfada9d2c6"))
        {
        }

        /// <summary>
        /// Used only by Factory.CreateReference.
        /// </summary>
        private WorkTimeReference(ParameterGroup masterGroup)
            : base(masterGroup)
        {
        }

        public WorkTimeTypes Classes { get { return (WorkTimeTypes)base.Classes; } }

        protected override WorkTimeReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            var type = classObject as WorkTimeType;

            // Class objects that are not WorkTimeType yield null.
            if (type == null)
                return null;

            // The checks run in a fixed order and the first match wins. A class that passes both
            // IsPeriodical and IsDaily becomes Periodical, so reordering the checks changes which
            // type such a class gets.
            if (type.IsPeriodical)
                return new Periodical(this);
            else if (type.IsDate)
                return new DateWorkingTime(this);
            else if (type.IsWeekl)
                return new WeeklyObject(this);
            else if (type.IsMonthely)
                return new MonthelyObject(this);
            else if (type.IsDaily)
                return new DailyObject(this);
            else if (type.IsYearly)
                return new YearlyObject(this);
            else if (type.IsWorkTime)
                return new WorkTimeReferenceObject(this);

            // Any WorkTimeType that passes none of the flags still gets a plain
            // WorkTimeReferenceObject.
            return new WorkTimeReferenceObject(this);
        }

        public class Factory : SpecialReferenceFactory<WorkTimeReference, WorkTimeTypes>
        {
            internal Factory()
            {
            }

            public override WorkTimeReference CreateReference(ParameterGroup masterGroup)
            {
                return new WorkTimeReference(masterGroup);
            }

            public override WorkTimeTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new WorkTimeTypes(masterGroup);
            }
        }
    }
}
