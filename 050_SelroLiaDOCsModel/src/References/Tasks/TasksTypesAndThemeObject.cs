/*
 * Builds the class tree of task types for the tasks reference, with two fixed classes, Task and
 * Theme, found by GUID keys. Each TasksType reports which of those it inherits from. ThemeObject
 * is a reference object belonging to the tasks reference.
 */
using System;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Collections;
using SelroLia.DOCs.Common.Tasks;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References.CommonSettings;
using SelroLia.DOCs.Model.References.Folders;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Tasks
{
    public class TasksType : ClassObject
    {
        internal TasksType(TasksTypes owner) : base(owner)
        {
        }

        public new TasksTypes Classes => (TasksTypes)base.Classes;

        /// <summary>
        /// Each check is independent, so a class can be tested against both keys.
        /// </summary>
        public bool IsTask => IsInherit(TasksTypes.Keys.Task);

        public bool IsTheme => IsInherit(TasksTypes.Keys.Theme);
    }

    public class TasksTypes : SpecialClassTree<TasksType>
    {
        internal TasksTypes(ParameterGroup group) : base(group)
        {
        }

        /// <summary>
        /// classGuid is not used; every node in this tree is a TasksType owned by this tree.
        /// </summary>
        protected override TasksType CreateClassObject(Guid classGuid)
        {
            return new TasksType(this);
        }

        public TasksType Task => Find(Keys.Task);

        public TasksType Theme => Find(Keys.Theme);

        public static class Keys
        {
            public static readonly Guid Theme = new Guid("30c27daf-bf1e-4932-a07c-e37c2e2e3203");
            public static readonly Guid Task = new Guid("a77b1887-182a-474e-97a5-0ab616f973ba");
        }
    }

    public class ThemeObject : TasksReferenceObject
    {
        internal ThemeObject(TasksReference reference) : base(reference)
        {
        }
    }
}
