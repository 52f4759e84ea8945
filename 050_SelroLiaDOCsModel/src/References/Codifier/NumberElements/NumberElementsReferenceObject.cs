/*
 * Base class for the tokens that make up a generated number. GetTextValue calls the virtual
 * GetTextValueInternal and stores the result. The base implementation throws
 * NotSupportedException, so every usable token kind must override it. GetTestValue produces a
 * value from a sample string without an object to number, and it also throws unless overridden.
 * GetRegexTemplate falls back to the text value. FieldKeys collects the parameter identifiers read
 * through the indexer: Name here, and Parameter, StartPosition, SymbolCount and
 * ShowOnlyLastTwoDigits in the subclasses.
 */
using System;
using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.Codifier.NumberElements
{
	using Resources = SelroLia.DOCs.Resources;
	public class NumberElementsReferenceObject : SpecialReferenceObject<NumberElementsReference>
	{
		#region Fields
		/// <summary>
		/// Overwritten with the latest result on every GetTextValue call, including calls made
		/// through GetRegexTemplate.
		/// </summary>
		string _value;
		#endregion Fields

		#region Methods
		public string GetTextValue( ReferenceObject referenceObject )
		{
			_value = GetTextValueInternal( referenceObject );
			return _value;
		}

		/// <summary>
		/// The string argument is a sample input. The parameter-text token cuts its substring from
		/// it, while the text and year tokens ignore it.
		/// </summary>
		public virtual string GetTestValue(string parameter)
		{
			throw new NotSupportedException(string.Format(Resources.Strings.Messages.WrongTokenType, ToString()));
		}

		/// <summary>
		/// Defaults to the same text GetTextValue returns; an override can supply a different
		/// pattern.
		/// </summary>
		public virtual string GetRegexTemplate(ReferenceObject referenceObject)
		{
			return GetTextValue(referenceObject);
		}

		#region Template method

		/// <summary>
		/// Override point for each token kind; the referenceObject argument is the object being
		/// numbered, and some overrides ignore it.
		/// </summary>
		protected virtual string GetTextValueInternal( ReferenceObject referenceObject )
		{
			throw new NotSupportedException( string.Format( Resources.Strings.Messages.WrongTokenType, ToString() ) );
		}

		#endregion

		#endregion Methods

		#region Constructors
		internal NumberElementsReferenceObject( NumberElementsReference reference )
			: base( reference )
		{
		}
		#endregion Constructors

		#region Properties
		/// <summary>
		/// The cast assumes the object's class was created by NumberElementsTypes.
		/// </summary>
		public new NumberElementsType Class
		{
			get { return ( NumberElementsType )base.Class; }
		}

		public StringParameter Name
		{
			get { return ( StringParameter )this[FieldKeys.Name]; }
		}
		#endregion Properties

		#region Classes

		/// <summary>
		/// Parameter identifiers used with the indexer to read this token's fields.
		/// </summary>
		public class FieldKeys
		{
			#region Fields

			public static readonly Guid Name = new Guid( "{9e9589bc-de41-43ff-9104-3a6d579d2f6d}" );
			public static readonly Guid IsNullable = new Guid( "{70351889-afc6-4e9f-8df1-fb0a898db19f}" );
			public static readonly Guid NullableConditions = new Guid( "{79154224-0727-411a-a5cc-a3c06dcef03a}" );
			public static readonly Guid MaxCounterValue = new Guid( "{6fc0791a-bc7e-4335-bd88-ffcd5b95d3e5}" );
			public static readonly Guid StartWith = new Guid( "{ff9652c0-d8fd-4c6f-9f82-319dbeedb04a}" );
			public static readonly Guid Step = new Guid( "{fe5dc79d-4e3b-4f98-a0f5-c7160356ad2f}" );
			public static readonly Guid PositionCount = new Guid( "{3d621c6f-0f9d-4c0f-b4aa-e59a33021001}" );
			public static readonly Guid Parameter = new Guid( "{1d3a3b25-324d-4d9c-a741-a2e8ad080d1e}" );
			public static readonly Guid StartPosition = new Guid( "{19a9cfbd-5792-47b1-af0f-b331a4307150}" );
			public static readonly Guid SymbolCount = new Guid( "{a7ed827b-9ef7-4a68-b81b-dcfb53b96b7a}" );
			public static readonly Guid Format = new Guid( "{04d0287f-0328-4d03-892b-7a7b4c86de14}" );
			public static readonly Guid FormulaText = new Guid( "{fef5a537-024c-40b2-9df8-3488f40845fc}" );
			public static readonly Guid ShowLeadingZeros = new Guid( "{249d53d9-b9c5-4335-98f7-8f682f7da598}" );
			public static readonly Guid ShowOnlyLastTwoDigits = new Guid( "{0e2af111-fce8-4c4c-acd5-fa226336c7bb}" );

			public static readonly Guid RestartDay = new Guid( "{f154e797-733e-4c54-8fa2-7912229d3040}" );
			public static readonly Guid RestartMonth = new Guid( "{69ef75ee-64cb-4e04-a5cc-d156bd16b666}" );

			public static readonly Guid Reference = new Guid( "{6b819225-9709-453d-85b6-7caff4155b1d}" );
			public static readonly Guid ReferenceObject = new Guid( "{8052acc7-17e3-4245-935f-3c9a0a7a5ef4}" );

			public static readonly Guid CounterSelectionRule = new Guid( "{f0f473eb-b336-4c7a-a375-0e8c3181ec2c}" );
			#endregion Fields
		}

		#endregion Classes
	}
}
