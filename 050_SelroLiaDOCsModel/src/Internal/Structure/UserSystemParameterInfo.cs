/*
 * Base for system parameters whose value names a user, stored as unbounded text. A value can
 * arrive as a user object, an int id, a Guid, a string or a ReferencePath. FindUser resolves ids,
 * Guids and full names against the connection's user reference and is handed to the base
 * conversion helpers. Terms with string-like operators are validated as plain strings, and
 * SkipUsingServerTermValue reports that they bypass the server-side user id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Internal.Structure
{
    internal abstract class UserSystemParameterInfo : SystemParameterInfo
    {
        public UserSystemParameterInfo(ParameterGroup group)
            : base(group)
        {
        }

        public override ParameterType Type
        {
            get { return ParameterType.NVarChar; }
        }

        public override int Length
        {
            get { return -1; }
        }

        public override List<ComparisonOperator> GetComparisonOperators()
        {
            var comparisonOperators = new List<ComparisonOperator>
            {
                ComparisonOperator.Equal,
                ComparisonOperator.NotEqual,
                ComparisonOperator.IsOneOf, 
                ComparisonOperator.IsNotOneOf,
                ComparisonOperator.IsCurrentUser,
                ComparisonOperator.IsNotCurrentUser,
                ComparisonOperator.IsIncludedInGroup,
                ComparisonOperator.IsNotIncludedInGroup,
            };
            // The string-like operators are appended after the eight fixed user operators.
            comparisonOperators.AddRange(ComparisonOperator.StringlikeOperators);
            return comparisonOperators;
        }

        public override string SerializeValue(object value, ObjectSerializationMode mode)
        {
            // A string is returned as is, in any mode, without looking the user up.
            if (value is string name)
                return name;

            var user = ConvertTermValueCore(value, true, FindUser);

            if (user == null)
                return null;

            // Name mode writes the user's full name; other modes write the Guid string.
            return mode == ObjectSerializationMode.Name
                ? user.FullName
                : user.Guid.ToString();
        }

        public override object ParseValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return null;

            // Text that parses as a Guid is looked up by Guid; any other text goes to
            // Users.FindUser.
            if (!Guid.TryParse(value, out var guid))
                return Group.Connection.References.Users.FindUser(value);

            return Group.Connection.References.Users.Find(guid);
        }

        internal override object ConvertTermValue(object value)
        {
            if (value == null)
                return null;

            TryConvertTermValue(ref value, false, FindUser);
            return value;
        }

        internal override object GetServerTermValue(object value)
        {
            if (value is ReferencePath)
                return base.GetServerTermValue(value);

            // The value is resolved to a user, and the Id of its _baseObject is sent; an
            // unresolved user yields null.
            return ConvertTermValueCore(value, FindUser)?._baseObject.Id;
        }

        public override bool SkipUsingServerTermValue(ComparisonOperator comparisonOperator) =>
            ComparisonOperator.StringlikeOperators.Contains(comparisonOperator);

        internal override bool IsValidTermValue(object value, Term term, bool throwOnError)
        {
            if (value is ReferencePath)
                return base.IsValidTermValue(value, term, throwOnError);

            // With a string-like operator, the value is checked as a string and no user lookup
            // happens, matching SkipUsingServerTermValue.
            if (ComparisonOperator.StringlikeOperators.Contains(term.Operator))
                return IsValidTermValue(value, term, typeof(string), true, throwOnError);

            if (!TryConvertTermValue(ref value, throwOnError, FindUser))
                return false;

            return IsValidTermValue(value, term, typeof(UserReferenceObject), true, throwOnError);
        }

        private UserReferenceObject FindUser(object value)
        {
            if (value is int id)
                return Group.Connection.References.Users.Find(id);

            if (value is Guid guid)
                return Group.Connection.References.Users.Find(guid);

            // Values that are neither int nor Guid are matched by their ToString() text against
            // the FullName field of the user reference, and FindOne returns a single match.
            var parameterInfo = Group.Connection.References.Users.ParameterGroup.Parameters.Find(UserReferenceObject.Fields.FullName);
            return Group.Connection.References.Users.FindOne(parameterInfo, value.ToString());
        }
    }
}
