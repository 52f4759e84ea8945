/*
 * Process-level variable data holds a name, links to DSE objects and a link to a technological
 * structure. When DSE objects are linked or unlinked, the owning typical process's produced-DSE
 * group is updated to match. An added DSE joins the group if it is absent. A removed DSE leaves
 * the group only when no other variable-data row of the process still links it, and deleting the
 * row applies the same rule to each linked DSE.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.DOCsObjectExtensions;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.ProductStructure;

namespace SelroLia.Model.Technology.References.TechnologyElements.VariableData
{
	using SelroLia.Model.Technology.MachiningGroups;
	using SelroLia.Model.Technology.ProcessSheets;
	using SelroLia.Model.Technology.StandardTimeSet;

	#region TPVariableDataObject
	public class TPVariableDataObject : VariableDataReferenceObject
	{
		public static class TPVariableDataRelations
		{
			public static readonly Guid TechnologicalStructureGuid = new Guid("47c1bb56-e551-4429-a842-8924c2018e78");
		}

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="TPVariableDataObject"/>.
		/// </summary>
		/// <param name="reference">Справочник переменных данных.</param>
		internal TPVariableDataObject(VariableDataReference reference)
			: base(reference)
		{
		}

		#region Структура объекта

		/// <summary>
		/// Переменные данные
		/// </summary>
		public StringParameter Name
		{
			get { return (StringParameter)this[FieldKeys.Name]; }
		}

		public OneToManyLink LinkedDSE
		{
			get { return Links.ToMany.FirstOrDefault(link => link.LinkGroup.Guid == RelationKeys.VariableTPDataToDse) as OneToManyLink; }
		}

		public OneToOneLink TechnologicalStructureLink
		{
			// Null when the object has no technological-structure link group.
			get { return Links.ToOne.LinkGroups.Find(TPVariableDataRelations.TechnologicalStructureGuid) == null ? null : Links.ToOne[TPVariableDataRelations.TechnologicalStructureGuid]; }
		}

		public ProductStructureReferenceObject TechnologicalStructure
		{
			get { return TechnologicalStructureLink?.LinkedObject as ProductStructureReferenceObject; }
			set { TechnologicalStructureLink?.SetLinkedObject(value); }
		}

		#endregion

		public new VariableDataType Class => base.Class as VariableDataType;
		private TypicalProcess Process => MasterObject as TypicalProcess;

		protected override void OnLinkChanged(LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject)
		{
			// Only changes to the DSE link are handled here; all others go straight to the base.
			if (link != null && link.LinkGroup == LinkedDSE.LinkGroup)
			{
				try
				{
					// LockVariableData stays raised for the whole update and is lowered in
					// finally, even when a step throws.
					Process.LockVariableData = true;

					//Обработка добавления ДСЕ к переменным данным.
					if (addedObject != null)
					{
						if (!Process.ProducedDSEGroup.Any(o => o.SystemFields.Guid == addedObject.SystemFields.Guid))
						{
							Process.Modify(p =>
							{
								p.AddLinkedObject(p.ProducedDSEGroup.LinkGroup, addedObject);
							});
						}

						// When this is the only loaded DSE, the row takes its name from that
						// object's text.
						if (LinkedDSE.Objects.CountLoaded == 1)
							Name.Value = addedObject.ToString();
					}

					//Обработка отключения ДСЕ от переменных данных.
					if (removedObject != null && CanRemoveDseFromProcess(removedObject))
					{
						Process.Modify(p =>
						{
							p.RemoveLinkedObject(p.ProducedDSEGroup.LinkGroup, removedObject);
						});
					}
				}
				finally
				{
					Process.LockVariableData = false;
				}
			}

			base.OnLinkChanged(link, addedObject, removedObject);
		}

		protected override void OnDelete()
		{
			// Removes from the process each linked DSE that no other variable-data row of the
			// process references.
			foreach (var dse in LinkedDSE.Where(o => CanRemoveDseFromProcess(o)))
			{
				Process.Modify(p =>
				{
					p.RemoveLinkedObject(p.ProducedDSEGroup.LinkGroup, dse);
				});
			}

			base.OnDelete();
		}

		bool CanRemoveDseFromProcess(ReferenceObject removedDse)
		{
			// True when no other row, compared by Guid, links a DSE with the same Guid; e.g. if
			// rows X and Y both link D, removing D from X keeps D in the process.
			return !Process.VariableData.OfType<TPVariableDataObject>()
				.Any(o => o.SystemFields.Guid != SystemFields.Guid
					   && o.LinkedDSE
							.Any(dse => dse.SystemFields.Guid == removedDse.SystemFields.Guid));
		}
	}
	#endregion
}
