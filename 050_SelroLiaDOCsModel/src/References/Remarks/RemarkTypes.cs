using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Files;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Remarks.DependeciesOfRemarks;
using SelroLia.DOCs.Model.References.RelationTables;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Remarks
{
	#region RemarkTypes class
	/// <summary>
	/// Коллекция типов замечаний.
	/// </summary>
	public class RemarkTypes : SpecialClassTree<RemarkType>
	{
		/// <summary>
		/// Ключи системных описателей типов замечаний.
		/// </summary>
		public static class Keys
		{
			/// <summary>
			/// PDF-замечание.
			/// </summary>
			public static readonly Guid PdfRemark = new Guid("84d4e137-5d67-4761-954a-67c90217c6c1");
			/// <summary>
			/// Текстовое замечание.
			/// </summary>
			public static readonly Guid TextRemark = new Guid("f2ff3211-10e3-45d9-adf5-c0823b9918a2");
			/// <summary>
			/// Графическое замечание.
			/// </summary>
			public static readonly Guid CadRemark = new Guid("f615405f-b21b-4361-8cb3-1ec6d004610e");
			/// <summary>
			/// Замечание из задачи.
			/// </summary>
			public static readonly Guid RequestRemark = new Guid("77cd72e7-1331-4930-8f46-d4e568a080d6");
			/// <summary>
			/// Графическое замечание (статичное).
			/// </summary>
			public static readonly Guid ImageRemark = new Guid("bbcb1736-56af-4473-9e05-0bb77cdd7b91");
		}

		/// <summary>
		/// Built only inside the assembly from the parameter group that holds the remark type
		/// classifier.
		/// </summary>
		internal RemarkTypes(ParameterGroup group) : base(group)
		{
		}

		/// <summary>
		/// Типизированный описатель типа PDF-замечание.
		/// </summary>
		public RemarkType PdfRemark
		{
			// Returns whatever Find yields for the key, so callers must handle the case where no
			// type with that key is registered.
			get
			{
				return Find(Keys.PdfRemark);
			}
		}

		/// <summary>
		/// Типизированный описатель типа Текстовое замечание.
		/// </summary>
		public RemarkType TextRemark
		{
			get
			{
				return Find(Keys.TextRemark);
			}
		}

		/// <summary>
		/// Типизированный описатель типа Графическое замечание.
		/// </summary>
		public RemarkType CadRemark
		{
			get
			{
				return Find(Keys.CadRemark);
			}
		}

		/// <summary>
		/// Типизированный описатель типа Замечание из задачи.
		/// </summary>
		public RemarkType RequestRemark
		{
			get
			{
				return Find(Keys.RequestRemark);
			}
		}

		/// <summary>
		/// Типизированный описатель типа Графическое замечание (статичное).
		/// </summary>
		public RemarkType ImageRemark
		{
			get
			{
				return Find(Keys.ImageRemark);
			}
		}

		/// <summary>
		/// Every class in this tree, system or user-defined, is represented by a plain RemarkType;
		/// the class guid does not pick a subtype.
		/// </summary>
		protected override RemarkType CreateClassObject(Guid classGuid)
		{
			return new RemarkType(this);
		}
	}
	#endregion
}
