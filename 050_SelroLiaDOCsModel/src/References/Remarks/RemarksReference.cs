using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References.Remarks.DependeciesOfRemarks;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Remarks
{
	#region RemarksReference class
	/// <summary>
	/// Справочник Замечания. Замечания относятся к объектам через справочник Зависимости
	/// замечаний.
	/// </summary>
	public class RemarksReference : SpecialReference<RemarkReferenceObject>
	{
		/// <summary>
		/// Фабрика главной ссылки для подключения справочника Замечания.
		/// </summary>
		public class Factory : SpecialReferenceFactory<RemarksReference, RemarkTypes>
		{
			internal Factory()
			{
			}

			public override RemarksReference CreateReference(ParameterGroup masterGroup)
			{
				return new RemarksReference(masterGroup);
			}

			public override RemarkTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new RemarkTypes(masterGroup);
			}
		}

		/// <summary>
		/// Ключ системного описателя основной ссылки на справочник Замечания.
		/// </summary>
		public static readonly Guid ReferenceId = SystemParameterGroups.Remarks;

		public RemarksReference(ServerConnection connection) : base(connection, ReferenceId)
		{
		}

		private RemarksReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		/// <summary>
		/// Коллекция типов замечаний.
		/// </summary>
		public new RemarkTypes Classes => (RemarkTypes)base.Classes;

		/// <summary>
		/// Возвращает замечания к объекту: замечания, на которые указывают зависимости объекта.
		/// </summary>
		public IReadOnlyCollection<RemarkReferenceObject> FindRemarks(ReferenceObject referenceObject)
		{
			if (referenceObject == null)
				throw new ArgumentNullException(nameof(referenceObject));

			var dependencies = new DependenciesOfRemarksReference(Connection).FindDependencies(referenceObject);

			return dependencies
				.Select(dependency => dependency.LinkToRemark)
				.Where(remark => remark != null)
				.Distinct()
				.ToList();
		}

		/// <summary>
		/// Each remark class gets the object type of its remark kind; other classes get none.
		/// </summary>
		protected override RemarkReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			if (!(classObject is RemarkType type))
				return null;

			if (type.IsTextRemark)
				return new TextRemarkObject(this);
			if (type.IsPdfRemark)
				return new PdfRemarkObject(this);
			if (type.IsCadRemark)
				return new CadRemarkObject(this);
			if (type.IsRequestRemark)
				return new RequestRemarkObject(this);
			if (type.IsImageRemark)
				return new ImageRemarkObject(this);

			return null;
		}
	}
	#endregion
}
