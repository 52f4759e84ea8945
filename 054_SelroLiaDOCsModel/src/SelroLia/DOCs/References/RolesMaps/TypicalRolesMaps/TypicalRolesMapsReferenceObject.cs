/*
 * Represents one typical role map: its name plus two link groups, one holding its role entries and
 * one holding its conditions. When changes are finally applied, it first checks that role names
 * are unique. It then makes sure each name exists in the general roles reference and creates any
 * missing role. Only after that does the base apply the changes.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.References.RolesMaps.TypicalRolesMaps.Conditions;
using SelroLia.DOCs.References.RolesMaps.TypicalRolesMaps.Roles;
using ModelRoles = SelroLia.DOCs.Model.References.Roles;

namespace SelroLia.DOCs.References.RolesMaps.TypicalRolesMaps
{
    public class TypicalRolesMapsReferenceObject : SpecialReferenceObject<TypicalRolesMapsReference>
    {
        internal TypicalRolesMapsReferenceObject(TypicalRolesMapsReference reference) : base(reference)
        {
        }

        public new TypicalRolesMapsType Class => (TypicalRolesMapsType)base.Class;

        /// <summary>
        /// Each read rebuilds the array from the link group, keeping only role entries.
        /// </summary>
        public RolesReferenceObject[] Roles => Links.ToMany[GroupKeys.Roles].Objects.OfType<RolesReferenceObject>().ToArray();

        public RolesMapConditionsReferenceObject[] Conditions => Links.ToMany[GroupKeys.Conditions].Objects.OfType<RolesMapConditionsReferenceObject>().ToArray();

        public StringParameter Name => (StringParameter)this[FieldKeys.Name];

        public class FieldKeys
        {
            public static readonly Guid Name = new Guid("68EC10F7-6D89-456C-A9F0-4146C2046E50");
        }

        public class GroupKeys
        {
            public static readonly Guid Roles = new Guid("9BE8F62C-98D3-4231-94CB-35D835ECBC2C");
            public static readonly Guid Conditions = new Guid("79E86943-D1FA-495E-AB98-7B130C970163");
        }

        protected override bool OnApplyingChanges(bool endChanges)
        {
            if (endChanges)
            {
                string[] roleItems;
                // Comparing the distinct names with the role count detects repeats. For example,
                // roles named A, B, A give two names for three roles, so the apply is rejected.
                var names = Roles.Select(o => o.Name.Value).Distinct().ToArray();
                if (names.Count() != Roles.Count())
                    throw new Exception(SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.ObjectListContainsRecurringRolesError);

                var rolesReference = new ModelRoles.RolesReference(Reference.ParameterGroup.Connection);
                // The disposable filter searches the general roles reference for roles whose name
                // is one of the collected names.
                using (var filter = new Filter(rolesReference.ParameterGroup.ReferenceInfo))
                {
                    var path = new ReferencePath(rolesReference.ParameterGroup.ReferenceInfo);
                    path.AddParameter(rolesReference.ParameterGroup.OneToOneParameters.Find(ModelRoles.RolesReferenceObject.FieldKeys.Name));
                    filter.Terms.Add(new ReferenceObjectTerm() { Path = path, Operator = ComparisonOperator.IsOneOf, Value = names });

                    roleItems = rolesReference.Find(filter, null).OfType<ModelRoles.RolesReferenceObject>().Select(o => o.Name.Value).ToArray();
                }

                // For example, if three names match only two existing roles, the one name not
                // found gets a new role of the Role class, saved with that name.
                if (roleItems.Count() != names.Count())
                {
                    var openClass = rolesReference.Classes.Role;
                    foreach (var item in names.Where(o => !roleItems.Contains(o)))
                    {
                        var role = rolesReference.CreateReferenceObject(openClass);
                        role.TryEndChanges(r => r.Name.Value = item);
                    }
                }
            }

            // The base runs only after the role checks, so a duplicate-name exception stops the
            // apply before the base is reached.
            return base.OnApplyingChanges(endChanges);
        }
    }
}
