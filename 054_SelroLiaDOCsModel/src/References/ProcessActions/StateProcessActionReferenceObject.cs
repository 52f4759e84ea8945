/*
 * State action carrying a state name, a state guid and a one-to-many Executors relation. Changing
 * StateName rebuilds Name from a prefix given by the virtual GetDefaultActionName plus the state
 * name, so subclasses can change just the prefix. Executors are created either through
 * CreateListObject with a class guid or through the linked reference with a class object.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Processes.Resources;
using SelroLia.DOCs.Model.References.Links;

namespace SelroLia.DOCs.Model.References.ProcessActions
{
    public class StateProcessActionReferenceObject : BusinessProcessActionReferenceObject
    {
        public class FieldKeys
        {
            public static readonly Guid StateName = new Guid("abd8454a-98cd-4d77-9445-1c8ad62b0f04");
            public static readonly Guid StateGuid = new Guid("9045a6ad-b3d6-4420-967a-29e7b69289f9");
        }

        /// <summary>
        /// Derives from the base relation keys, so Process and the other inherited keys stay
        /// reachable under this name, with Executors added.
        /// </summary>
        public new class RelationKeys : ProcessActionReferenceObject.RelationKeys
        {
            public static readonly Guid Executors = new Guid("3f93b7c3-fdf2-4411-b342-dba16f927576");
        }

        internal StateProcessActionReferenceObject(ProcessActionsReference reference) : base(reference) { }

        public StringParameter StateName
        {
            get { return (StringParameter)this[FieldKeys.StateName]; }
        }

        public GuidParameter StateGuid
        {
            get { return (GuidParameter)this[FieldKeys.StateGuid]; }
        }

        /// <summary>
        /// Builds a new array on every call and keeps only the objects that are
        /// ExecutorReferenceObject.
        /// </summary>
        public ExecutorReferenceObject[] Executors
        {
            get { return ExecutorsLink.Objects.OfType<ExecutorReferenceObject>().ToArray(); }
        }

        internal OneToManyRelation ExecutorsLink
        {
            get { return Links.ToMany[RelationKeys.Executors]; }
        }

        public ExecutorReferenceObject CreateExecutor(Guid listObjectClass)
        {
            return (ExecutorReferenceObject)CreateListObject(RelationKeys.Executors, listObjectClass);
        }

        public ExecutorReferenceObject CreateExecutor(Classes.ClassObject listObjectClass)
        {
            return (ExecutorReferenceObject)Links.ToMany[RelationKeys.Executors].LinkReference.CreateReferenceObject(listObjectClass);
        }

        protected override void OnParameterChanged(Parameter p, object oldValue)
        {
            base.OnParameterChanged(p, oldValue);
            // Base handling runs first. Example: with StateName set to Review, Name becomes the
            // default prefix followed by ": Review", cut to the Name length.
            if (p.ParameterInfo.Guid == FieldKeys.StateName)
                Name.Value = StringsHelper.TrimMax(GetDefaultActionName() + ": " + StateName.Value, Name.ParameterInfo.Length, string.Empty);
        }

        protected virtual string GetDefaultActionName()
        {
            return SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.StateActionDefaultName;
        }
    }
}
