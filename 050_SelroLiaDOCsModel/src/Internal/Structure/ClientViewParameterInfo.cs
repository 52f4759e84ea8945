/*
 * Models the lock-state system parameter, whose search values are users found through the
 * connection's user references. The one lookup helper, FindUser, serves serialization, server
 * conversion and validation. Values are serialized as a full name in Name mode and as the user's
 * Guid otherwise. Parsing reverses either form. Only lock-related comparison operators are
 * offered, so ordinary equality search is not available on this parameter.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Services.Discussions;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Internal.Structure
{
	internal class ClientViewParameterInfo : SystemParameterInfo
	{
		public ClientViewParameterInfo(ParameterGroup group)
			: base(group)
		{
		}

		public override Guid Guid
		{
			get { return new Guid("8EA85930-1941-431D-B3F6-FB5E5A89D320"); }
		}

		public override ParameterType Type
		{
			get { return ParameterType.NVarChar; }
		}

		public override int Length
		{
			get { return -1; }
		}

		public override string Name
		{
			get { return Resources.Strings.Texts.Locked; }
		}

		public override string Comment
		{
			get { return Resources.Strings.Texts.UserEditingObject; }
		}

		public override SystemParameterType SystemType
		{
			get { return SystemParameterType.ClientView; }
		}

		public override List<ComparisonOperator> GetComparisonOperators()
		{
			// The operator list is limited to lock checks, and that list is what search exposes
			// for this parameter.
			return new List<ComparisonOperator>
			{
				ComparisonOperator.IsLockedByCurrentUser,
				ComparisonOperator.IsLockedByUser,
				ComparisonOperator.IsLocked
			};
		}

		public override string SerializeValue(object value, ObjectSerializationMode mode)
		{
			User user = ConvertTermValueCore<User>(value, true, FindUser);
			if (user == null)
				return null;
			// Name mode gives a readable name, but any other mode gives the Guid, so only non-Name
			// output round-trips exactly through ParseValue's Guid branch.
			if (mode == ObjectSerializationMode.Name)
				return user.FullName;
			return user.Guid.ToString();
		}

		public override object ParseValue(string value)
		{
			if (string.IsNullOrEmpty(value))
				return null;

			// Text in Guid format is looked up only by Guid and never by name. If the Guid matches
			// nothing or the match is not a User, the as cast yields null.
			if (Guid.TryParse(value, out var guid))
				return (Group.Connection.References.Users.Find(guid) as User);

			return Group.Connection.References.Users.FindUser(value);
		}

		internal override object GetServerTermValue(object value)
		{
			if (value is ReferencePath reference)
				return base.GetServerTermValue(value);
			// Sends the underlying object's Id to the server, or null when the value resolves to
			// no user.
			return ConvertTermValueCore<User>(value, FindUser)?._baseObject.Id;
		}

		internal override bool IsValidTermValue(object value, Term term, bool throwOnError)
		{
			if (value is ReferencePath reference)
				return base.IsValidTermValue(value, term, throwOnError);

			if (!TryConvertTermValue(ref value, throwOnError, FindUser))
				return false;

			// Validation checks the resolved User; the extra true argument differs from the false
			// used by ClassParameterInfo.
			return IsValidTermValue(value, term, typeof(User), true, throwOnError);
		}

		private User FindUser(object value)
		{
			// As with classes, an int or Guid uses its typed lookup, and other values are searched
			// by their text. Both typed lookups return null when the match is not a User.
			if (value is int intValue)
				return Group.Connection.References.Users.Find(intValue) as User;
			if (value is Guid guidValue)
				return Group.Connection.References.Users.Find(guidValue) as User;
			return Group.Connection.References.Users.FindUser(value.ToString());
		}
	}
}
