using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// Справочник настроек синхронизации параметров номенклатуры: для вида номенклатуры — связанный справочник,
	/// его класс, связь номенклатуры с ним и соответствие параметров.
	/// </summary>
	public class NomParametersSynchroReference : SpecialReference<NomParametersSynchroReferenceObject>
	{
		/// <summary>
		/// Уникальный идентификатор справочника.
		/// </summary>
		public static readonly Guid ReferenceId = SystemParameterGroups.NomParametersSynchroReference;

		private NomParametersSynchroReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		protected override NomParametersSynchroReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			return new NomParametersSynchroReferenceObject(this);
		}

		/// <summary>
		/// Проверяет, созданы ли виды номенклатуры на основе объектов заданного справочника.
		/// </summary>
		public bool SupportsNomenclature(Guid referenceGuid)
		{
			return Objects.AsList.Any(o => o.LinkedReference.Value == referenceGuid);
		}

		/// <summary>
		/// Возвращает уникальный идентификатор связи номенклатуры со связанным справочником для вида номенклатуры
		/// (с учетом базовых видов) или <see cref="Guid.Empty"/>.
		/// </summary>
		public Guid GetLinkGuidToLinkedReference(Guid nomenclatureClassGuid)
		{
			return GetParametersSynchronizationObject(nomenclatureClassGuid, Guid.Empty, true)?.LinkGuidToLinkedReference.Value ?? Guid.Empty;
		}

		/// <summary>
		/// Находит настройку синхронизации вида номенклатуры.
		/// </summary>
		/// <param name="nomenclatureClassGuid">Вид номенклатуры.</param>
		/// <param name="nomenclatureReferenceGuid">Справочник вида; <see cref="Guid.Empty"/> — справочник "Номенклатура".</param>
		/// <param name="useBaseClasses">Если вид не настроен, искать настройку ближайшего базового вида, распространяемую на наследников.</param>
		public NomParametersSynchroReferenceObject GetParametersSynchronizationObject(Guid nomenclatureClassGuid, Guid nomenclatureReferenceGuid, bool useBaseClasses)
		{
			var records = Objects.AsList.ToList();
			var result = FindRecord(records, nomenclatureClassGuid);
			if (result != null || !useBaseClasses)
				return result;

			var classes = FindNomenclatureReferenceInfo(nomenclatureReferenceGuid)?.Classes;
			return FindBaseClassRecord(records, classes?.Find(nomenclatureClassGuid));
		}

		public async ValueTask<NomParametersSynchroReferenceObject> GetParametersSynchronizationObjectAsync(Guid nomenclatureClassGuid, Guid nomenclatureReferenceGuid, bool useBaseClasses, CancellationToken token = default)
		{
			if (Objects.State != LoadState.Loaded)
				await Objects.LoadAsync(token).ConfigureAwait(false);

			var records = Objects.AsList.ToList();
			var result = FindRecord(records, nomenclatureClassGuid);
			if (result != null || !useBaseClasses)
				return result;

			var referenceInfo = FindNomenclatureReferenceInfo(nomenclatureReferenceGuid);
			if (referenceInfo == null)
				return null;

			var classes = await referenceInfo.GetClassesAsync(token).ConfigureAwait(false);
			return FindBaseClassRecord(records, classes?.Find(nomenclatureClassGuid));
		}

		private ReferenceInfo FindNomenclatureReferenceInfo(Guid nomenclatureReferenceGuid)
		{
			return Connection.ReferenceCatalog.Find(nomenclatureReferenceGuid == Guid.Empty ? SystemParameterGroups.Nomenclature : nomenclatureReferenceGuid);
		}

		private static NomParametersSynchroReferenceObject FindRecord(List<NomParametersSynchroReferenceObject> records, Guid nomenclatureClassGuid)
		{
			return records.FirstOrDefault(o => o.NomenclatureClass.Value == nomenclatureClassGuid);
		}

		private static NomParametersSynchroReferenceObject FindBaseClassRecord(List<NomParametersSynchroReferenceObject> records, ClassObject classObject)
		{
			for (var baseClass = classObject?.Base; baseClass != null; baseClass = baseClass.Base)
			{
				var record = records.FirstOrDefault(o => o.NomenclatureClass.Value == baseClass.Guid && o.UseLinkedInheritClasses.Value);
				if (record != null)
					return record;
			}

			return null;
		}

		public class Factory : SpecialReferenceFactory<NomParametersSynchroReference, ClassTree>
		{
			internal Factory()
			{
			}

			public override NomParametersSynchroReference CreateReference(ParameterGroup masterGroup)
			{
				return new NomParametersSynchroReference(masterGroup);
			}

			public override ClassTree CreateClassTree(ParameterGroup masterGroup)
			{
				// This reference has no class tree of its own.
				return null;
			}
		}
	}
}
