/*
 * Wraps the Constraint reference table. ConstraintReference binds to the table through its fixed
 * ReferenceId and builds a ConstraintReferenceObject only for class objects that are
 * ConstraintType. Its nested Factory rebuilds the reference and its ConstraintTypes class tree
 * from a master ParameterGroup. Each ConstraintReferenceObject reads and writes its fields by
 * indexing itself with the GUID keys in FieldKeys and casting the parameter it gets to the
 * expected type, and it reaches its linked table set through the key in RelationKeys.
 */
using System;
using SelroLia.DOCs.Model.Metadata;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Nomenclature.OptionsTables
{
	public class ConstraintReference : SpecialReference<ConstraintReferenceObject>
	{
		/// <summary>
		/// Id of the table this wrapper binds to; the public constructor passes it to the base, so
		/// it has to match the table's id in the metadata.
		/// </summary>
		public static readonly Guid ReferenceId = new Guid("f08a8113-1d3a-422f-8c9d-b7d863df6ae9"); // Constraint

		public ConstraintReference(ServerConnection connection)
			: base(connection, ReferenceId)
		{
		}

		/// <summary>
		/// Private, so inside this code the nested Factory's CreateReference is the route for
		/// building the reference from a master parameter group.
		/// </summary>
		private ConstraintReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{
		}

		/// <summary>Классификатор справочника Constraint</summary>
		public new ConstraintTypes Classes
		{
			get { return (ConstraintTypes)base.Classes; }
		}

		/// <summary>
		/// Returns null for any class object that is not a ConstraintType, so objects are created
		/// only for classes of this table's own classifier; every ConstraintType, whatever its
		/// subtype, gets the same ConstraintReferenceObject.
		/// </summary>
		protected override ConstraintReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			var type = classObject as ConstraintType;
			if (type == null)
				return null;

			return new ConstraintReferenceObject(this);
		}

		public class Factory : SpecialReferenceFactory<ConstraintReference, ConstraintTypes>
		{
			internal Factory()
			{
			}

			public override ConstraintReference CreateReference(ParameterGroup masterGroup)
			{
				return new ConstraintReference(masterGroup);
			}

			public override ConstraintTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new ConstraintTypes(masterGroup);
			}
		}
	}

	/// <summary>Базовый класс для объекта справочника Constraint</summary>
	public class ConstraintReferenceObject : SpecialReferenceObject<ConstraintReference>
	{
		/// <summary>
		/// GUIDs of the field parameters. The properties below index the object with them and cast
		/// the result, so a key whose parameter has another type would fail at the cast.
		/// </summary>
		public class FieldKeys
		{
			public static readonly Guid Name = new Guid("3b7fc4c3-9c74-4930-8ea6-38d3cdb157f2"); // Name
			public static readonly Guid ConstraintFormula = new Guid("623aee56-3e11-4a57-af57-a87da6c27ce4"); // ConstraintFormula
			public static readonly Guid ConditionFormula = new Guid("cf9d9270-969e-40af-922a-d814a183add6"); // ConditionFormula
			public static readonly Guid LogicalId = new Guid("914e5084-c8fc-4712-af40-f89ffe9fb145"); // LogicalId
			public static readonly Guid Comment = new Guid("6828228c-0952-4113-9add-8da5a248f178"); // Comment
		}

		public class RelationKeys
		{
			public static readonly Guid TableSet = new Guid("9551266d-189e-4bb5-acc0-3c896cdcd790"); // TableSet
		}

		internal ConstraintReferenceObject(ConstraintReference reference)
			: base(reference)
		{
		}

		/// <summary>Тип объекта</summary>
		public new ConstraintType Class
		{
			get { return (ConstraintType)base.Class; }
		}

		/// <summary>Наименование</summary>
		public string Name
		{
			// Read-only here: unlike the two formulas and LogicalId, Name has no setter.
			get { return ((StringParameter)this[FieldKeys.Name]).Value; }
		}

		/// <summary>Исходный код формулы-ограничения</summary>
		public string ConstraintFormula
		{
			get { return ((StringParameter)this[FieldKeys.ConstraintFormula]).Value; }
			set { ((StringParameter)this[FieldKeys.ConstraintFormula]).Value = value; }
		}

		/// <summary>Глобальный идентификатор объекта Constraint</summary>
		public Guid LogicalId
		{
			get { return ((GuidParameter)this[FieldKeys.LogicalId]).Value; }
			set { ((GuidParameter)this[FieldKeys.LogicalId]).Value = value; }
		}

		/// <summary>Исходный код формулы-фильтра</summary>
		public string ConditionFormula
		{
			get { return ((StringParameter)this[FieldKeys.ConditionFormula]).Value; }
			set { ((StringParameter)this[FieldKeys.ConditionFormula]).Value = value; }
		}

		/// <summary>Комментарий</summary>
		public string Comment { get { return (string)((StringParameter)this[FieldKeys.Comment]); } }

		/// <summary>Набор таблиц опций</summary>
		public OptionsTableSetReferenceObject TableSet
		{
			// The getter assumes the object linked through TableSet is an
			// OptionsTableSetReferenceObject; the setter replaces that link through
			// SetLinkedObject.
			get { return (OptionsTableSetReferenceObject)GetObject(RelationKeys.TableSet); }
			set { SetLinkedObject(RelationKeys.TableSet, value); }
		}
	}
}
