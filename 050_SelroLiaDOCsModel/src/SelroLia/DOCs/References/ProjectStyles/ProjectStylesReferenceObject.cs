/*
 * Gives typed access to one project style record: a name, four percentage values for task and
 * progress height and shift, two Int32 colour fields, a line skew flag, and links to two image
 * records for the line ends. Fields are read through the base indexer by Guid key, and links
 * through GetObject and SetLinkedObject.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Icons;

namespace SelroLia.DOCs.References.ProjectStyles
{
	public class ProjectStylesReferenceObject : SpecialReferenceObject<ProjectStylesReference>
	{
		public new class FieldKeys
		{
			public static readonly Guid Name = new Guid(0xF0015D2F, 0x5440, 0x4A53, 0xB0, 0x7B, 0xCF, 0x96, 0xC2, 0x0B, 0x0F, 0x42);
			public static readonly Guid TaskHeight = new Guid(0xB3F10F20, 0xE245, 0x4529, 0xB9, 0x97, 0xE5, 0x5E, 0x39, 0xD4, 0x4A, 0x66);
			public static readonly Guid ProgressHeight = new Guid(0xBF5BB050, 0xD42C, 0x4015, 0xB8, 0x25, 0x67, 0xBD, 0xFE, 0x5A, 0xAA, 0xD1);
			public static readonly Guid TaskShift = new Guid(0x4C03B1C7, 0xFBC7, 0x463B, 0xB5, 0x58, 0xDD, 0x34, 0x30, 0x5A, 0xC2, 0x46);
			public static readonly Guid ProgressShift = new Guid(0x1229C0A4, 0x959A, 0x46C8, 0xA0, 0xB1, 0x04, 0xBD, 0x61, 0x8F, 0xCE, 0xAD);
			public static readonly Guid TaskColor = new Guid(0xC2302613, 0x096A, 0x408C, 0x9B, 0xC5, 0x77, 0x4F, 0x4C, 0x00, 0x16, 0x06);
			public static readonly Guid ProgressColor = new Guid(0x799C669C, 0xD999, 0x4D9E, 0x8E, 0x40, 0xE0, 0x29, 0x6A, 0xBE, 0x5C, 0xD8);
			public static readonly Guid LineSkew = new Guid(0xAB8A37FB, 0x3CBA, 0x46B0, 0xAE, 0xE4, 0x4B, 0x6D, 0xFD, 0xCE, 0xA9, 0x4A);
		}

		/// <summary>
		/// These keys name links to other records, not fields, so they go to the link methods
		/// rather than the field indexer.
		/// </summary>
		public new class RelationKeys
		{
			public static readonly Guid LeftEndStyle = new Guid(0xA1B03036, 0x706C, 0x44F1, 0xB4, 0xF9, 0xED, 0x42, 0x7A, 0x60, 0x38, 0x7F);
			public static readonly Guid RightEndStyle = new Guid(0x666F4CBC, 0x24AB, 0x49CE, 0x89, 0x0A, 0x80, 0x93, 0x54, 0xD1, 0xB9, 0xD0);
		}

		public new ProjectStylesType Class => (ProjectStylesType) base.Class;

		public StringParameter Name => (StringParameter) this[FieldKeys.Name];

		public PercentParameter TaskHeight => (PercentParameter) this[FieldKeys.TaskHeight];

		public PercentParameter ProgressHeight => (PercentParameter) this[FieldKeys.ProgressHeight];

		public PercentParameter TaskShift => (PercentParameter) this[FieldKeys.TaskShift];

		public PercentParameter ProgressShift => (PercentParameter) this[FieldKeys.ProgressShift];

		public Int32Parameter TaskColor => (Int32Parameter) this[FieldKeys.TaskColor];

		public Int32Parameter ProgressColor => (Int32Parameter) this[FieldKeys.ProgressColor];

		/// <summary>
		/// Unlike the other fields, this one is exposed as a plain Boolean: the getter casts the
		/// parameter and the setter writes its Value.
		/// </summary>
		public Boolean LineSkew
		{
		  get => (Boolean)this[FieldKeys.LineSkew];
		  set => this[FieldKeys.LineSkew].Value = value;
		}

		public ImageReferenceObject LeftEndStyle
		{
			// The as cast yields null when no image is linked or when the linked record is of
			// another type.
			get => GetObject(RelationKeys.LeftEndStyle) as ImageReferenceObject;
			set => SetLinkedObject(RelationKeys.LeftEndStyle, value);
		}

		/// <summary>
		/// Follows the same link rules as LeftEndStyle, through its own relation key.
		/// </summary>
		public ImageReferenceObject RightEndStyle
		{
			get => GetObject(RelationKeys.RightEndStyle) as ImageReferenceObject;
			set => SetLinkedObject(RelationKeys.RightEndStyle, value);
		}

		/// <summary>
		/// Internal, so records are created only within this assembly, each tied to the given
		/// reference.
		/// </summary>
		internal ProjectStylesReferenceObject(ProjectStylesReference reference)
			: base(reference)
		{
		}
	}
}
