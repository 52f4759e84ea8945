/*
 * A StateObject that owns a one-to-many group of ChangingAccessListObject entries. It overrides
 * the StateObject validation and prototype collection and adds role gathering, and each of these
 * passes down to its list entries, which pass down to their AccessObject children. One
 * checkedItems set, or one map, is shared through the whole walk.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Procedures.Rules;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Processes.Objects.Rules;
using Guid = System.Guid;
using Strings = SelroLia.DOCs.Model.Processes.Resources.Strings;


namespace SelroLia.DOCs.Model.References.Procedures
{
    public class ChangingAccessObject : StateObject, ISupportRoles
    {
        public static class Groups
        {
            /// <summary>
            /// This GUID is the same value as ChangingAccessListReference.Guid.
            /// </summary>
            public static readonly Guid ChangingAccesses = new Guid("038582b2-6f2e-477d-84a9-49bd69cdb4c8");
        }

        internal ChangingAccessObject(StateReference reference)
            : base(reference)
        {
        }

        public OneToManyRelation ChangingAccessesLink
        {
            get { return Links.ToMany[Groups.ChangingAccesses]; }
        }

        public IEnumerable<ChangingAccessListObject> GetChangingAccesses()
        {
            return GetObjects(Groups.ChangingAccesses).OfType<ChangingAccessListObject>();
        }

        public ChangingAccessListObject AddChangingAccess(ChangingAccessListObject referenceObject)
        {
            return this.AddLinkedObject(Groups.ChangingAccesses, referenceObject) as ChangingAccessListObject;
        }

        public bool RemoveChangingAccess(ChangingAccessListObject referenceObject)
        {
            return this.RemoveLinkedObject(Groups.ChangingAccesses, referenceObject);
        }

        internal override CheckRuleResult IsMainParametersSet(HashSet<Guid> checkedItems, Dictionary<Guid, bool> checkedData)
        {
            // Uses the return value of HashSet.Add as the visited guard: a state seen before
            // reports success without rechecking.
            if (!checkedItems.Add(Guid))
            {
                return CheckRuleResult.Success;
            }

            var failureDetails = new List<FailureRuleResultDetail>();
            var accesses = this.GetChangingAccesses().ToArray();

            if (accesses.Length > 0)
            {
                foreach (var access in accesses)
                {
                    // Each entry's result is merged into one list, so a single CheckRuleResult
                    // covers every entry.
                    RuleMainParameterManager.Append(access.IsMainParametersSet(checkedItems), failureDetails);
                }
            }
            else
            {
                // A state with no entries fails with an empty-relation detail for its
                // ChangingAccesses group.
                failureDetails.Add(new EmptyToManyRelationResultDetail(this, this.ChangingAccessesLink.LinkGroup));
            }

            return CheckRuleResult.Get(failureDetails);
        }

        /// <summary>
        /// Collects the roles of all entries without duplicates, in first-seen order; an already
        /// visited state returns an empty list.
        /// </summary>
        public IEnumerable<UserReferenceObject> GetSetRoles(HashSet<Guid> checkedItems, bool isOnlyGeneral)
        {
            var roles = new List<UserReferenceObject>();

            if (checkedItems.Add(Guid))
            {
                var accesses = this.GetChangingAccesses().ToArray();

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

        internal override void GetPrototypeData(Dictionary<Guid, Guid> map, bool deletePrototypeData)
        {
            // The base part runs first and the entries follow, all writing to one map, so
            // Dictionary.Add throws if two objects report the same prototype GUID.
            base.GetPrototypeData(map, deletePrototypeData);

            foreach (var accessObject in this.ChangingAccessesLink.Objects.OfType<ChangingAccessListObject>())
            {
                accessObject.GetPrototypeData(map, deletePrototypeData);
            }
        }
    }
}
