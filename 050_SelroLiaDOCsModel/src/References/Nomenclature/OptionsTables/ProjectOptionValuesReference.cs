/*
 * Defines the project option values reference, its objects, and the factory that builds it from a
 * master parameter group together with a ProjectOptionValuesTypes class tree. Objects are made
 * only for classes that are ProjectOptionValuesType. An object reads and writes its code field,
 * reads and sets its link to a product option value, and reads its options table set, which it
 * cannot set.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Nomenclature.OptionsTables
{
	public class ProjectOptionValuesReference : SpecialReference<ProjectOptionValuesReferenceObject>
	{
		public static readonly Guid ReferenceId = SystemParameterGroups.ProjectOptionValues;

		public ProjectOptionValuesReference(ServerConnection connection)
			: base(connection, ReferenceId)
		{
		}

		/// <summary>
		/// Private: reached only through the nested Factory, which also supplies the typed class
		/// tree.
		/// </summary>
		private ProjectOptionValuesReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{
		}

		public new ProjectOptionValuesTypes Classes
		{
			// Hides the base property with the typed tree; the direct cast throws
			// InvalidCastException if the base tree is not a ProjectOptionValuesTypes.
			get { return (ProjectOptionValuesTypes)base.Classes; }
		}

		protected override ProjectOptionValuesReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			var type = classObject as ProjectOptionValuesType;
			// Any class that is not a ProjectOptionValuesType, including null, gets no object; the
			// caller receives null.
			if (type == null)
				return null;

			return new ProjectOptionValuesReferenceObject(this);
		}

		public class Factory : SpecialReferenceFactory<ProjectOptionValuesReference, ProjectOptionValuesTypes>
		{
			internal Factory()
			{
			}

			public override ProjectOptionValuesReference CreateReference(ParameterGroup masterGroup)
			{
				return new ProjectOptionValuesReference(masterGroup);
			}

			/// <summary>
			/// Unlike the design numbers factory, this one builds a real class tree, which the
			/// Classes and Class casts depend on.
			/// </summary>
			public override ProjectOptionValuesTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new ProjectOptionValuesTypes(masterGroup);
			}
		}
	}

	/// <summary>Значение опции проекта: значение опции изделия в наборе таблиц опций.</summary>
	public class ProjectOptionValuesReferenceObject : SpecialReferenceObject<ProjectOptionValuesReference>
	{
		public class FieldKeys
		{
			public static readonly Guid Code = new Guid("dbe0a164-fc38-4c4a-a664-ffb85df351de"); // Code
			public static readonly Guid Name = new Guid("c9e90a36-ee33-47b1-85d0-bf82f3bc3e05"); // Name
		}

		public class RelationKeys
		{
			/// <summary>
			/// The same links as ProductOptionValues' ProjectOptionValues, OptionsTableSet's
			/// ProjectOptionValues and ProductsClassifier's ProjectOptionValue, seen from this end.
			/// </summary>
			public static readonly Guid ProductOptionValue = new Guid("21883A64-808D-4F9E-B30F-9DB064E9FA98"); // ProductOptionValue
			public static readonly Guid OptionsTableSet = new Guid("1628b048-2023-4a88-b4f2-cfbe3f248411"); // OptionsTableSet
			public static readonly Guid ConfigurationManagerObjects = new Guid("6229bd93-30ba-4c13-8448-d6b451d1aab9"); // ConfigurationManagerObjects
		}

		/// <summary>
		/// Internal, so objects come only from this assembly, for example from
		/// CreateReferenceObjectForClass.
		/// </summary>
		internal ProjectOptionValuesReferenceObject(ProjectOptionValuesReference reference)
			: base(reference)
		{
		}

		/// <summary>Тип объекта</summary>
		public new ProjectOptionValuesType Class
		{
			get { return (ProjectOptionValuesType)base.Class; }
		}

		/// <summary>Код значения.</summary>
		public string Code
		{
			// A direct cast: a null value passes through as null, and a non-string value throws.
			get { return (string)this[FieldKeys.Code].Value; }
			set { this[FieldKeys.Code].Value = value; }
		}

		/// <summary>Значение опции изделия.</summary>
		public ProductOptionValuesReferenceObject ProductOptionValue
		{
			// A direct cast, so a linked object of another type throws instead of yielding null.
			get { return (ProductOptionValuesReferenceObject)GetObject(RelationKeys.ProductOptionValue); }
			// The setter writes through SetLinkedObject under the same relation key that the
			// getter reads.
			set { SetLinkedObject(RelationKeys.ProductOptionValue, value); }
		}

		/// <summary>Набор таблиц опций, которому принадлежит значение.</summary>
		public OptionsTableSetReferenceObject OptionsTableSet
		{
			// Read-only here; membership in a table set is not changed through this property.
			get { return (OptionsTableSetReferenceObject)GetObject(RelationKeys.OptionsTableSet); }
		}
	}
}
