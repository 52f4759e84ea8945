/*
 * A state object that describes how to create an object: target reference, class, prototype,
 * parent, an attach-to-process flag and a variable name. It owns a one-to-many list of
 * CreatingParameterObject entries reached through the CreatingParameters link. Validation, role
 * collection and prototype mapping each walk that list and delegate to every entry. Validation and
 * role collection pass along a shared checkedItems set, so each object is handled once per walk.
 * Changing the reference parameter resets class, prototype and parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Processes.Objects.Rules;
using SelroLia.DOCs.Model.Processes.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Procedures
{
    public class CreatingObject : StateObject, ISupportRoles
    {
        internal CreatingObject(StateReference reference) : base(reference)
        {
        }

        public GuidParameter ReferenceGuid
        {
            get { return ParameterValues[Fields.ReferenceGuid] as GuidParameter; }
        }

        public StringParameter ClassGuid
        {
            get { return ParameterValues[Fields.ClassGuid] as StringParameter; }
        }

        public GuidParameter PrototypeGuid
        {
            get { return ParameterValues[Fields.PrototypeGuid] as GuidParameter; }
        }

        public GuidParameter ParentGuid
        {
            get { return ParameterValues[Fields.ParentGuid] as GuidParameter; }
        }

        public BooleanParameter AttachToProcess
        {
            get { return ParameterValues[Fields.AttachToProcess] as BooleanParameter; }
        }

        public StringParameter Variable
        {
            get { return ParameterValues[Fields.Variable] as StringParameter; }
        }

        /// <summary>
        /// Значение, указывающее существует ли список объектов создаваемых процедурой.
        /// </summary>
        public bool ExistCreatingParameters
        {
            // True when the list has at least one entry; stops enumerating at the first one.
            get { return CreatingParameters.Any(); }
        }

        /// <summary>
        /// Связь с объектами создаваемыми процедурой.
        /// </summary>
        public OneToManyRelation CreatingParametersLink
        {
            get { return Links.ToMany[Groups.CreatingParameters]; }
        }

        /// <summary>
        /// Объекты создаваемые процедурой.
        /// </summary>
        public IEnumerable<CreatingParameterObject> CreatingParameters
        {
            // A direct cast, so a link whose reference is not a CreatingParametersReference throws
            // InvalidCastException.
            get { return ((CreatingParametersReference)CreatingParametersLink.LinkReference).Objects; }
        }

        #region Проверка корректности

        /// <summary>
        /// Returns Success if already visited. A missing reference or class fails at once with a
        /// single parameter detail, before the list is examined. A value counts as missing only
        /// when the parameter is empty and GetParameterValue also returns null, so a parameterized
        /// value passes. Then each entry's result is appended to details, or an empty-relation
        /// detail is added when the list is empty.
        /// </summary>
        internal override CheckRuleResult IsMainParametersSet(HashSet<Guid> checkedItems, Dictionary<Guid, bool> checkedData)
        {
            if (!checkedItems.Add(Guid))
                return CheckRuleResult.Success;

            var list = CreatingParameters;
            var details = new List<FailureRuleResultDetail>();

            if (ReferenceGuid.IsEmpty && GetParameterValue(this, Fields.ReferenceGuid) == null)
                return CheckRuleResult.Get(new FailureRuleResultDetail(
                    String.Format(Texts.StateFailureRuleDetailNameFormat, this, OwnerProcedure),
                    String.Format(Texts.InvalidListObjectNoParameterException, Reference.Name, this, ReferenceGuid.ParameterInfo.Name), DetailTypes.Parameter));

            if (ClassGuid.IsEmpty && GetParameterValue(this, Fields.ClassGuid) == null)
                return CheckRuleResult.Get(new FailureRuleResultDetail(
                    String.Format(Texts.StateFailureRuleDetailNameFormat, this, OwnerProcedure),
                    String.Format(Texts.InvalidListObjectNoParameterException, Reference.Name, this, ClassGuid.ParameterInfo.Name), DetailTypes.Parameter));

            if (list.Any())
            {
                foreach (var parameter in list)
                {
                    // Entries share checkedItems, so an entry already checked in this pass returns
                    // Success.
                    RuleMainParameterManager.Append(parameter.IsMainParametersSet(checkedItems), details);
                }
            }
            else
                details.Add(new EmptyToManyRelationResultDetail(this, CreatingParametersLink.LinkGroup));

            return CheckRuleResult.Get(details);
        }

        #endregion

        #region Интерфейс ISupportRoles

        /// <summary>
        /// Gathers roles from every entry only on the first visit of this object; a repeat visit
        /// returns an empty list. isOnlyGeneral is not used here.
        /// </summary>
        IEnumerable<UserReferenceObject> ISupportRoles.GetSetRoles(HashSet<Guid> checkedItems, bool isOnlyGeneral)
        {
            List<UserReferenceObject> userList = new List<UserReferenceObject>();

            if (checkedItems.Add(this.Guid))
            {
                foreach (CreatingParameterObject parameter in this.CreatingParameters)
                {
                    userList.AddRange(parameter.GetSetRoles(checkedItems));
                }
            }

            return userList;
        }

        #endregion

        /// <summary>
        /// The base fills map first, then each entry adds its own prototype-to-entry pair.
        /// </summary>
        internal override void GetPrototypeData(Dictionary<Guid, Guid> map, bool deletePrototypeData)
        {
            base.GetPrototypeData(map, deletePrototypeData);

            foreach (var parameter in CreatingParameters)
            {
                parameter.GetPrototypeData(map, deletePrototypeData);
            }
        }

        /// <summary>
        /// When the reference parameter changes, the class is set to an empty string and the
        /// prototype and parent to the empty guid before base handling runs. Changes to any other
        /// parameter pass straight to the base.
        /// </summary>
        protected override void OnParameterChanged(Parameter p, object oldValue)
        {
            if (p.ParameterInfo.Guid == CreatingObject.Fields.ReferenceGuid)
            {
                ClassGuid.Value = string.Empty;
                PrototypeGuid.Value = default(Guid);
                ParentGuid.Value = default(Guid);
            }

            base.OnParameterChanged(p, oldValue);
        }

        public static class Fields
        {
            public static readonly Guid ReferenceGuid = new Guid("e1130cf1-a3bc-4ca6-9633-ae0e4697e385");
            public static readonly Guid ClassGuid = new Guid("49d1eebd-14d9-4d32-8be2-27fb7e185aed");
            public static readonly Guid PrototypeGuid = new Guid("1ad8f0ce-09c2-4e2e-a91e-5cf859fadb6c");
            public static readonly Guid ParentGuid = new Guid("602bd1c5-862d-429f-ba2a-61803594bbc3");
            public static readonly Guid AttachToProcess = new Guid("93255d44-8c3e-43c2-ab4a-55c48bbed292");
            public static readonly Guid Variable = new Guid("c4ca7830-b70e-4741-ab02-541f2f00048d");
        }

        /// <summary>
        /// Guid of the link group that holds this object's creating-parameter entries.
        /// </summary>
        public static class Groups
        {
            public static readonly Guid CreatingParameters = new Guid("a5346102-d7ed-4a92-91cf-1840cca76a5b");
        }
    }
}
