/*
 * One entry in a CreatingObject's parameter list, holding a name, a path to a target parameter and
 * a value string. The entry leans on its master CreatingObject: IsModified also asks the master,
 * and validation and role lookup read the master's parameterization data. When changes begin, a
 * prototype guid may be registered into prototypeData. GetPrototypeData later reports it into a
 * map from prototype guid to this entry's guid. When changes end and the name is empty, the name
 * is filled from the parameter the path resolves to.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Processes.Resources.Strings;
using SelroLia.DOCs.Model.Processes.Parameters;
using SelroLia.DOCs.Model.Processes.Objects.Rules;
using SelroLia.DOCs.Model.References.Users;
using System.Linq;

namespace SelroLia.DOCs.Model.References.Procedures
{
    public class CreatingParameterObject : SpecialReferenceObject<CreatingParametersReference>
    {
        internal CreatingParameterObject(CreatingParametersReference reference) : base(reference)
        {
        }

        public StringParameter Name
        {
            get { return ParameterValues[Fields.Name] as StringParameter; }
        }
        public StringParameter ParameterPath
        {
            get { return ParameterValues[Fields.Parameter] as StringParameter; }
        }
        public StringParameter Value
        {
            get { return ParameterValues[Fields.Value] as StringParameter; }
        }

        public override bool IsModified
        {
            // Also counts as modified when the master's CheckIsModified reports a change for this
            // entry.
            get { return base.IsModified || ((StateObject)MasterObject).CheckIsModified(this); }
        }

        protected override void OnBeginChanges(bool isAdded)
        {
            base.OnBeginChanges(isAdded);
            // prototypeData is passed by ref, so the registration can assign it; GetPrototypeData
            // reads it later.
            ProcedureReferenceObject.CreateCopyManager.RegisterPrototype(this, ref prototypeData);
        }

        /// <summary>
        /// The name is filled only when ending changes, the name is empty, the path is non-empty,
        /// the path parses against the connection and its current item is a parameter item. A
        /// failure at any step leaves the name unchanged, and a name that is already set is never
        /// overwritten.
        /// </summary>
        protected override bool OnApplyingChanges(bool endChanges)
        {
            ReferencePath path;
            if (endChanges
                && Name.IsEmpty
                && !ParameterPath.IsEmpty
                && ReferencePath.TryParse(ParameterPath, Reference.Connection, out path)
                && path.CurrentItem is ParameterPathItem parameter)
            {
                Name.Value = parameter.Parameter.Name;
            }
            
            return base.OnApplyingChanges(endChanges);
        }

        #region Проверка корректности

        /// <summary>
        /// Uses the same visited-set guard as the master. Fails only when the path is empty and the
        /// master holds no parameterized value for the Parameter field. The cast to CreatingObject
        /// throws if the master is another type.
        /// </summary>
        public CheckRuleResult IsMainParametersSet(HashSet<Guid> checkedItems)
        {
            if (checkedItems.Contains(Guid))
                return CheckRuleResult.Success;

            checkedItems.Add(Guid);

            var processObject = (CreatingObject)MasterObject;
            string pp = ParameterPath;
            if (string.IsNullOrEmpty(pp) && processObject.GetParameterValue(this, CreatingParameterObject.Fields.Parameter) == null)
                return CheckRuleResult.Get(new FailureRuleResultDetail(
                    String.Format(Texts.StateFailureRuleDetailNameFormat, processObject, processObject.OwnerProcedure),
                    String.Format(Texts.InvalidListObjectNoParameterException, processObject.CreatingParametersLink.LinkGroup.Name, this, ParameterPath.ParameterInfo.Name), DetailTypes.Parameter));

            return CheckRuleResult.Success;
        }

        #endregion

        #region Интерфейс ISupportRoles

        /// <summary>
        /// Users are collected only on the first visit, when Value is not parameterized on the
        /// master, and when Value has the form "[A].[B]". A must equal the users reference's
        /// parameter group guid. B must find an object whose IsUser is false. Any other shape
        /// yields an empty list.
        /// </summary>
        internal IEnumerable<UserReferenceObject> GetSetRoles(HashSet<Guid> checkedItems)
        {
            List<UserReferenceObject> users = new List<UserReferenceObject>();

            if (checkedItems.Add(this.Guid))
            {
                var commonParameterValue = ((StateObject)this.MasterObject).GetParameterValues(this).FirstOrDefault(p => p.Parameter == CreatingParameterObject.Fields.Value);

                // Если аттрибут создаваемого объекта процедуры не параметризован
                if (commonParameterValue == null)
                {
                    string value = this.Value.Value;

                    if (!string.IsNullOrEmpty(value))
                    {
                        // Guid text has no dots, so "[A].[B]" splits into exactly two parts; extra
                        // dots give more parts and the value is skipped.
                        string[] valueData = value.Split('.');

                        if (valueData.Length == 2)
                        {
                            Guid userFolderGuid = Guid.Empty;
                            Guid userGuid = Guid.Empty;
                            // Trim strips brackets only at each end of a part before the guids are
                            // parsed.
                            if (Guid.TryParse(valueData[0].Trim(new char[] { '[', ']' }), out userFolderGuid) &&
                                Guid.TryParse(valueData[1].Trim(new char[] { '[', ']' }), out userGuid))
                            {
                                ParameterGroup userFolder = this.Reference.Connection.References.Users.ParameterGroup;

                                if (userFolder.Guid == userFolderGuid)
                                {
                                    UserReferenceObject user = this.Reference.Connection.References.Users.Find(userGuid);
                                    if (user != null)
                                    {
                                        if (!user.IsUser)
                                        {
                                            users.Add(user);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return users;
        }

        #endregion

        public static class Fields
        {
            public static readonly Guid Name = new Guid("1a88e243-daf2-4cc2-90aa-e5e5f3e59503");
            public static readonly Guid Value = new Guid("9628ad7b-3be6-4efd-875e-53d1d86ed8b3");
            public static readonly Guid Parameter = new Guid("a8d2d7fe-f987-4b16-9e5d-201c03e2c8b8");
        }

        /// <summary>
        /// Guid.Empty means no prototype is registered for this entry.
        /// </summary>
        private Guid prototypeData;

        /// <summary>
        /// Adds a prototype-to-this-entry pair only when one is registered; Dictionary.Add throws
        /// if that prototype key is already in map. With deletePrototypeData the guid is cleared,
        /// so a later call adds nothing.
        /// </summary>
        internal void GetPrototypeData(Dictionary<Guid, Guid> map, bool deletePrototypeData)
        {
            if (prototypeData != Guid.Empty)
            {
                map.Add(prototypeData, this.Guid);
            }
            if (deletePrototypeData)
            {
                prototypeData = Guid.Empty;
            }
        }
    }
}
