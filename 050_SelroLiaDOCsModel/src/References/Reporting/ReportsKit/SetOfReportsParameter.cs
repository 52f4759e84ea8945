/*
 * Stored kit parameter with a name, a type code, a constant flag and a value kept as a string.
 * CreateContextParameter converts it into the reporting library's runtime SetOfReportsParameter,
 * reading the value according to the type code.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Reporting.ReportsKit
{
	public class SetOfReportsParameter : SpecialReferenceObject<SetOfReportsParameters>
	{
		public SelroLia.Reporting.SetOfReportsParameter CreateContextParameter()
		{
			var csp = new SelroLia.Reporting.SetOfReportsParameter { IsConstant = this.IsConstant, Name = this.Name };

			object value = null;
			// The type code is read as Int32; codes 0 to 4 read Value as string, Int32, double,
			// Boolean or DateTime, and any other code leaves the value null.
			switch ( this.Type.GetInt32() )
			{
				case 0:
					value = this.Value.GetString();
					break;
				case 1:
					value = this.Value.GetInt32();
					break;
				case 2:
					// For example, a type code of 2 reads Value through GetDouble.
					value = this.Value.GetDouble();
					break;
				case 3:
					value = this.Value.GetBoolean();
					break;
				case 4:
					value = this.Value.GetDateTime();
					break;
			}

			csp.Value = value;

			return csp;
		}

		internal SetOfReportsParameter( SetOfReportsParameters reference )
			: base( reference )
		{
		}

		public StringParameter Name
		{
			get { return (StringParameter)this[FieldKeys.Name]; }
		}

		public StringParameter Type
		{
			get { return (StringParameter)this[FieldKeys.Type]; }
		}

		public BooleanParameter IsConstant
		{
			get { return (BooleanParameter)this[FieldKeys.IsConstant]; }
		}

		public StringParameter Value
		{
			get { return (StringParameter)this[FieldKeys.Value]; }
		}

		/// <summary>
		/// Guids that locate each field in the object's parameters.
		/// </summary>
		public class FieldKeys
		{
			public static readonly Guid Name = new Guid( "e13e7d9d-b1d1-4116-8b56-d1bed7a10173" );

			public static readonly Guid Type = new Guid( "6b8369c5-2077-47a4-9539-31b9e5f0ea3b" );

			public static readonly Guid IsConstant = new Guid( "b14edc02-9243-400f-a5d1-53f07778f499" );

			public static readonly Guid Value = new Guid( "6fb27dd5-1365-415e-a702-4fe4a334aae9" );
		}
	}
}
