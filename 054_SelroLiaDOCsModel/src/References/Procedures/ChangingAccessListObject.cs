/*
 * Models changing-access lists. ChangingAccessListReference creates ChangingAccessListObject
 * entries through its nested Factory, and each entry owns a one-to-many group of AccessObject
 * children. Each entry also holds parameters for a target reference GUID, an object type and a
 * link path, and OnParameterChanged keeps these three consistent with each other. An entry sits
 * under a ChangingAccessObject, from which it takes its owning procedure and its modification
 * check. Validation, role gathering and prototype collection walk down from each entry to its
 * AccessObject children, passing along the same checkedItems set or map.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Access;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Procedures.Rules;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.References.Versions;
using SelroLia.DOCs.Model.Parameters;
using Guid = System.Guid;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Processes.Objects.Rules;
using Strings = SelroLia.DOCs.Model.Processes.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Procedures
{
    public class ChangingAccessListReference : SpecialReference<ChangingAccessListObject>
    {
        public static readonly Guid Guid = new Guid("038582b2-6f2e-477d-84a9-49bd69cdb4c8");

        private ChangingAccessListReference(Structure.ParameterGroup group)
            : base(group)
        {
        }

        /// <summary>
        /// Builds an entry only for the ChangingAccessListObjectType class and returns null for any
        /// other class object.
        /// </summary>
        protected override ChangingAccessListObject CreateReferenceObjectForClass(Classes.ClassObject classObject)
        {
            ChangingAccessListObject result = null;

            if (classObject is ChangingAccessListObjectType)
            {
                result = new ChangingAccessListObject(this);
            }

            return result;
        }

        public ChangingAccessListTypes Classes
        {
            // Null when the base class tree is not a ChangingAccessListTypes.
            get { return base.Classes as ChangingAccessListTypes; }
        }

        internal class Factory : SpecialReferenceFactory<ChangingAccessListReference, ChangingAccessListTypes>
        {
            public override ChangingAccessListReference CreateReference(Structure.ParameterGroup masterGroup)
            {
                return new ChangingAccessListReference(masterGroup);
            }

            public override ChangingAccessListTypes CreateClassTree(Structure.ParameterGroup masterGroup)
            {
                return new ChangingAccessListTypes(masterGroup);
            }
        }
    }

    internal static class ChangingAccessListClasses
    {
        public static readonly Guid ChangingAccessListObject = new Guid("119d4a4a-758c-4208-af2a-66f0f50449ae");
    }

    /// <summary>
    /// Класс объектов справочника "Права доступа".
    /// </summary>
    public class ChangingAccessListObjectType : Classes.ClassObject
    {
        internal ChangingAccessListObjectType(ChangingAccessListTypes owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Список типов прав доступа.
        /// </summary>
        public ChangingAccessListTypes Classes
        {
            get { return (ChangingAccessListTypes)base.Classes; }
        }
    }

    public class ChangingAccessListTypes : Classes.SpecialClassTree<ChangingAccessListObjectType>
    {
        internal ChangingAccessListTypes(Structure.ParameterGroup group)
            : base(group)
        {
        }

        protected override ChangingAccessListObjectType CreateClassObject(Guid classGuid)
        {
            return new ChangingAccessListObjectType(this);
        }
    }

    public class ChangingAccessListObject : SpecialReferenceObject<ChangingAccessListReference>, ISupportRoles
    {
        public static class Fields
        {
            public static readonly Guid Name = new Guid("3772f170-bbf1-467b-b105-26a53e245eb2");
            public static readonly Guid UseExistAccess = new Guid("1f554848-2f72-473e-89e1-bdebdb88ae4e");
            public static readonly Guid LinkPath = new Guid("83648b1e-3a5e-4633-ae4a-702c15aa8398");
            public static readonly Guid ReferenceGuid = new Guid("0982efeb-06bd-4b48-a5e9-7290e817f2fd");
            public static readonly Guid ObjectType = new Guid("a5292551-f623-444b-9201-edc7e4be802a");
        }

        public static class Groups
        {
            public static readonly Guid Accesses = new Guid("fa30401e-975a-40d4-9e9e-3e4e339e14d5");
        }

        /// <summary>
        /// Prototype GUID filled in by the copy manager through ref when changes begin; Guid.Empty
        /// means none is recorded or it has been cleared.
        /// </summary>
        private Guid _prototypeData;

        internal ChangingAccessListObject(ChangingAccessListReference reference)
            : base(reference)
        {
        }

        public OneToManyRelation AccessesLink
        {
            get { return Links.ToMany[Groups.Accesses]; }
        }

        public IEnumerable<AccessObject> GetAccesses()
        {
            return GetObjects(Groups.Accesses).OfType<AccessObject>();
        }

        public AccessObject AddAccess(AccessObject referenceObject)
        {
            // The as cast returns null if the added object is not an AccessObject.
            return this.AddLinkedObject(Groups.Accesses, referenceObject) as AccessObject;
        }

        public bool RemoveAccess(AccessObject referenceObject)
        {
            return this.RemoveLinkedObject(Groups.Accesses, referenceObject);
        }

        protected override void OnBeginChanges(bool isAdded)
        {
            base.OnBeginChanges(isAdded);
            ProcedureReferenceObject.CreateCopyManager.RegisterPrototype(this, ref this._prototypeData);
        }

        /// <summary>
        /// Keeps ObjectType and LinkPath valid for the current ReferenceGuid, and fills
        /// ReferenceGuid from a link path when no reference is set yet.
        /// </summary>
        protected override void OnParameterChanged(Parameter p, object oldValue)
        {
            base.OnParameterChanged(p, oldValue);

            if (p.ParameterInfo.Guid == Fields.ReferenceGuid)
            {
                // Clearing the reference also clears both values that depend on it.
                if (p.IsEmpty)
                {
                    this.ObjectType.Value = string.Empty;
                    this.LinkPath.Value = string.Empty;
                }
                else
                {
                    if (!this.ObjectType.IsEmpty)
                    {
                        // ObjectType is kept only if the reference is found in the catalog and its
                        // class tree finds a class by the ObjectType string.
                        var referenceInfo = this.Reference.Connection.ReferenceCatalog.Find((Guid)p.Value);

                        if (referenceInfo == null || referenceInfo.Classes.AllClasses.Find(this.ObjectType.Value) == null)
                        {
                            this.ObjectType.Value = string.Empty;
                        }
                    }

                    ReferencePath referencePath;

                    // The link path is dropped if it cannot be parsed or its master group is not
                    // the new reference. For example, changing ReferenceGuid from A to B while
                    // LinkPath parses to master group A empties LinkPath.
                    if (!this.LinkPath.IsEmpty && (!ReferencePath.TryParse(this.LinkPath.Value, this.Reference.Connection, out referencePath) || referencePath.MasterGroup.Guid != (Guid)p.Value))
                    {
                        this.LinkPath.Value = string.Empty;
                    }
                }
            }
            else
            {
                // A link path set while no reference is chosen supplies the reference from its
                // master group; a path that fails to parse changes nothing.
                if (p.ParameterInfo.Guid == Fields.LinkPath && this.ReferenceGuid.IsEmpty)
                {
                    ReferencePath referencePath;

                    if (ReferencePath.TryParse(p.GetString(), this.Reference.Connection, out referencePath))
                    {
                        this.ReferenceGuid.Value = referencePath.MasterGroup.Guid;
                    }
                }
            }
        }

        public override bool IsModified
        {
            // Here the master is taken as the StateObject directly, one level up, and the cast
            // throws if it is anything else.
            get { return base.IsModified || ((StateObject)MasterObject).CheckIsModified(this); }
        }

        /// <summary>
        /// Параметр "Использовать существующие разрешения".
        /// </summary>
        public BooleanParameter UseExistAccess
        {
            get { return this.ParameterValues[Fields.UseExistAccess] as BooleanParameter; }
        }

        public StringParameter Name
        {
            get { return this.ParameterValues[Fields.Name] as StringParameter; }
        }

        public StringParameter LinkPath
        {
            get { return this.ParameterValues[Fields.LinkPath] as StringParameter; }
        }

        public StringParameter ObjectType
        {
            get { return this.ParameterValues[Fields.ObjectType] as StringParameter; }
        }

        public GuidParameter ReferenceGuid
        {
            get { return this.ParameterValues[Fields.ReferenceGuid] as GuidParameter; }
        }

        public ProcedureReferenceObject OwnerProcedure
        {
            // Requires the master to be a ChangingAccessObject; otherwise the as cast gives null
            // and the member access throws NullReferenceException.
            get { return (MasterObject as ChangingAccessObject).OwnerProcedure; }
        }

        /// <summary>
        /// Fails with a single ToManyRelation detail when the entry has no access children;
        /// otherwise it merges each child's result through RuleMainParameterManager.Append.
        /// </summary>
        internal CheckRuleResult IsMainParametersSet(HashSet<Guid> checkedItems)
        {
            if (checkedItems.Contains(Guid))
            {
                return CheckRuleResult.Success;
            }

            // Marked before the children run, so a child walk that leads back here stops at the
            // guard above.
            checkedItems.Add(Guid);

            var accesses = MasterObject as ChangingAccessObject;
            var accessObjects = GetAccesses().ToArray();

            if (accessObjects.Length == 0)
            {
                // Returns early, so an empty list yields only this one detail.
                return CheckRuleResult.Get(new FailureRuleResultDetail(string.Format(Strings.Texts.StateFailureRuleDetailNameFormat, accesses, accesses.OwnerProcedure), string.Format(Strings.Texts.NoListObjectListException, accesses.ChangingAccessesLink.LinkGroup.Name, this, this.AccessesLink.LinkGroup.Name), DetailTypes.ToManyRelation));
            }
            
            var failureDetails = new List<FailureRuleResultDetail>();

            foreach (var accessObject in accessObjects)
            {
                // Every child gets the same set, so an AccessObject reached again through another
                // path is not rechecked.
                RuleMainParameterManager.Append(accessObject.IsMainParametersSet(checkedItems), failureDetails);
            }
            
            return CheckRuleResult.Get(failureDetails);
        }

        /// <summary>
        /// Returns the union of the children's roles in first-seen order, with duplicates removed
        /// by List.Contains; an entry already visited gives an empty list.
        /// </summary>
        public IEnumerable<UserReferenceObject> GetSetRoles(HashSet<Guid> checkedItems, bool isOnlyGeneral)
        {
            var roles = new List<UserReferenceObject>();

            if (checkedItems.Add(Guid))
            {
                var accesses = GetAccesses().ToArray();

                if (accesses.Length > 0)
                {
                    foreach (var access in accesses)
                    {
                        foreach (var role in access.GetSetRoles(checkedItems, isOnlyGeneral))
                        {
                            if (!roles.Contains(role))
                            {
                                roles.Add(role);
                            }
                        }
                    }
                }
            }

            return roles;
        }

        /// <summary>
        /// Reports this entry's prototype mapping and then each AccessObject child's, applying the
        /// same delete flag to all.
        /// </summary>
        internal void GetPrototypeData(Dictionary<Guid, Guid> map, bool deletePrototypeData)
        {
            if (this._prototypeData != Guid.Empty)
            {
                // если ReferenceObject был скопирован из другого
                map.Add(this._prototypeData, this.Guid);
            }

            if (deletePrototypeData)
            {
                this._prototypeData = Guid.Empty;
            }

            // Children are read from AccessesLink.Objects, so each linked AccessObject adds its
            // own entry to the same map.
            foreach (var accessObject in this.AccessesLink.Objects.OfType<AccessObject>())
            {
                accessObject.GetPrototypeData(map, deletePrototypeData);
            }
        }
    }
}
