/*
 * Holds calculation data for a typical technology process: a named group of calculation units
 * (DSEGroupName) with typed parameters read through field GUIDs, plus a to-many link to bound
 * units. Its lifecycle hooks keep the process consistent. Saving rejects a group name that another
 * data object of the process already uses. Linking or unlinking a unit mirrors the change into the
 * process's own unit links. Deleting first removes operation-level data that point to this group.
 * The final delete removes from the process links any unit that no other data object still
 * references.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Parameters;

using SelroLia.Technology.References;
using SelroLia.Technology;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Model.Technology.References
{
	public class TechnologicalProcessVariableData : SpecialReferenceObject<TechnologicalProcessVariableDataReference>
	{
		public class FieldKeys
		{
			/// <summary>
			/// Field identifiers used with the object's indexer; each property below casts the
			/// indexer result to its parameter type, so a field of another type throws
			/// InvalidCastException.
			/// </summary>
			public static readonly Guid Name = new Guid(0x301fa97f, 0xb421, 0x402d, 0x87, 0x64, 0x45, 0x68, 0x73, 0xfa, 0xfd, 0xa6);
			public static readonly Guid LaunchParty = new Guid(0xb9f8ef0a, 0x0197, 0x479e, 0x8a, 0x0a, 0x70, 0x9c, 0x95, 0xf5, 0x2c, 0x83);
			public static readonly Guid SetupTime = new Guid(0xe78391d4, 0x54c7, 0x46eb, 0xaf, 0x4c, 0x84, 0xd5, 0x42, 0x3e, 0x6d, 0x2d);
			public static readonly Guid CycleTime = new Guid(0x65aecc71, 0x9dd3, 0x4c37, 0x8d, 0x85, 0x32, 0x6a, 0x98, 0x46, 0x06, 0x13);
			public static readonly Guid Quota = new Guid(0x289fdd9c, 0xb82d, 0x4348, 0x9c, 0x04, 0x3c, 0xd2, 0xa2, 0x85, 0x87, 0x21);
			public static readonly Guid TechnoVariant = new Guid("065cb85b-7bc7-4904-a878-433a860fa053");
			public static readonly Guid DSEGroupName = new Guid("21691106-8e62-4212-8907-4b1475205bfa");
		}

		public class RelationKeys
		{
			/// <summary>
			/// Identifies the to-many link group, both for VariableDSE and for the check in
			/// OnLinkChanged.
			/// </summary>
			public static readonly Guid VariableDSE = new Guid("d909a11e-5df7-46d6-a48b-64d259372c61");
		}

		internal TechnologicalProcessVariableData(TechnologicalProcessVariableDataReference reference) : base(reference)
		{
		}

		public new TechnologicalProcessVariableDataType Class
		{
			get { return (TechnologicalProcessVariableDataType)base.Class; }
		}

		public StringParameter Name
		{
			get { return (StringParameter)this[FieldKeys.Name]; }
		}

		public DoubleParameter LaunchParty
		{
			get { return (DoubleParameter)this[FieldKeys.LaunchParty]; }
		}

		public DoubleParameter SetupTime
		{
			get { return (DoubleParameter)this[FieldKeys.SetupTime]; }
		}

		public DoubleParameter CycleTime
		{
			get { return (DoubleParameter)this[FieldKeys.CycleTime]; }
		}

		public PercentParameter Quota
		{
			get { return (PercentParameter)this[FieldKeys.Quota]; }
		}

		public StringParameter TechnoVariant
		{
			get { return (StringParameter)this[FieldKeys.TechnoVariant]; }
		}

		public StringParameter DSEGroupName
		{
			get { return (StringParameter)this[FieldKeys.DSEGroupName]; }
		}

		public TypicalTechnologyProcess TechnologyProcess
		{
			// The master object is expected to be a TypicalTechnologyProcess; the other members
			// reach the process through this cast.
			get { return (TypicalTechnologyProcess)MasterObject; }
		}

		/// <summary>
		/// Справочник объектов "Привязка расчетной единицы"
		/// </summary>
		public ReferenceObjectCollection VariableDSE
		{
			get { return Links.ToMany[RelationKeys.VariableDSE].Objects; }
		}

		/// <summary>
		/// Добавить объект связанный с данным объектом
		/// </summary>
		/// <param name="newLinkedObject">Добавляемый объект</param>
		/// <returns>Добавленный объект</returns>
		public ReferenceObject AddVariableDSE(ReferenceObject newLinkedObject)
		{
			return AddLinkedObject(RelationKeys.VariableDSE, newLinkedObject);
		}

		/// <summary>
		/// Удалить объект, связанный с данным объектом
		/// </summary>
		/// <param name="linkedObject">Удаляемый объект</param>
		/// <returns>True если удаление прошло успешно</returns>
		public bool RemoveVariableDSE(ReferenceObject linkedObject)
		{
			return RemoveLinkedObject(RelationKeys.VariableDSE, linkedObject);
		}

		protected override bool OnSaving()
		{
			// Reloading first makes the duplicate check compare against the current stored names,
			// not a cached list.
			TechnologyProcess.VariableData.LinkReference.Objects.Reload();

			// This object is excluded by Guid, so saving again with an unchanged name passes; for
			// example, saving "G1" while another object already holds "G1" throws, and the save
			// does not go ahead.
			if (TechnologyProcess.VariableData.LinkReference
					.Objects
					.Any(o => o.SystemFields.Guid != SystemFields.Guid &&
							  o[DSEGroupName.ParameterInfo].GetString() == DSEGroupName.GetString()))
			{
				throw new InvalidOperationException(string.Format("Группа \"{0}\" уже существует.", DSEGroupName));
			}
			return base.OnSaving();
		}
		/// <summary>
		/// Возникновение изменения набора связанных объектов
		/// </summary>
		/// <param name="link"></param>
		/// <param name="addedObject"></param>
		/// <param name="removedObject"></param>
		protected override void OnLinkChanged(LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject)
		{
			// The process-wide flag stops re-entry: while it is set, any nested link change on
			// this process's data skips the synchronisation and only reaches the base call.
			if (!TechnologyProcess.OnLinkChangedLock)
			{
				if (link.LinkGroup.Guid == RelationKeys.VariableDSE)
				{
					TechnologyProcess.OnLinkChangedLock = true;
					if (addedObject != null)
					{
						// Loading before the check keeps the process from getting the same unit
						// twice.
						TechnologyProcess.TPLinksNomenclatureDSE.Objects.Load();
						if (!TechnologyProcess.TPLinksNomenclatureDSE.Objects.Any(obj => obj.SystemFields.Guid == addedObject.SystemFields.Guid))
						{
							TechnologyProcess.AddTPLinksNomenclatureDSE(addedObject);
						}

						// При добавлении Привязчной расчётной единицы, если название потоковой гшуппы РЕ пустой - присваеваем её название связанного объекта.
						if (string.IsNullOrEmpty(DSEGroupName))
							DSEGroupName.Value = addedObject.ToString();
					}
					else if (removedObject != null)
					{
						TechnologyProcess.VariableData.Objects.Load();
						// The unit leaves the process links only if no other data object of the
						// same process still links it; for example, unit U linked from data A and
						// B stays when it is removed from A.
						if (!TechnologyProcess.VariableData.Objects
								.OfType<TechnologicalProcessVariableData>()
								.Where(varibData => varibData.SystemFields.Guid != this.SystemFields.Guid)
								.Any(obj => obj.VariableDSE.FirstOrDefault(o => o.SystemFields.Guid == removedObject.SystemFields.Guid) != null))
						{
							TechnologyProcess.RemoveTPLinksNomenclatureDSE(removedObject);
						}
					}
					// Cleared here so that later link changes are synchronised again.
					TechnologyProcess.OnLinkChangedLock = false;
				}
			}
			base.OnLinkChanged(link, addedObject, removedObject);
		}

		/// <summary>
		/// Вызывается при удалении объекта перед обновлением справочника
		/// </summary>
		/// <returns>True - если удаление объекта разрешено</returns>
		protected override bool OnDeleting()
		{
			// Operation-level data that point to this group through DSEGroupId are removed before
			// the group itself.
			foreach (TypicalTechnologyOperation techOpt in TechnologyProcess.OperationGroup.OfType<TypicalTechnologyOperation>())
			{
				// Matches are collected first, because deleting while enumerating
				// techOpt.VariableData would change the collection during the loop.
				List<TechnologicalOperationVariableData> deleteVariableHeap = new List<TechnologicalOperationVariableData>();
				foreach (TechnologicalOperationVariableData varData in techOpt.VariableData)
				{
					if (varData.DSEGroupId.GetGuid() == this.SystemFields.Guid)
					{
						deleteVariableHeap.Add(varData);
					}
				}
				if (deleteVariableHeap.Count > 0)
				{
					// The deletions for one operation share a single BeginChanges/EndChanges pair,
					// and an operation with no matches is left untouched.
					techOpt.BeginChanges(true);
					deleteVariableHeap.ForEach(obj => obj.Delete());
					techOpt.EndChanges();
				}
			}
			return base.OnDeleting();
		}

		/// <summary>
		/// Выполняется при полном удалении объекта с сервера
		/// </summary>
		protected override void OnDelete()
		{
			// A linked unit is removed from the process links only when no other data object
			// still references it.
			TechnologyProcess.VariableData.Objects.Load();
			foreach (ReferenceObject obj in this.VariableDSE)
			{
				// При удалении "Данных для расчёта технологического процесса" удаляем объекты "Привязки расчётной единицы"
				if (!TechnologyProcess.VariableData.Objects
						.OfType<TechnologicalProcessVariableData>()
						.Where(varibData => varibData.SystemFields.Guid != this.SystemFields.Guid)
						.Any(other => other.VariableDSE.FirstOrDefault(o => o.SystemFields.Guid == obj.SystemFields.Guid) != null))
				{
					TechnologyProcess.RemoveTPLinksNomenclatureDSE(obj);
				}
			}

			base.OnDelete();
		}
	}
}
