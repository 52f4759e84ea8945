/*
 * Defines the Author system parameter, which reuses everything from UserSystemParameterInfo except
 * its own identity, display texts and system type.
 */
using System;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Internal.Structure
{
	internal class AuthorParameterInfo : UserSystemParameterInfo
	{
		public AuthorParameterInfo(ParameterGroup group)
			: base(group)
		{
		}

		public override Guid Guid
		{
			get { return new Guid("0DB861E1-E963-44B2-A727-E12149F42DB1"); }
		}

		public override string Name
		{
			get { return Resources.Strings.Texts.AuthorName; }
		}

		public override string Comment
		{
			// The comment text differs from Name, unlike parameters that return Name as their
			// comment.
			get { return Resources.Strings.Texts.UserCreatedObject; }
		}

		public override SystemParameterType SystemType
		{
			get { return SystemParameterType.Author; }
		}
	}
}
