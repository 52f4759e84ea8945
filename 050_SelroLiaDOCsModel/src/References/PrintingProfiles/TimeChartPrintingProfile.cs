/*
 * Typed view over a time-chart printing profile object. Each property looks up one of the object's
 * parameters by a fixed Guid from FieldKeys and casts it to the expected parameter type. Two enum
 * properties wrap Int32 parameters, converting between the enum and the stored integer. Class
 * narrows the base class to PrintingProfileType. The values live in the object's parameters, and
 * this class keeps no state of its own.
 */
using System;

namespace SelroLia.DOCs.Model.References.PrintingProfiles
{
	using System.Drawing;
	using Model.Parameters;

	public class TimeChartPrintingProfile : SpecialReferenceObject<PrintingProfileReference>
	{
		/// <summary>
		/// Guids that identify each parameter in the object's indexer. A property and its key must
		/// stay paired: if a key's parameter has another type, the cast in the property throws
		/// InvalidCastException.
		/// </summary>
		public class FieldKeys
		{
			public static readonly Guid Name = new Guid("856a7770-5e77-47de-992a-56470910d13c");
			public static readonly Guid Default = new Guid("674c6383-866e-457f-a7e6-ab7868a244e3");
			public static readonly Guid Shared = new Guid("1e38a50c-78b4-4861-a50a-38089a50ed70");
			public static readonly Guid Begin = new Guid("8af2a88a-dfc4-4785-998a-aa07fe0c51c9");
			public static readonly Guid End = new Guid("7a08e2fb-9c0c-45da-910d-72ec3963d260");
			public static readonly Guid PageWidth = new Guid("6ff2ee9f-728c-48cb-9c7a-9182599e1925");
			public static readonly Guid PageHeight = new Guid("2f262e43-b168-4b94-a2a3-b23642f0a6d3");
			public static readonly Guid Landscape = new Guid("3568d933-36a7-425c-a881-0bdbdbb78a72");
			public static readonly Guid LeftMargin = new Guid("4401a43e-6517-496c-b629-4d191cb45ffc");
			public static readonly Guid RightMargin = new Guid("b0d10123-d888-4c7f-99f7-81e7db2b7a2f");
			public static readonly Guid TopMargin = new Guid("0df43497-5038-42d7-a738-7a1c522472cf");
			public static readonly Guid BottomMargin = new Guid("afbf7bd5-169d-49c7-9d6c-6dd89d0810c6");
			public static readonly Guid PageNumberPosition = new Guid("2db4cf34-5206-4f5e-964f-09e6a1e83977");
			public static readonly Guid FitContentMode = new Guid("fd22802e-8519-472d-b914-8a095dd00c84");
			public static readonly Guid TransparentBackground = new Guid("9d8c4fb5-d238-4a9c-80f0-163f6b156e4f");
			public static readonly Guid HighlightToday = new Guid("2a246a81-18c6-4564-a0c6-38856798045c");
			public static readonly Guid RepeatHeader = new Guid("6e3679ca-2783-4b1d-979a-2c5b62abdf68");
			public static readonly Guid PrintLegend = new Guid("94b35631-dbaf-41fe-b84a-ed6971530ec8");
			public static readonly Guid PrintTimeChart = new Guid("7262143f-2e61-4236-b0c6-257bb492a82d");
			public static readonly Guid CopyCount = new Guid("27590932-989b-4330-aa13-34ee53f7a991");
			public static readonly Guid Resolution = new Guid("b1ff22c8-7a20-4663-8dd3-7431bed9f766");

            /// <summary>
            /// Header and footer texts have separate keys for regular, first and last pages, and
            /// each is read as a StringParameter.
            /// </summary>
            public static readonly Guid PageHeader = new Guid("3682a8a7-6fc9-4558-9cc1-07d8aedd6401");
            public static readonly Guid PageFooter = new Guid("ca344741-5190-4054-b78a-13ddc920b00e");
            public static readonly Guid FirstPageHeader = new Guid("60805cb2-6932-4d16-9b38-d4c66a8d5723");
            public static readonly Guid FirstPageFooter = new Guid("223ce700-ce3a-4f12-8fed-d261c24265d4");
			public static readonly Guid LastPageHeader = new Guid("07ae8ec1-572c-4eeb-9feb-ae29872efdf9");
			public static readonly Guid LastPageFooter = new Guid("90afb863-b73e-4082-8737-072d29fa38e4");

            public static readonly Guid DifferentFirstPage = new Guid("5992026b-a3ba-4c9d-815a-a64605fa0afe");
			public static readonly Guid DifferentLastPage = new Guid("e1388ea3-ab09-423a-b913-6772d7e7b110");
		}

		#region Properties

		/// <summary>
		/// The enum is stored as an integer. The getter casts the parameter's Value and the setter
		/// writes (int)value. The cast does not check that the integer names a defined member.
		/// </summary>
		public PageNumberPosition PageNumberPosition
		{
			get { return (PageNumberPosition)this.PageNumberPositionParameter.Value; }
			set { this.PageNumberPositionParameter.Value = (int)value; }
		}

		/// <summary>
		/// Same integer round trip as PageNumberPosition, through FitContentModeParameter.
		/// </summary>
		public FitContentMode FitContentMode
		{
			get { return (FitContentMode)this.FitContentModeParameter.Value; }
			set { this.FitContentModeParameter.Value = (int)value; }
		}

		#endregion

		/// <summary>
		/// Internal constructor that binds the profile to its PrintingProfileReference through the
		/// base class.
		/// </summary>
		internal TimeChartPrintingProfile(PrintingProfileReference reference)
			: base(reference)
		{
		}

		/// <summary>
		/// Hides the base Class with a cast, which throws InvalidCastException if the base class
		/// object is not a PrintingProfileType.
		/// </summary>
		public new PrintingProfileType Class
		{
			get { return (PrintingProfileType)base.Class; }
		}

		/// <summary>
		/// Each getter reads the indexer on every call and returns the parameter object, not its
		/// value. Callers read or assign through that object, as the enum properties do with Value.
		/// </summary>
		public StringParameter Name
		{
			get { return (StringParameter)this[FieldKeys.Name]; }
		}

		public BooleanParameter Default
		{
			get { return (BooleanParameter)this[FieldKeys.Default]; }
		}

		public BooleanParameter Shared
		{
			get { return (BooleanParameter)this[FieldKeys.Shared]; }
		}

		/// <summary>
		/// Begin and End are separate DateTime parameters; nothing here checks that Begin precedes
		/// End.
		/// </summary>
		public DateTimeParameter Begin
		{
			get { return (DateTimeParameter)this[FieldKeys.Begin]; }
		}

		public DateTimeParameter End
		{
			get { return (DateTimeParameter)this[FieldKeys.End]; }
		}

		/// <summary>
		/// Page size and the four margins are Double parameters with no unit or range check in this
		/// class.
		/// </summary>
		public DoubleParameter PageWidth
		{
			get { return (DoubleParameter)this[FieldKeys.PageWidth]; }
		}

		public DoubleParameter PageHeight
		{
			get { return (DoubleParameter)this[FieldKeys.PageHeight]; }
		}

		public BooleanParameter Landscape
		{
			get { return (BooleanParameter)this[FieldKeys.Landscape]; }
		}

		public DoubleParameter LeftMargin
		{
			get { return (DoubleParameter)this[FieldKeys.LeftMargin]; }
		}

		public DoubleParameter RightMargin
		{
			get { return (DoubleParameter)this[FieldKeys.RightMargin]; }
		}

		public DoubleParameter TopMargin
		{
			get { return (DoubleParameter)this[FieldKeys.TopMargin]; }
		}

		public DoubleParameter BottomMargin
		{
			get { return (DoubleParameter)this[FieldKeys.BottomMargin]; }
		}

		/// <summary>
		/// Raw integer parameters behind PageNumberPosition and FitContentMode; writing them
		/// directly bypasses the enum conversion.
		/// </summary>
		public Int32Parameter PageNumberPositionParameter
		{
			get { return (Int32Parameter)this[FieldKeys.PageNumberPosition]; }
		}

		public Int32Parameter FitContentModeParameter
		{
			get { return (Int32Parameter)this[FieldKeys.FitContentMode]; }
		}

		public BooleanParameter TransparentBackground
		{
			get { return (BooleanParameter)this[FieldKeys.TransparentBackground]; }
		}

		public BooleanParameter HighlightToday
		{
			get { return (BooleanParameter)this[FieldKeys.HighlightToday]; }
		}

		public BooleanParameter RepeatHeader
		{
			get { return (BooleanParameter)this[FieldKeys.RepeatHeader]; }
		}

		public BooleanParameter PrintLegend
		{
			get { return (BooleanParameter)this[FieldKeys.PrintLegend]; }
		}

		public BooleanParameter PrintTimeChart
		{
			get { return (BooleanParameter)this[FieldKeys.PrintTimeChart]; }
		}

		/// <summary>
		/// Copy count and resolution are plain Int32 parameters that this class does not bound, so
		/// zero or negative values pass through.
		/// </summary>
		public Int32Parameter CopyCount
		{
			get { return (Int32Parameter)this[FieldKeys.CopyCount]; }
		}

		public Int32Parameter Resolution
		{
			get { return (Int32Parameter)this[FieldKeys.Resolution]; }
		}

		/// <summary>
		/// Regular page header and footer; the FirstPage and LastPage variants below each have
		/// their own parameter.
		/// </summary>
		public StringParameter PageHeader
		{
			get { return (StringParameter)this[FieldKeys.PageHeader]; }
		}

		public StringParameter PageFooter
		{
			get { return (StringParameter)this[FieldKeys.PageFooter]; }
		}

		public StringParameter FirstPageHeader
		{
			get { return (StringParameter)this[FieldKeys.FirstPageHeader]; }
		}

		public StringParameter FirstPageFooter
		{
			get { return (StringParameter)this[FieldKeys.FirstPageFooter]; }
		}

		public StringParameter LastPageHeader
		{
			get { return (StringParameter)this[FieldKeys.LastPageHeader]; }
		}

		public StringParameter LastPageFooter
		{
			get { return (StringParameter)this[FieldKeys.LastPageFooter]; }
		}

		/// <summary>
		/// Boolean flags stored next to the first and last page texts; this class does not tie them
		/// to those texts.
		/// </summary>
		public BooleanParameter DifferentFirstPage
		{
			get { return (BooleanParameter)this[FieldKeys.DifferentFirstPage]; }
		}

		public BooleanParameter DifferentLastPage
		{
			get { return (BooleanParameter)this[FieldKeys.DifferentLastPage]; }
		}
	}
}
