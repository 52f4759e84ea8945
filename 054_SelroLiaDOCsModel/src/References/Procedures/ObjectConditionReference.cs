/*
 * Defines a special reference of condition objects, each holding a name, a reference Guid and a
 * condition string. The nested Factory creates both the reference and its class tree from one
 * parameter group. The class tree turns every class into a ReferenceConditionType, and the
 * reference builds a ReferenceConditionObject only for such classes. When an object's reference
 * Guid changes, its condition text is cleared. The typed properties cast the base members to these
 * concrete types.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Procedures
{
	public class ObjectConditionReference : SpecialReference<ReferenceConditionObject>
	{
		private ObjectConditionReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{
		}

		public ReferenceConditionTypes Classes
		{
			get { return (ReferenceConditionTypes)base.Classes; }
		}

		/// <summary>
		/// Any class that is not a ReferenceConditionType gets null instead of an object.
		/// </summary>
		protected override ReferenceConditionObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			if (!(classObject is ReferenceConditionType))
			{
				return null;
			}

			return new ReferenceConditionObject(this);
		}

		/// <summary>
		/// The constructor is internal, so code outside this assembly cannot create the factory.
		/// </summary>
		public class Factory : SpecialReferenceFactory<ObjectConditionReference, ReferenceConditionTypes>
		{
			internal Factory()
			{
			}

			public override ObjectConditionReference CreateReference(ParameterGroup masterGroup)
			{
				return new ObjectConditionReference(masterGroup);
			}

			public override ReferenceConditionTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new ReferenceConditionTypes(masterGroup);
			}
		}
	}

	public class ReferenceConditionObject : SpecialReferenceObject<ObjectConditionReference>
	{
		/// <summary>
		/// The base handler runs first, and then this object reacts to the change.
		/// </summary>
		protected override void OnParameterChanged(Parameter p, object oldValue)
		{
			base.OnParameterChanged(p, oldValue);

			// The condition is cleared only when the changed parameter is the reference field and
			// the condition holds text. A condition that is already empty is left as it is.
			if (p.ParameterInfo.Guid == FieldKeys.Reference &&
				!Condition.IsEmpty)
			{
				Condition.Value = string.Empty;
			}
		}

		internal ReferenceConditionObject(ObjectConditionReference reference)
			: base(reference)
		{
		}

		public ReferenceConditionType Class
		{
			get { return (ReferenceConditionType)base.Class; }
		}

		public StringParameter Name
		{
			get { return (StringParameter)base[FieldKeys.Name]; }
		}

		public GuidParameter ConditionReference
		{
			get { return (GuidParameter)base[FieldKeys.Reference]; }
		}

		public StringParameter Condition
		{
			get { return (StringParameter)base[FieldKeys.Condition]; }
		}

		/// <summary>
		/// These Guids are the indexer keys used by Name, ConditionReference and Condition, and
		/// each must match a field of the parameter group.
		/// </summary>
		public class FieldKeys
		{
			public static readonly Guid Name = new Guid("b61028d6-d17b-4615-81cc-4ca9cd37fb10");

			public static readonly Guid Reference = new Guid("71fb1911-694f-4106-8641-7b27516d2c3b");

			public static readonly Guid Condition = new Guid("6e40f04c-ca99-43d3-b353-0a1e240abbe8");
		}
	}

	public class ReferenceConditionType : ClassObject
	{
		internal ReferenceConditionType(ReferenceConditionTypes owner)
			: base(owner)
		{
		}

		public ReferenceConditionTypes Classes
		{
			get { return (ReferenceConditionTypes)base.Classes; }
		}

		/// <summary>
		/// Uses IsInherit against the ProcedureReference key rather than comparing this class's own
		/// Guid.
		/// </summary>
		public bool IsProcedureReference
		{
			get { return IsInherit(ReferenceConditionTypes.Keys.ProcedureReference); }
		}
	}

	public class ReferenceConditionTypes : SpecialClassTree<ReferenceConditionType>
	{
		internal ReferenceConditionTypes(ParameterGroup group)
			: base(group)
		{
		}

		public ReferenceConditionType ProcedureReference
		{
			get { return this.Find(Keys.ProcedureReference); }
		}

		/// <summary>
		/// classGuid is ignored, so every class in this tree becomes a ReferenceConditionType.
		/// </summary>
		protected override ReferenceConditionType CreateClassObject(Guid classGuid)
		{
			return new ReferenceConditionType(this);
		}

		public class Keys
		{
			public static readonly Guid ProcedureReference = new Guid("0d020f15-7d41-482f-83f8-d413bdc87e41");
		}
	}
}
