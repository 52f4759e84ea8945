/*
 * Handles one access entry in a changing-access list. It exposes typed parameter values (an access
 * group GUID, an as-group flag, a direction byte and a name) and a one-to-one Subject link to a
 * user object. Its master is a ChangingAccessListObject, whose own master is a StateObject, and
 * the modification check and parameter overrides read from that StateObject. The parent list calls
 * IsMainParametersSet and GetSetRoles, passing one checkedItems set so each object is handled once
 * per walk. A prototype GUID is registered when changes begin and is later reported by
 * GetPrototypeData into a prototype-to-copy map.
 */
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Access;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.Procedures.Rules;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.References.Versions;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;

using Strings = SelroLia.DOCs.Model.Processes.Resources.Strings;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Processes.Parameters;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Processes.Objects.Rules;
using Guid = System.Guid;
using SelroLia.DOCs.Model.Processes.Resources;

namespace SelroLia.DOCs.Model.References.Procedures
{
    public class AccessObject : SpecialReferenceObject<AccessesReference>, ISupportRoles
    {
        public static class Fields
        {
            public static readonly Guid Name = new Guid("46f188aa-5c0c-4ddc-9ba9-783045fa01ff");
            public static readonly Guid Access = new Guid("857663b1-0bf1-4498-af4a-4031e536b15e");
            public static readonly Guid AsGroup = new Guid("2be90238-45c0-41eb-b798-719e4a3ea337");
            public static readonly Guid AccessDirection = new Guid("420ec0e1-3776-4ee5-a58e-2a497e004496");
        }

        public static class Relations
        {
            public static readonly Guid Subject = new Guid("4f0ed8bc-7266-4e62-9dc7-44f85c28f33b");
        }

        /// <summary>
        /// Prototype GUID that CreateCopyManager.RegisterPrototype writes through a ref parameter;
        /// Guid.Empty means none is recorded or it has been cleared by GetPrototypeData.
        /// </summary>
        private Guid _prototypeData;

        internal AccessObject(AccessesReference reference)
            : base(reference)
        {
        }

        public override bool IsModified
        {
            // Also reports a change when the StateObject two masters up says so for this object;
            // the cast throws InvalidCastException if MasterObject.MasterObject is not a
            // StateObject.
            get { return base.IsModified || ((StateObject)MasterObject.MasterObject).CheckIsModified(this); }
        }

        public GuidParameter Access
        {
            get { return (GuidParameter)ParameterValues[Fields.Access]; }
        }

        public BooleanParameter AsGroup
        {
            get { return (BooleanParameter)ParameterValues[Fields.AsGroup]; }
        }

        public ByteParameter AccessDirection { get => (ByteParameter)ParameterValues[Fields.AccessDirection]; }

        public Common.AccessDirection AccessDirectionMode
        {
            // The direction is stored as a byte and cast straight to the enum, so a stored byte
            // with no matching member passes through unchecked.
            get => (Common.AccessDirection)AccessDirection.Value;

            set => AccessDirection.Value = (byte)value;
        }

        internal OneToOneLink SubjectLink
        {
            get
            {
                return Links.ToOne[Relations.Subject];
            }
        }

        public UserReferenceObject Subject
        {
            get
            {
                // Yields null when nothing is linked or the linked object is not a
                // UserReferenceObject.
                return GetObject(Relations.Subject) as UserReferenceObject;
            }

            set
            {
                SetLinkedObject(Relations.Subject, value);
            }
        }

        public UserReferenceObject StorageSubject
        {
            get
            {
                // Reads and writes the same Subject relation through the storage-link extension
                // methods instead of GetObject and SetLinkedObject; GetSetRoles relies on this
                // form.
                return this.GetStorageLinkedObject<UserReferenceObject>(Relations.Subject);
            }
            set
            {
                this.SetStorageLinkedObject(Relations.Subject, value, true);
            }
        }

        public StringParameter Name
        {
            get { return (StringParameter)ParameterValues[Fields.Name]; }
        }

        protected override void OnBeginChanges(bool isAdded)
        {
            base.OnBeginChanges(isAdded);
            // Runs after the base call, and passes the field by ref so the copy manager can fill
            // in the prototype GUID.
            ProcedureReferenceObject.CreateCopyManager.RegisterPrototype(this, ref this._prototypeData);
        }

        /// <summary>
        /// Checks that the Access parameter names a usable access group and returns a result built
        /// from at most one failure detail.
        /// </summary>
        internal CheckRuleResult IsMainParametersSet(HashSet<Guid> checkedItems)
        {
            // An object already in the shared set counts as success, so repeated or circular walks
            // do not report it twice.
            if (checkedItems.Contains(Guid))
            {
                return CheckRuleResult.Success;
            }

            checkedItems.Add(Guid);

            var accesses = MasterObject as ChangingAccessListObject;
            var failureDetails = new List<FailureRuleResultDetail>();

            var procedure = (StateObject)accesses.MasterObject;

            // An empty Access GUID fails only if the StateObject has no per-object value for
            // Fields.Access either; the detail then names the state and the owning procedure.
            if ((Guid)Access == Guid.Empty)
            {
                if (procedure.GetParameterValue(this, Fields.Access) == null)
                {
                    failureDetails.Add(new FailureRuleResultDetail(string.Format(Strings.Texts.StateFailureRuleDetailNameFormat, accesses.MasterObject, accesses.OwnerProcedure), string.Format(Strings.Texts.InvalidListObjectNoParameterException, accesses.AccessesLink.LinkGroup.Name, this, Access.ParameterInfo.Name), DetailTypes.Parameter));
                }
            }
            else
            {
                // A non-empty GUID must match a non-temporary access group of type Object on the
                // connection. For example, a GUID that belongs only to a temporary group makes Any
                // return false and adds a system failure detail.
                var accessGuids = Reference.Connection.AccessGroups.Where(ag => ag.Type == SelroLia.DOCs.Model.Access.AccessType.Object && !ag.IsTemporary).Select(ag => ag.Guid);

                if (!accessGuids.Any(ag => ag == (Guid)Access))
                {
                    failureDetails.Add(new SystemFailureRuleDetail(string.Format(Strings.Texts.InvalidListObjectParameterException, accesses.AccessesLink.LinkGroup.Name, this, Access.ParameterInfo.Name)));
                }
            }
            
            return CheckRuleResult.Get(failureDetails);
        }

        /// <summary>
        /// Returns at most one role: the stored subject, when it is set, is not a user, is not
        /// WorkflowRole.Author, AsGroup is false, and the StateObject holds no per-object value for
        /// either the Subject relation or AsGroup.
        /// </summary>
        public IEnumerable<UserReferenceObject> GetSetRoles(HashSet<Guid> checkedItems, bool isOnlyGeneral)
        {
            var roles = new List<UserReferenceObject>();

            // HashSet.Add returns false for an object already visited, and the list then stays
            // empty.
            if (checkedItems.Add(Guid))
            {
                var parameterValues = ((StateObject)MasterObject.MasterObject).GetParameterValues(this);
                var paramValueByGuid = parameterValues.FirstOrDefault(o => o.Parameter == AccessObject.Relations.Subject);
                var paramValueAsGroup = parameterValues.FirstOrDefault(o => o.Parameter == AccessObject.Fields.AsGroup);

                var subject = StorageSubject;

                if (paramValueByGuid == null && paramValueAsGroup == null && subject != null && !subject.IsUser && subject.Guid != WorkflowRole.Author && !(bool)AsGroup)
                {
                    roles.Add(subject);
                }
            }

            return roles;
        }

        /// <summary>
        /// Adds an entry mapping the recorded prototype GUID to this object's GUID. Dictionary.Add
        /// throws ArgumentException if that prototype is already a key. When deletePrototypeData is
        /// true the field is cleared, so a second call adds nothing.
        /// </summary>
        internal void GetPrototypeData(Dictionary<Guid, Guid> map, bool deletePrototypeData)
        {
            if (this._prototypeData != Guid.Empty)
            {
                map.Add(this._prototypeData, this.Guid);
            }

            if (deletePrototypeData)
            {
                this._prototypeData = Guid.Empty;
            }
        }
    }
}
