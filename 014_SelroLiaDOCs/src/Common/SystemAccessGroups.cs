/*
 * Holds fixed Guid identifiers of access groups, sorted into nested static classes by what they
 * apply to. GetGroups gathers every one of them into a single array. The fields are static
 * readonly, so each Guid is parsed once and cannot be reassigned.
 */
using System;
using System.Diagnostics.CodeAnalysis;


namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// Глобальный Id группы всех пользователей сервера = 0841691D-24B2-4003-94A6-D86FFE87867A
	/// Также об Администраторах системы - 43717784-2C09-4B24-80A1-D49A5B4C1BD3
	/// </summary>
	[SuppressMessage("ReSharper", "InconsistentNaming")]
	public static class SystemAccessGroups
	{
		/// <summary>
		/// The same field names appear in several nested classes with different values. For
		/// example, Author here differs from Reference.Author, so always qualify a group by its
		/// nested class.
		/// </summary>
		public static class ReferenceObject
		{
			public static readonly Guid Author = new Guid("595ED941-F532-4B44-BB9C-13D5A3F48D3C");
			public static readonly Guid Administrate = new Guid("D8E18E69-266C-41DE-95BE-926A918584FA");
			public static readonly Guid Edit = new Guid("39153A87-D5E4-45D5-BE34-D5DAE77C52EC");
			public static readonly Guid EditWithTrashClean = new Guid("91C06F2A-CA52-4CCD-A8DE-E257D02E660E");
			public static readonly Guid View = new Guid("5FC89E67-FDC6-4FD6-9DD3-928087F6C42C");
			public static readonly Guid ReadOnly = new Guid("5f5f66ed-7c20-4fe4-9cb9-04faf6b40983");
			/// <summary>
			/// Despite its name, this is a fixed non-zero identifier, not Guid.Empty.
			/// </summary>
			public static readonly Guid Empty = new Guid("340acebb-1afd-404f-b6be-02bf29606dbc");
			public static readonly Guid Correction = new Guid("9bbf158e-0810-456b-b8c4-4b9214f8c13c");
		}

		public static class Reference
		{
			public static readonly Guid Author = new Guid("00EE8F37-9A89-4EFC-9997-ADF0DC19927E");
			public static readonly Guid Administrate = new Guid("3DF02E06-D36F-42EF-B532-23124ED3D578");
			public static readonly Guid Edit = new Guid("9E03B870-2BD7-4C83-9391-5057AFF37C23");
			public static readonly Guid View = new Guid("DBF749D3-4408-44AE-B93F-F8C105C1B543");
		}

		public static class Link
		{
			public static readonly Guid Full = new Guid("DE59759E-7ADC-45F0-8DA0-35358B67E174");
			public static readonly Guid Add = new Guid("9E53B028-B743-4A12-8C79-74E9B087D06A");
			public static readonly Guid View = new Guid("7CAC83B0-93E8-46F5-8A52-144D7D72A16F");
		}

		public static class SystemGroups
		{
			public static readonly Guid Administrate = new Guid("43717784-2C09-4B24-80A1-D49A5B4C1BD3");
			public static readonly Guid User = new Guid("0841691D-24B2-4003-94A6-D86FFE87867A");
		}

		/// <summary>
		/// Builds a new array on every call, so a caller can change its copy without affecting
		/// other callers or the fields.
		/// </summary>
		public static Guid[] GetGroups()
		{
			// Lists all 17 fields exactly once, in declaration order: eight, four, three, then
			// two. A group added to a nested class is returned only if it is also added here.
			return new []
			{
				ReferenceObject.Author,
				ReferenceObject.Administrate,
				ReferenceObject.Edit,
				ReferenceObject.EditWithTrashClean,
				ReferenceObject.View,
				ReferenceObject.ReadOnly,
				ReferenceObject.Empty,
				ReferenceObject.Correction,
				Reference.Author,
				Reference.Administrate,
				Reference.Edit,
				Reference.View,
				Link.Full,
				Link.Add,
				Link.View,
				SystemGroups.Administrate,
				SystemGroups.User
			};
		}
	}
}
