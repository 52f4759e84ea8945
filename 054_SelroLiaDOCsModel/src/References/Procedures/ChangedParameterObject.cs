/*
 * Represents one changed-parameter entry of a procedure state, with its values kept as parameters
 * read from ParameterValues by field Guid. When editing begins, the entry registers with the
 * procedure's copy manager, which stores a prototype key in _prototypeData; GetPrototypeData later
 * reports that key paired with the entry's own Guid. Edits to ObjectType and Parameter clear
 * fields that depend on them. Validation and role lookup share a HashSet of visited Guids, so each
 * entry is handled once per pass, and both ask the owning master object for values set there.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Processes.Parameters;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Processes.Objects.Rules;
using SelroLia.DOCs.Model.Processes.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Procedures
{
	public class ChangedParameterObject : SpecialReferenceObject<ChangedParametersReference>
	{
        internal ChangedParameterObject(ChangedParametersReference reference)
            : base(reference)
        {
        }

        /// <summary>
        /// Guids that identify each parameter by its ParameterInfo.Guid; the accessors below use
        /// them as ParameterValues keys.
        /// </summary>
        public static class Fields
        {
            public static readonly Guid Value = new Guid("94df8cd5-0a4f-4ed8-9506-1ac3f8ee0ef5");
            public static readonly Guid Name = new Guid("5d05353b-84bb-4db2-aeb9-15c439c39c0f");
            public static readonly Guid Parameter = new Guid("acf5305a-bc64-4e91-95cf-6b137f53eee8");
            public static readonly Guid Reference = new Guid("b3b10fc3-e8c2-4e42-a297-d768453e91ec");
            public static readonly Guid ObjectType = new Guid("60fa1728-336e-487c-b78e-fface4281925");
        }

        #region - Prototype -

        /// <summary>
        /// Guid.Empty means no prototype was recorded for this entry.
        /// </summary>
        private Guid _prototypeData;

        #endregion

        #region - SpecialReferenceObject -

        protected override void OnBeginChanges(bool isAdded)
        {
            base.OnBeginChanges(isAdded);

            // Passed by ref so the copy manager can write the prototype key directly into the
            // field that GetPrototypeData reads.
            ProcedureReferenceObject.CreateCopyManager.RegisterPrototype(this, ref _prototypeData);
        }

        protected override void OnParameterChanged(Parameter p, object oldValue)
        {
            base.OnParameterChanged(p, oldValue);

            Guid fieldKey = p.ParameterInfo.Guid;

            // ReferenceGuid is reset only when both ObjectType and ParameterPath are empty; while
            // a path remains, the reference is kept.
            if (fieldKey == ChangedParameterObject.Fields.ObjectType)
            {
                if (p.IsEmpty && ParameterPath.IsEmpty)
                {
                    ReferenceGuid.Value = Guid.Empty;
                }
            }
            else if (fieldKey == ChangedParameterObject.Fields.Parameter)
            {
                // Removing the parameter path also clears the stored Value to an empty string.
                if (p.IsEmpty)
                {
                    Value.Value = String.Empty;
                }
            }
        }

        #endregion

        #region - Parameters -

        public GuidParameter ReferenceGuid
        {
            get { return ParameterValues[Fields.Reference] as GuidParameter; }
        }

        public StringParameter ObjectType
        {
            get { return ParameterValues[Fields.ObjectType] as StringParameter; }
        }

        public StringParameter ParameterPath
        {
            get { return ParameterValues[Fields.Parameter] as StringParameter; }
        }

        public StringParameter Value
        {
            get { return ParameterValues[Fields.Value] as StringParameter; }
        }

        #endregion

        #region - Modified -

        /// <summary>
        /// Also counts as modified when the master object, cast to StateObject, reports changes for
        /// this entry through CheckIsModified.
        /// </summary>
        public override bool IsModified
        {
            get
            {
                return base.IsModified || ((StateObject)MasterObject).CheckIsModified(this);
            }
        }

        #endregion

        #region - Notify -

        /// <summary>
        /// An already-visited Guid returns success at once; otherwise the Guid is marked. The check
        /// fails only when the local parameter path is empty and the master object also has no
        /// value for the Parameter field. The failure detail names the state object, its owning
        /// procedure, the link group name, this entry and the parameter's display name.
        /// </summary>
        public CheckRuleResult IsMainParametersSet(HashSet<Guid> checkedItems)
        {
            if (checkedItems.Contains(Guid))
            {
                return CheckRuleResult.Success;
            }

            checkedItems.Add(Guid);

            ParametrizationObject stateObject = MasterObject as ParametrizationObject;

            if (String.IsNullOrEmpty(ParameterPath) && stateObject.GetParameterValue(this, Fields.Parameter) == null)
            {
                return CheckRuleResult.Get(
                    new FailureRuleResultDetail(
                        String.Format(Texts.StateFailureRuleDetailNameFormat, stateObject, stateObject.OwnerProcedure),
                        String.Format(
                            Texts.InvalidListObjectNoParameterException,
                            stateObject.ChangedParametersLink.LinkGroup.Name,
                            this,
                            ParameterPath.ParameterInfo.Name
                        ),
                        DetailTypes.Parameter
                    )
                );
            }

            return CheckRuleResult.Success;
        }

        /// <summary>
        /// Collects users whose IsUser is false from a Value shaped "[typeGuid].[userGuid]". For
        /// example, "[A].[B]" splits on '.' into two parts, and the brackets are trimmed before
        /// parsing. The result is empty when the Value has a different part count, either Guid
        /// fails to parse, or typeGuid is not the Users reference's parameter group Guid.
        /// HashSet.Add returns false for a visited Guid, so a repeat visit also gives an empty
        /// list.
        /// </summary>
        internal IEnumerable<UserReferenceObject> GetSetRoles(HashSet<Guid> checkedItems)
        {
            var result = new List<UserReferenceObject>();

            if (checkedItems.Add(Guid))
            {
                // Skipped when the master object supplies a value for the Value field or when the
                // local Value is empty.
                if (((StateObject)MasterObject).GetParameterValues(this).FirstOrDefault(p => p.Parameter == Fields.Value) == null && !String.IsNullOrEmpty(Value))
                {
                    string[] values = Value.Value.Split('.');
                    if (values.Length == 2)
                    {
                        Guid typeGuid = Guid.Empty;
                        Guid userGuid = Guid.Empty;

                        if (
                            Guid.TryParse(values[0].Trim('[', ']'), out typeGuid) &&
                            Guid.TryParse(values[1].Trim('[', ']'), out userGuid) &&
                            Reference.Connection.References.Users.ParameterGroup.Guid == typeGuid
                        )
                        {
                            UserReferenceObject user = Reference.Connection.References.Users.Find(userGuid);

                            if (user != null && !user.IsUser)
                            {
                                result.Add(user);
                            }
                        }
                    }
                }
            }

            return result;
        }

        #endregion

        #region - Prototype -

        /// <summary>
        /// Maps the prototype key to this entry's Guid when one was recorded; Dictionary.Add throws
        /// if that key is already present. With deletePrototypeData set, the key is cleared, so a
        /// later call adds nothing.
        /// </summary>
        internal void GetPrototypeData(Dictionary<Guid, Guid> map, bool deletePrototypeData)
        {
            if (_prototypeData != Guid.Empty)
            {
                map.Add(_prototypeData, Guid);
            }

            if (deletePrototypeData)
            {
                _prototypeData = Guid.Empty;
            }
        }

        #endregion
    }
}
