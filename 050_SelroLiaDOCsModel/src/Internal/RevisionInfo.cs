using System;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Model.Internal
{
	/// <summary>
	/// Revision state of a record, copied to and from ReferenceDataObject.
	/// </summary>
	internal sealed class RevisionInfo
	{
		/// <summary>
		/// Коллекция идентифицирующая объекты.
		/// </summary>
		public Guid LogicalObjectGuid { get; set; }

		/// <summary>
		/// Версия.
		/// </summary>
		public string RevisionName { get; set; }

		/// <summary>
		/// Последняя версия.
		/// </summary>
		public string LastRevisionName { get; set; }

		/// <summary>
		/// Изначальная версия оригинального объекта.
		/// </summary>
		public string SourceRevisionName { get; internal set; }

		/// <summary>
		/// Значение определяющее факт изменения версии.
		/// </summary>
		public bool IsModifiedRevisionName { get; set; }

		/// <summary>
		/// Значение определяющее факт изменения коллекции идентифицирующей объекты.
		/// </summary>
		public bool IsModifiedLogicalObjectGuid { get; set; }

		/// <summary>
		/// Коллекция идентифицирующая объекты до изменения версии.
		/// </summary>
		public Guid OldLogicalObjectGuid { get; set; }

		/// <summary>
		/// Значение указывающее, что объект является последним в версионной линии.
		/// </summary>
		public bool IsLastRevision { get; set; }

		/// <summary>
		/// Значение указывающее, что объект является последним и не заблокирован (доступен для редактирования).
		/// </summary>
		public bool IsActualRevision { get; set; }

		/// <summary>
		/// Значение указывающее, что объект является объектом - контейнером объектов - версий.
		/// </summary>
		public bool IsRevisionsContainer { get; set; }

		/// <summary>
		/// IsModifiedRevisionName, IsModifiedLogicalObjectGuid, OldLogicalObjectGuid and
		/// IsLastRevision are not taken from the source and keep their previous values.
		/// </summary>
		public void Update( ReferenceDataObject source )
		{
			LogicalObjectGuid        = source.LogicalObjectGuid;
			RevisionName             = source.RevisionName;
			LastRevisionName         = source.LastRevisionName;
			IsActualRevision         = source.IsActualRevision;
			SourceRevisionName       = source.SourceRevisionName;
			IsRevisionsContainer     = source.IsRevisionsContainer;
		}

		/// <summary>
		/// For a revisions container the three revision names are not written, so the target keeps
		/// whatever it held.
		/// </summary>
		public void Fill( ReferenceDataObject data )
		{
			data.LogicalObjectGuid = LogicalObjectGuid;
			data.IsRevisionsContainer = IsRevisionsContainer;
			if ( !IsRevisionsContainer )
			{
				data.RevisionName = RevisionName;
				data.LastRevisionName = LastRevisionName;
				data.SourceRevisionName = SourceRevisionName;
			}

			data.IsActualRevision = IsActualRevision;
		}

		/// <summary>
		/// Copies only the fields Update sets; the modification flags, the old guid and
		/// IsLastRevision start at their defaults.
		/// </summary>
		public RevisionInfo Clone()
		{
			return new RevisionInfo
			{
				LogicalObjectGuid    = LogicalObjectGuid,
				RevisionName         = RevisionName,
				LastRevisionName     = LastRevisionName,
				IsActualRevision     = IsActualRevision,
				SourceRevisionName   = SourceRevisionName,
				IsRevisionsContainer = IsRevisionsContainer
			};
		}
	}
}
