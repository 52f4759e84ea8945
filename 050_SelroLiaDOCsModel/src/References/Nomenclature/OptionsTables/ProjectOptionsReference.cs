/*
 * Defines the project options reference, its objects, and the factory that pairs it with a
 * ProjectOptionsTypes class tree. It follows the same pattern as the project option values
 * reference: objects exist only for ProjectOptionsType classes, and the Classes and Class
 * properties are direct casts. An option exposes its code, a settable link to its product option,
 * a read-only link to its options table set, and a to-many list of its values.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Nomenclature.OptionsTables
{
	public class ProjectOptionsReference : SpecialReference<ProjectOptionsReferenceObject>
	{
		/// <summary>
		/// Like the value reference, the id comes from SystemParameterGroups instead of a literal
		/// guid.
		/// </summary>
		public static readonly Guid ReferenceId = SystemParameterGroups.ProjectOptions;

		public ProjectOptionsReference(ServerConnection connection)
			: base(connection, ReferenceId)
		{
		}

		/// <summary>
		/// Private: used only by the nested Factory.
		/// </summary>
		private ProjectOptionsReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{
		}

		public new ProjectOptionsTypes Classes
		{
			// Throws InvalidCastException if the base tree is not a ProjectOptionsTypes.
			get { return (ProjectOptionsTypes)base.Classes; }
		}

		protected override ProjectOptionsReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			// Classes of another type, or null, produce null instead of an object.
			var type = classObject as ProjectOptionsType;
			if (type == null)
				return null;

			return new ProjectOptionsReferenceObject(this);
		}

		public class Factory : SpecialReferenceFactory<ProjectOptionsReference, ProjectOptionsTypes>
		{
			/// <summary>
			/// Internal, so only this assembly creates the factory.
			/// </summary>
			internal Factory()
			{
			}

			public override ProjectOptionsReference CreateReference(ParameterGroup masterGroup)
			{
				return new ProjectOptionsReference(masterGroup);
			}

			public override ProjectOptionsTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new ProjectOptionsTypes(masterGroup);
			}
		}
	}

	/// <summary>Опция проекта: опция изделия в наборе таблиц опций со своими значениями.</summary>
	public class ProjectOptionsReferenceObject : SpecialReferenceObject<ProjectOptionsReference>
	{
		public class FieldKeys
		{
			public static readonly Guid Group = new Guid("c68c0d34-ebfd-4fdc-8265-ed36e5141edd"); // Group
			public static readonly Guid Code = new Guid("ba630b1b-5c69-4877-9964-ba17c0471b82"); // Code
			public static readonly Guid MajorMinor = new Guid("11614735-c03a-4861-bd34-d3e8c3aef4de"); // MajorMinor
		}

		public class RelationKeys
		{
			/// <summary>
			/// The same links as ProductOptions' ProjectOptions and OptionsTableSet's ProjectOptions,
			/// seen from the project option's end. ProjectOptionValues is this build's own
			/// reference link.
			/// </summary>
			public static readonly Guid ProductOption = new Guid("E61F6966-C035-4F8A-86EC-FC7A7A4FBCC4"); // ProductOption
			public static readonly Guid OptionsTableSets = new Guid("c4bfccaf-7d2a-4364-96f1-b90f5a27f537"); // OptionsTableSets
			/// <summary>
			/// This link key also comes from SystemParameterGroups, and Values reads the option's
			/// value objects through it.
			/// </summary>
			public static readonly Guid ProjectOptionValues = SystemParameterGroups.ProjectOptionValuesProjectOptionsLink; // ProjectOptionValues
		}

		/// <summary>
		/// Internal; objects are created through CreateReferenceObjectForClass or other code in
		/// this assembly.
		/// </summary>
		internal ProjectOptionsReferenceObject(ProjectOptionsReference reference)
			: base(reference)
		{
		}

		/// <summary>Тип объекта</summary>
		public new ProjectOptionsType Class
		{
			get { return (ProjectOptionsType)base.Class; }
		}

		/// <summary>Код опции.</summary>
		public string Code
		{
			// A null field value comes back as null; a non-string value throws on the cast.
			get { return (string)this[FieldKeys.Code].Value; }
			set { this[FieldKeys.Code].Value = value; }
		}

		/// <summary>Опция изделия.</summary>
		public ProductOptionsReferenceObject ProductOption
		{
			// A direct cast, so a linked object of another type throws.
			get { return (ProductOptionsReferenceObject)GetObject(RelationKeys.ProductOption); }
			// Writes the same relation that the getter reads, through SetLinkedObject.
			set { SetLinkedObject(RelationKeys.ProductOption, value); }
		}

		/// <summary>Набор таблиц опций, которому принадлежит опция.</summary>
		public OptionsTableSetReferenceObject OptionsTableSets
		{
			// Read as one linked object through GetObject, and no setter is offered.
			get { return (OptionsTableSetReferenceObject)GetObject(RelationKeys.OptionsTableSets); }
		}

		/// <summary>Значения опции в наборе таблиц.</summary>
		public IList<ProjectOptionValuesReferenceObject> Values => (IList<ProjectOptionValuesReferenceObject>)Links.ToMany[RelationKeys.ProjectOptionValues].Objects;
	}
}
