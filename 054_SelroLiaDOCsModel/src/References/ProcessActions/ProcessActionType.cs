/*
 * Defines the class tree for process actions. ProcessActionTypes holds six fixed class keys and
 * one lookup property per key, each calling Find. Every node it creates is a ProcessActionType.
 * Each Is... flag on a node passes one of those keys to IsInherit, and ProcessActionsReference
 * uses these flags to decide which reference object to build for a class.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;
namespace SelroLia.DOCs.Model.References.ProcessActions
{
    /// <summary>
    /// A node of the ProcessActionTypes tree. Its constructor is internal, so nodes come from the
    /// tree's CreateClassObject.
    /// </summary>
    public class ProcessActionType : ClassObject
    {
        /// <summary>
        /// Narrows the inherited Classes to the tree type. A node built by the constructor below is
        /// owned by a ProcessActionTypes.
        /// </summary>
        public new ProcessActionTypes Classes
        {
            get { return (ProcessActionTypes)base.Classes; }
        }

        public Boolean IsProcessActionType
        {
            get { return IsInherit(ProcessActionTypes.Keys.ProcessActionType); }
        }

        public Boolean IsBusinessProcessActionType
        {
            get { return IsInherit(ProcessActionTypes.Keys.BusinessProcessActionType); }
        }

        public Boolean IsRunProcessActionType
        {
            get { return IsInherit(ProcessActionTypes.Keys.RunProcessActionType); }
        }

        public Boolean IsStateProcessActionType
        {
            get { return IsInherit(ProcessActionTypes.Keys.StateProcessActionType); }
        }

        public Boolean IsDurationStateProcessActionType
        {
            get { return IsInherit(ProcessActionTypes.Keys.DurationStateProcessActionType); }
        }

        public Boolean IsUserStateProcessActionType
        {
            get { return IsInherit(ProcessActionTypes.Keys.UserStateProcessActionType); }
        }

        internal ProcessActionType(ProcessActionTypes owner)
            : base(owner) { }
    }

    public class ProcessActionTypes : SpecialClassTree<ProcessActionType>
    {
        /// <summary>
        /// Fixed class identifiers. The flags on ProcessActionType and the lookup properties below
        /// use these same values.
        /// </summary>
        public class Keys
        {
            public static readonly Guid ProcessActionType = new Guid("031899d4-6f6b-483e-815e-0b0cfe4e01ac");
            public static readonly Guid BusinessProcessActionType = new Guid("12403062-4e7e-4e59-b8a0-55821f1e4698");
            public static readonly Guid RunProcessActionType = new Guid("10a2f0f3-3947-4bcf-8bfd-b27dcf7d7d04");
            public static readonly Guid StateProcessActionType = new Guid("5505cf81-c0c3-46c1-9116-38b7a1b2d441");
            public static readonly Guid DurationStateProcessActionType = new Guid("c868b33e-327b-4ed3-b7bb-629e4188b178");
            public static readonly Guid UserStateProcessActionType = new Guid("ed731de4-2568-4148-94c8-a15634a0303b");
        }

        /// <summary>
        /// Each lookup property calls Find on every access and caches nothing here, which is why
        /// ProcessActionsReference keeps its own copies of the state types.
        /// </summary>
        public ProcessActionType ProcessActionType
        {
            get { return Find(Keys.ProcessActionType); }
        }

        public ProcessActionType BusinessProcessActionType
        {
            get { return Find(Keys.BusinessProcessActionType); }
        }

        public ProcessActionType RunProcessActionType
        {
            get { return Find(Keys.RunProcessActionType); }
        }

        public ProcessActionType StateProcessActionType
        {
            get { return Find(Keys.StateProcessActionType); }
        }

        public ProcessActionType DurationStateProcessActionType
        {
            get { return Find(Keys.DurationStateProcessActionType); }
        }

        public ProcessActionType UserStateProcessActionType
        {
            get { return Find(Keys.UserStateProcessActionType); }
        }

        internal ProcessActionTypes(ParameterGroup group)
            : base(group) { }

        /// <summary>
        /// classGuid is ignored, so every class in this tree becomes a plain ProcessActionType
        /// whatever its key. The specific subtype is told apart later through the Is... flags.
        /// </summary>
        protected override ProcessActionType CreateClassObject(Guid classGuid)
        {
            return new ProcessActionType(this);
        }
    }
}
