/*
 * Class tree for number element tokens. CreateClassObject returns a NumberElementsType whatever
 * the GUID, so every class in the tree shares that type. The named properties look up the base
 * classes through Find using the GUIDs in Keys, and NumberElementsType tests inheritance against
 * the same Keys. The constructor is internal, so instances come from the owning reference's code.
 */
using System;
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Codifier.NumberElements
{
	public class NumberElementsTypes : SpecialClassTree<NumberElementsType>
	{
		#region Methods
		#region Template method
		/// <summary>
		/// The GUID is not examined; every class object in this tree is created as a
		/// NumberElementsType.
		/// </summary>
		protected override NumberElementsType CreateClassObject( Guid classGuid )
		{
			return new NumberElementsType( this );
		}
		#endregion
		#endregion Methods

		#region Constructors
		internal NumberElementsTypes( Structure.ParameterGroup group )
			: base( group )
		{
		}
		#endregion Constructors

		#region Properties
		public NumberElementsType NumberElements
		{
			// Each property repeats the Find lookup on every access rather than caching the
			// result.
			get { return Find( Keys.NumberElements ); }
		}
		public NumberElementsType Year
		{
			get { return Find( Keys.Year ); }
		}
		public NumberElementsType Month
		{
			get { return Find( Keys.Month ); }
		}
		public NumberElementsType SomeText
		{
			get { return Find( Keys.SomeText ); }
		}
		public NumberElementsType Counter
		{
			get { return Find( Keys.Counter ); }
		}
		public NumberElementsType ParameterText
		{
			get { return Find( Keys.ParameterText ); }
		}
		public NumberElementsType CurrentDate
		{
			get { return Find( Keys.CurrentDate ); }
		}
		public NumberElementsType Formula
		{
			get { return Find( Keys.Formula ); }
		}
		#endregion Properties

		#region Classes
		/// <summary>
		/// GUIDs of the base token classes, shared by the lookups here and the Is* checks in
		/// NumberElementsType.
		/// </summary>
		public class Keys
		{
			#region Fields
			public static readonly Guid NumberElements = new Guid( "{b1f9c3aa-6677-40be-a2e6-d2c7007ba181}" );
			public static readonly Guid Year = new Guid( "{65a9f171-2c4d-46ce-a92b-4a88e1674260}" );
			public static readonly Guid Month = new Guid( "{fac4928b-00fb-4e2e-a79b-944157e54d3f}" );
			public static readonly Guid SomeText = new Guid( "{212cf094-595a-4f85-ae21-371bc72dc57f}" );
			public static readonly Guid Counter = new Guid( "{7facc12e-ad12-43f3-b9a1-c114bd197eb3}" );
			public static readonly Guid ParameterText = new Guid( "{d8082dee-39bd-4094-a864-a42446b263f1}" );
			public static readonly Guid CurrentDate = new Guid( "{0bb9dfdd-172a-4c77-9ff1-edaa25fc6815}" );
			public static readonly Guid Formula = new Guid( "{d8aec1e4-a081-45d0-82c9-02e3e31a734c}" );
			#endregion Fields
		}
		#endregion Classes
	}
}
