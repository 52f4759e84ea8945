/*
 * Defines a hidden Int system parameter for an object's conflict with its original. Name and
 * Comment share one resource text. Editing behaviour and the other settings it does not override
 * come from SystemParameterInfo.
 */
using System;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Internal.Structure
{
	internal class ConflictWithOriginalParameterInfo : SystemParameterInfo
	{
		public ConflictWithOriginalParameterInfo(ParameterGroup group) : base(group)
		{
		}

		public override Guid Guid
		{
			get { return new Guid("F262EF99-0A26-4BC9-BF94-7593301870CE"); }
		}

		public override ParameterType Type
		{
			get { return ParameterType.Int; }
		}

		public override string Name
		{
			get { return Resources.Strings.Texts.ConflictText; }
		}

		public override string Comment
		{
			get { return Resources.Strings.Texts.ConflictText; }
		}

		public override SystemParameterType SystemType
		{
			get { return SystemParameterType.ConflictWithOriginal; }
		}

		/// <summary>
		/// Hidden from display while still carrying its system type.
		/// </summary>
		public override bool IsVisible
		{
			get { return false; }
		}
	}
}
