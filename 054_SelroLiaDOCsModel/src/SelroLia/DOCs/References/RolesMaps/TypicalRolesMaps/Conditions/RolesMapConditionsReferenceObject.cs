/*
 * Wraps a role map condition record. The name, referenced id, condition text and user condition
 * text are read as typed parameters by field GUID. An integer flag tells whether linked users take
 * part. Users come from the to-many users relation, either from the current links or from storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.References.RolesMaps.TypicalRolesMaps.Conditions
{
    public class RolesMapConditionsReferenceObject : SpecialReferenceObject<RolesMapConditionsReference>
    {
        internal RolesMapConditionsReferenceObject(RolesMapConditionsReference reference) : base(reference)
        {
        }

        public new RolesMapConditionsType Class => (RolesMapConditionsType)base.Class;

        public GuidParameter ReferenceId => (GuidParameter)this[FieldKeys.ReferenceId];

        public StringParameter Condition => (StringParameter)this[FieldKeys.Condition];

        public StringParameter UserCondition => (StringParameter)this[FieldKeys.UserCondition];

        public StringParameter Name => (StringParameter)ParameterValues[FieldKeys.Name];

        public bool UseUsers
        {
            // The getter treats only a stored 0 (Use) as true. The setter writes 0 for true and 1
            // for false.
            get => (Int32Parameter)ParameterValues[FieldKeys.UseUsers] == (int)UseType.Use;
            set => ParameterValues[FieldKeys.UseUsers].Value = value ? (int)UseType.Use : (int)UseType.Unuse;
        }

        /// <summary>
        /// Keeps only linked objects that are User and builds a new array on each read.
        /// </summary>
        public User[] Users => Links.ToMany[RelationKeys.Users].Objects.OfType<User>().ToArray();

        public IEnumerable<User> StorageUsers => this.GetStorageLinkedObjects<User>(RelationKeys.Users);

        /// <summary>
        /// Stored as integers, so reordering these members changes the meaning of saved data.
        /// </summary>
        private enum UseType
        {
            Use,
            Unuse
        }

        public class FieldKeys
        {
            public static readonly Guid Name = new Guid("EBCC353A-05E5-4DE6-AB03-5CA9738BF95E");
            public static readonly Guid ReferenceId = new Guid("9D3827AD-500E-40DA-B31B-4C6446165B64");
            public static readonly Guid Condition = new Guid("FFC49C7F-4302-42D4-92A9-21BEF9532CE7");
            public static readonly Guid UserCondition = new Guid("95313F75-16A0-4DB2-A89F-172886B27B9B");
            public static readonly Guid UseUsers = new Guid("B4AA4F45-587E-49BA-8106-1906B797280C");
        }

        public class RelationKeys
        {
            public static readonly Guid Users = new Guid("AE051996-412B-45CD-BDAD-9A952BB7F2B2");
        }
    }
}
