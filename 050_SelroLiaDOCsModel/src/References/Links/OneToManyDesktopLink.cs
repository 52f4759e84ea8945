using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.References.Objects;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Structure.Hierarchy;
using System;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;

namespace SelroLia.DOCs.Model.References.Links
{
	/// <summary>
	/// Представляет один к многим линк на стороне клиента.
	/// </summary>
	class OneToManyDesktopLink : OneToManyLink
	{
		#region Конструкторы

		/// <summary>
		/// Конструктор, создающий объект линка.
		/// </summary>
		/// <param name="linkGroup">Группа, на основе которой создаётся линк.</param>
		/// <param name="manager">Менеджер линков, которому будет принадлежать создаваемый линк.</param>
		public OneToManyDesktopLink(ParameterGroup linkGroup, OneToManyRelationManager manager) : base(linkGroup, manager)
		{
			// A desktop link keys its objects by version, which only link groups that support
			// desktop objects provide.
			if (!linkGroup.SupportsDesktop)
			{
				throw new ArgumentException("linkGroup.SupportsDesktop");
			}
		}

		#endregion Конструкторы

		#region Методы

		/// <summary>
		/// Создаёт множество объектов, реализующих IObjectHashSet.
		/// </summary>
		/// <param name="other">Дополнительный хэш-сет объектов, он используется для формирования исходного множества.</param>
		/// <returns>Созданный объект ObjectHashSet.</returns>
		internal override IObjectHashSet CreateReferenceObjectHashSet(IObjectHashSet other = null)
		{
			// Objects are keyed by Id together with version, so two versions of the same object
			// are kept as separate entries.
			return new ObjectHashSet<VersionKey, ReferenceObject>(ro => new VersionKey(ro.Id, ro.SystemFields.Version), key => key, other);
		}

		/// <summary>
		/// Создаёт множество объектов VersionKey, реализующих IObjectHashSet
		/// </summary>
		/// <param name="other">Дополнительный хэш-сет объектов, он используется для формирования исходного множества.</param>
		/// <returns>Созданный объект ObjectHashSet.</returns>
		internal override IObjectHashSet CreateObjectKeyHashSet(IObjectHashSet other = null)
		{
			return new ObjectHashSet<VersionKey, VersionKey>(key => key, key => key, other);
		}

		/// <summary>
		/// Добавляет в данные объекта добавленные объекты текущей ссылки.
		/// </summary>
		internal override void FillAddedObjects(ReferenceDataObject data, IObjectHashSet addedObjects)
		{
			foreach (VersionKey key in addedObjects.GetItems<VersionKey>())
			{
				// For a swapped link the Id is sent negated, which marks the reverse direction;
				// the version is passed along with it.
				data.AddLink(LinkGroup.Id, Swapped ? -key.Id : key.Id, key.Version, false);
			}
		}

		/// <summary>
		/// Добавляет в данные объекта удалённые объекты текущей ссылки.
		/// </summary>
		internal override void FillDeletedObjects(ReferenceDataObject data, IObjectHashSet deletedObjects)
		{
			foreach (VersionKey key in deletedObjects.GetItems<VersionKey>())
			{
				// Deletions use the same negated-Id rule as additions, so removals match their
				// stored entries.
				data.AddDeletedLink(LinkGroup.Id, Swapped ? -key.Id : key.Id, key.Version);
			}
		}

		#endregion Методы
	}
}
