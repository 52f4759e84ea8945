/*
 * Builds nomenclature types by specializing the general class-object builder. It supplies
 * nomenclature-specific data and re-exposes the inherited Data, Classes, Class and Base as
 * nomenclature types through casts. Constructors either wrap an existing type or start a new one
 * inside a type collection, optionally under a base type.
 */
using System;

using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Structure.Builders;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	using Messages = SelroLia.DOCs.Resources.Strings.Messages;
    public class NomenclatureTypeBuilder
		: ClassObjectBuilder
    {
		[Obsolete]
		public RuleCollection Rules;

		public NomenclatureTypeBuilder(NomenclatureType type)
			: base(type)
		{
		}

		/// <summary>
		/// Passes a null base type, so the new type is built without a parent.
		/// </summary>
		public NomenclatureTypeBuilder(NomenclatureTypes types)
			: this(types, null)
		{
		}

		public NomenclatureTypeBuilder(NomenclatureTypes types, NomenclatureType baseType)
			: base(types, baseType)
		{
		}

		[Obsolete]
		public NomenclatureTypeBuilder(NomenclatureTypes types, NomenclatureType baseType, Classes.ClassObject linkedClass)
			: base(types, baseType)
		{
			// Throws an ArgumentException naming the base type when that base is an
			// InheritNomenclatureType.
			if (baseType is InheritNomenclatureType)
				throw new ArgumentException(string.Format(Messages.CanNotCreateChildTypeError, baseType), nameof(baseType));
		}

		internal new SelroLia.DOCs.Data.NomenclatureClassObject Data
		{
			// The cast assumes the base builder's data is the NomenclatureClassObject that
			// CreateData produces.
			get { return (SelroLia.DOCs.Data.NomenclatureClassObject)base.Data; }
		}

		internal override SelroLia.DOCs.Data.ClassObject CreateData()
		{
			return new SelroLia.DOCs.Data.NomenclatureClassObject();
		}

		public new NomenclatureTypes Classes
		{
			get { return (NomenclatureTypes)base.Classes; }
		}

		public new NomenclatureType Class
		{
			get { return (NomenclatureType)base.Class; }
		}

		public new NomenclatureType Base
		{
			get { return (NomenclatureType)base.Base; }
		}

		[Obsolete]
		public Classes.ClassObject LinkedClass { get; set; }

		[Obsolete]
		public bool LinkedInheritClasses { get; set; }

		[Obsolete]
		public class RuleCollection : StateCollection<NomenclatureRule>
		{
			internal RuleCollection(NomenclatureTypeBuilder builder, System.Collections.Generic.IEnumerable<NomenclatureRule> source)
				: base(source)
			{
				Builder = builder;
			}

			public NomenclatureTypeBuilder Builder { get; private set; }

			protected override bool CanAddItem(NomenclatureRule item)
			{
				// Refuses every item, so rules can only come from the source passed at
				// construction.
				return false;
			}
		}
	}
}
