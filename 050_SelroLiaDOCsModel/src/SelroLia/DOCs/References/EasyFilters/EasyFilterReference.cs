/*
 * Typed reference of filter entries. It builds an EasyFilterObject for each EasyFilterType class.
 * Its Factory creates the reference and its EasyFilterTypes tree from a master parameter group.
 */
using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Search.Path;

namespace SelroLia.DOCs.References.EasyFilters
{
	public class EasyFilterReference : SpecialReference<EasyFilterObject>
	{
		/// <summary>
		/// Uses the same Guid as the relation key under which EasyFilterSetObject lists its filter
		/// entries.
		/// </summary>
		public static readonly Guid ReferenceId = EasyFilterSetObject.RelationKeys.EasyFilterObjects;

		/// <summary>
		/// Private, so references built from a master group come only through
		/// Factory.CreateReference.
		/// </summary>
		private EasyFilterReference( ParameterGroup masterGroup ) : base( masterGroup )
		{
		}

		public EasyFilterTypes Classes
		{
			get { return ( EasyFilterTypes )base.Classes; }
		}

		/// <summary>
		/// A class that is not an EasyFilterType yields null, and no object is created.
		/// </summary>
		protected override EasyFilterObject CreateReferenceObjectForClass( ClassObject classObject )
		{
			EasyFilterType typedClass = classObject as EasyFilterType;

			if ( typedClass == null )
				return null;

			var isEasyFilterObject = typedClass.IsEasyFilterObject;

			return new EasyFilterObject( this );
		}

		public class Factory : SpecialReferenceFactory<EasyFilterReference, EasyFilterTypes>
		{
			/// <summary>
			/// Internal, so only this assembly can construct the factory.
			/// </summary>
			internal Factory()
			{
			}

			public override EasyFilterReference CreateReference( ParameterGroup masterGroup )
			{
				return new EasyFilterReference( masterGroup );
			}

			public override EasyFilterTypes CreateClassTree( ParameterGroup masterGroup )
			{
				return new EasyFilterTypes( masterGroup );
			}
		}
	}
}
