/*
 * Defines the DateTime system parameter for an object's creation date. Its only display setting is
 * the "g" format.
 */
using System;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Internal.Structure
{
	internal class CreationDateParameterInfo : SystemParameterInfo
	{
		public CreationDateParameterInfo(ParameterGroup group)
			: base(group)
		{
		}

		public override Guid Guid
		{
			get { return new Guid("C065D6A5-9DF2-418E-AF2C-1727394547DB"); }
		}

		public override ParameterType Type
		{
			get { return ParameterType.DateTime; }
		}

		public override string Format
		{
			// "g" is the .NET general date short time pattern, so values show date plus hours and
			// minutes without seconds, following the current culture.
			get { return "g"; }
		}

		public override string Name
		{
			get { return Resources.Strings.Texts.CreationDateText; }
		}

		public override string Comment
		{
			get { return Resources.Strings.Texts.ObjectCreationDateTime; }
		}

		public override SystemParameterType SystemType
		{
			get { return SystemParameterType.CreationDate; }
		}
	}
}
