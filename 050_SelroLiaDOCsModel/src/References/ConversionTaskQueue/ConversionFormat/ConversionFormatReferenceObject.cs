/*
 * Gives typed access to the fields of a conversion format object. FieldKeys holds the Guid of each
 * field, and each property casts the indexer entry for its key to the matching parameter type.
 */
using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.ConversionTaskQueue.ConversionFormat
{
	public class ConversionFormatReferenceObject : SpecialReferenceObject<ConversionFormatReference>
    {
		/// <summary>
		/// Guids that address this object's parameters through the indexer; Name,
		/// SupportedFileTypes and Format are strings and Disable is a boolean.
		/// </summary>
		public static class FieldKeys
		{
			public static readonly System.Guid Name = new System.Guid("a5f16284-fd08-45bb-83a3-3eda62d11e6d");
			public static readonly System.Guid Disable = new System.Guid("3b99ecaa-916a-4020-9cc3-983fe0a5fcd0");
			public static readonly System.Guid SupportedFileTypes = new System.Guid("6166ff53-cf7d-4d7f-b9c8-1ee2a3d2fb1d");
			public static readonly System.Guid Format = new System.Guid("dc37b6a3-4091-4961-9295-9401cbbef7df");
		}

		public ConversionFormatReferenceObject(ConversionFormatReference reference) : base(reference)
		{
		}
		
		public new ConversionFormatType Class => (ConversionFormatType) base.Class;

        public StringParameter Name => (StringParameter) this[FieldKeys.Name];
		public StringParameter SupportedFileTypes => (StringParameter) this[FieldKeys.SupportedFileTypes];
		public BooleanParameter Disable => (BooleanParameter) this[FieldKeys.Disable];
        public StringParameter Format => (StringParameter) this[FieldKeys.Format];
    }
}
