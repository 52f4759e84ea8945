/*
 * A decoration element of a procedure scheme, held in a DecoratorReference. Its position on the
 * scheme is stored as two double parameters, read through the Guid keys in Fields.
 */
using System;

using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.Procedures
{
	/// <summary>
	/// Оформление схемы процедуры (надпись, рамка): элемент схемы, не участвующий в маршруте.
	/// </summary>
	public class DecoratorObject : SpecialReferenceObject<DecoratorReference>
	{
		public static class Fields
		{
			public static readonly Guid X = new Guid( "6011479c-af00-5243-aa1c-8ea3478f4c9a" );
			public static readonly Guid Y = new Guid( "88c1b1ec-8235-5ebf-81ce-9cd3aefbe503" );
		}

		internal DecoratorObject( DecoratorReference reference )
			: base( reference )
		{
		}

		/// <summary>
		/// Each read fetches the value from ParameterValues and casts it to DoubleParameter.
		/// </summary>
		public DoubleParameter X => (DoubleParameter)ParameterValues[ Fields.X ];

		public DoubleParameter Y => (DoubleParameter)ParameterValues[ Fields.Y ];
	}
}
