using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.Structure;

using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;
using LinkType = SelroLia.DOCs.Model.Structure.LinkType;

namespace SelroLia.DOCs.Model.References.Links
{
	using Messages = SelroLia.DOCs.Resources.Strings.Messages;

	/// <summary>
	/// Связь один к одному с иерархической связью.
	/// </summary>
	public class OneToOneLinkToComplexHierarchy : LinkInfo
	{
		private Reference _linkReference;
		private ComplexHierarchyLink _linkedComplexLink;
		private bool _isModified;
		#region Конструкторы

		internal OneToOneLinkToComplexHierarchy(ParameterGroup link, OneToOneLinkToComplexHierarchyManager manager) : base(link, manager.OwnerDesktopObject)
		{
		}

		#endregion

		#region Свойства

		/// <summary>
		/// Свойство, возвращающее загрузчик справочника иерархических ссылок, через который загружаются ссылки.
		/// </summary>
		public override Reference LinkReference
		{
			get => _linkReference ?? (_linkReference = CreateLinkReference());
		}

		/// <summary>
		/// Свойство, возвращающее загрузчик иерархического объекта OneToOneLinkToComplexHierarchy.
		/// </summary>
		internal LinkToComplexHierarchyLoader Loader
		{
			get => LinkReference.Objects._loader as LinkToComplexHierarchyLoader;
		}

		/// <summary>
		/// Свойство, по которому в данный момент можно получить значение иерархической ссылки.
		/// </summary>
		public ComplexHierarchyLink LinkedComplexLink
		{
			// While no change is pending this reads the loaded source link, so the first read can
			// trigger loading through the link reference.
			get => IsChanged ? _linkedComplexLink : SourceComplexLink;
		}

		/// <summary>
		/// Возвращает из свойства Reference исходную иерархическую ссылку для данной связи.
		/// </summary>
		internal ComplexHierarchyLink SourceComplexLink
		{
			get
			{
				// A one-to-one link keeps at most one loaded hierarchy link; an empty list means
				// no link, and any entries beyond the first are ignored.
				List<ComplexHierarchyLink> loadedLinks = LinkReference.Objects.GetHierarchyLinks();
				return loadedLinks.Count == 0 ? null : loadedLinks[0];
			}
		}

		/// <summary>
		/// Асинхронно получает значение иерархической ссылки для заданной связи.
		/// </summary>
		/// <param name="token">Маркер отмены запроса к серверу.</param>
		/// <returns>Объект иерархической ссылки.</returns>
		public async ValueTask<ComplexHierarchyLink> GetLinkedComplexLinkAsync(CancellationToken token)
		{
			// Pending changes are answered from memory, so no server request is made and the token
			// is not observed.
			if (IsChanged)
			{
				return _linkedComplexLink;
			}
			List<ComplexHierarchyLink> loadedLinks = await LinkReference.Objects.GetHierarchyLinksAsync(token).ConfigureAwait(false);
			return loadedLinks.Count == 0 ? null : loadedLinks[0];
		}

		/// <summary>
		/// Была ли добавлена ссылка.
		/// </summary>
		public bool IsAdded { get; private set; }

		/// <summary>
		/// Была ли удалена ссылка.
		/// </summary>
		public bool IsDeleted { get; private set; }

		/// <summary>
		/// Была ли изменена ссылка.
		/// </summary>
		public override bool IsChanged => IsAdded || IsModified || IsDeleted;

		/// <summary>
		/// True, когда <see cref="OneToOneLinkToComplexHierarchy"/> является связью "один к одному".
		/// </summary>
		public override bool IsOneToOne => true;

		/// <summary>
		/// True, когда <see cref="OneToOneLinkToComplexHierarchy"/> является связью "один к многим" в таблице.
		/// </summary>
		public override bool IsTableOneToMany => false;

		/// <summary>
		/// True, когда <see cref="OneToOneLinkToComplexHierarchy"/> является связью "один к многим".
		/// </summary>
		public override bool IsLinkOneToMany => false;

		/// <summary>
		/// True, когда <see cref="OneToOneLinkToComplexHierarchy"/> является связью c объектом в другой базе данных.
		/// </summary>
		public override bool IsAnyReference => false;

		/// <summary>
		/// True, когда соответствующая данной связи ссылка на связанные объекты была инициализирована, иначе - false.
		/// </summary>
		public override bool IsLinkedReferenceInitialized => !(_linkReference is null);

		/// <summary>
		/// True, когда для ссылки соответствующей данной связи были загружены идентификаторы связанных объектов, иначе - false.
		/// </summary>
		public override bool IsLinkedObjectIdsLoaded { get; }

		/// <summary>
		/// True, когда соответствующий данной связи <see cref="Reference"/> не содержит загруженных идентификаторов связанных объектов, иначе - false.
		/// </summary>
		public override bool IsEmptyLinkedObjectsId => false;

		/// <summary>
		/// True, когда соответствующий данной связи <see cref="Reference"/> не содержит загруженных связанных объектов, иначе - false.
		/// </summary>
		public override bool IsEmptyLinkedObjects => IsLoaded && LinkedComplexLink is null;

		/// <summary>
		/// True, если заданная связь была модифицирована, иначе - false.
		/// </summary>
		public override bool IsModified => _isModified;

		/// <summary>
		/// True, если <see cref="OneToOneLinkToComplexHierarchy"/> изменена или загружена, иначе - false.
		/// </summary>
		public override bool IsLoaded => IsChanged || (!(_linkReference is null) && _linkReference.Objects.State != LoadState.NotLoaded);

		/// <summary>
		/// Возвращает состояние соответствующего данной связи <see cref="Reference"/>.
		/// </summary>
		public override LoadState State => IsLinkedReferenceInitialized ? LinkReference.Objects.State : LoadState.NotLoaded;

		/// <summary>
		/// Возвращает количество загруженных объектов соответствующих данной связи Reference.
		/// </summary>
		public override int CountLoaded => IsEmptyLinkedObjects ? 0 : LinkReference.Objects.CountLoaded;

		#endregion

		#region Методы

		/// <summary>
		/// Возвращает строковое значение свойства LinkGroup.
		/// </summary>
		/// <returns>Возвращает строковое значение свойства LinkGroup.</returns>
		public override string ToString() => LinkGroup.ToString();

		/// <summary>
		/// Возвращает значение, указывающее был ли добавлен заданный объект на клиенте.
		/// </summary>
		/// <param name="object">Заданный объект.</param>
		/// <returns>True, если заданный объект был добавлен; иначе - false.</returns>
		public override bool IsObjectAdded(ReferenceObject @object)
		{
			if (!IsChanged)
			{
				return false;
			}
			// Reached only when a change is pending; after a pure deletion LinkedComplexLink is
			// null, so the IsAdded/IsModified test is evaluated first to avoid
			// dereferencing it.
			return (IsAdded || IsModified) && LinkedComplexLink.ChildObject == @object;
		}

		/// <summary>
		/// Возвращает значение, указывающее был ли удален заданный объект на клиенте.
		/// </summary>
		/// <param name="object">Заданный объект.</param>
		/// <returns>True, если заданный объект был удален; иначе - false.</returns>
		public override bool IsObjectRemoved(ReferenceObject @object)
		{
			if (!IsChanged)
			{
				return false;
			}
			// After a pure addition SourceComplexLink is null; the state check guards this case
			// only because IsAdded alone is never combined with IsDeleted or IsModified.
			return (IsDeleted || IsModified) && SourceComplexLink.ChildObject == @object;
		}

		internal override void ClearKeys()
		{
		}

		/// <summary>
		/// Очищает загруженные объекты связи, если связь не изменена.
		/// </summary>
		internal override void ClearObjects(bool full = true)
		{
			// Loaded data is kept while a change is pending, because SourceComplexLink must still
			// supply the original link for the delete entry at save time.
			if (_linkReference is null || IsChanged)
			{
				return;
			}

			_linkReference.Objects.Clear();
			if (full)
			{
				// With full clearing the reference is dropped as well, so the next LinkReference
				// access builds a new one.
				_linkReference = null;
			}
		}

		internal override void OnLinkedObjectLoaded(ReferenceObject linkedObject)
		{
		}

		internal override List<ReferenceObject> GetAddedObjects()
		{
			return null;
		}

		internal override Reference GetReference(ReferenceDataObject dataObject)
		{
			throw new NotSupportedException();
		}

		internal override void FillReferenceDataObject(ReferenceDataObject dataObject)
		{
			if (!IsChanged)
			{
				return;
			}
			// A modification is written as a pair: the new link is added and the original one is
			// listed as deleted, so the stored link is replaced rather than duplicated.
			if (IsAdded || IsModified)
			{
				var linkedLink = LinkedComplexLink;
				if (!(linkedLink is null))
				{
					dataObject.AddLink(LinkGroup.Id, linkedLink.Id, false);
				}
			}
			if (IsDeleted || IsModified)
			{
				var sourceLink = SourceComplexLink;
				if (!(sourceLink is null))
				{
					dataObject.AddDeletedLink(LinkGroup.Id, sourceLink.Id);
				}
			}
		}

		internal override void FillComplexHierarchyLinkData(HierarchyLinkData dataObject)
		{
			if (!IsChanged)
			{
				return;
			}
			// This follows the same add-then-delete rule as FillReferenceDataObject, applied to
			// hierarchy link data.
			if (IsAdded || IsModified)
			{
				var linkedLink = LinkedComplexLink;
				if (!(linkedLink is null))
				{
					dataObject.AddLink(LinkGroup.Id, linkedLink.Id, false);
				}
			}
			if (IsDeleted || IsModified)
			{
				var sourceLink = SourceComplexLink;
				if (!(sourceLink is null))
				{
					dataObject.AddDeletedLink(LinkGroup.Id, sourceLink.Id);
				}
			}
		}

		internal override void OnObjectDeleted(ReferenceObject referenceObject)
		{
			throw new NotSupportedException();
		}

		internal override void OnObjectAdded(ReferenceObject referenceObject)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Создает справочник иерархических ссылок, соответствующий данной связи.
		/// </summary>
		/// <returns></returns>
		private Reference CreateLinkReference()
		{
			return Reference.GetLinkReference(this, null);
		}

		/// <summary>
		/// Копирует заданную связь в текущую.
		/// </summary>
		/// <param name="link">Копируемая связь.</param>
		/// <param name="context">Контекст копирования объекта на сервере. На клиенте всегда null.</param>
		internal override void CopyTo(LinkInfo link, CopyReferenceObjectsContext context)
		{
			// Only a target of the same link kind receives state; any other LinkInfo is left
			// unchanged.
			if (!(link is OneToOneLinkToComplexHierarchy one))
			{
				return;
			}

			if (context is null)
			{
				// Клиентские методы копирования.
				one.IsAdded = IsAdded;
				// The backing field is assigned because IsModified is a read-only override.
				one._isModified = IsModified;
				one.IsDeleted = IsDeleted;
				// The pending value is copied into the target's link reference, so the target
				// never shares a link object with this reference.
				one._linkedComplexLink = _linkedComplexLink?.CopyTo(one.LinkReference);
				// The loaded original is copied as well, so the target can still produce delete
				// entries; when nothing is loaded the target's loaded objects are cleared instead.
				if (IsLoaded)
				{
					var newLoadedLinks = new List<ComplexHierarchyLink>(1);
					var complexHierarchyLink = SourceComplexLink;
					if (!(complexHierarchyLink is null))
					{
						newLoadedLinks.Add(complexHierarchyLink.CopyTo(one.LinkReference));
					}
					one.Loader.SetLinks(newLoadedLinks);
				}
				else
				{
					one._linkReference?.Objects.Clear();
				}
			}
			else
			{
				// Серверные методы копирования.
				var complexHierarchyLink = LinkedComplexLink;
				// On the server only many-to-one or asymmetric link groups are copied, and a
				// copied link is always recorded as an addition.
				if (complexHierarchyLink is null 
					|| (LinkGroup.LinkType != LinkType.ManyToOne
					&& !LinkGroup.IsAsymmetricLink))
				{
					return;
				}

				var newComplexHierarchyLink = complexHierarchyLink.CopyTo(one.LinkReference);
				one.IsAdded = newComplexHierarchyLink != null;
				if (one.IsAdded)
				{
					one._linkedComplexLink = newComplexHierarchyLink;
				}
			}
		}

		/// <summary>
		/// Задает значение связанного иерархического объекта в заданной связи.
		/// </summary>
		/// <param name="linkedComplexLink">Иерархический объект, с которым устанавливается связь.</param>
		/// <returns>Возвращает иерархический объект, с которым была установлена связь.</returns>
		public ComplexHierarchyLink SetLinkedComplexLink(ComplexHierarchyLink linkedComplexLink)
		{
			// Validation runs even when the value is unchanged, so assigning the current link to a
			// locked master still throws.
			ValidateChange(linkedComplexLink);
			if (LinkedComplexLink != linkedComplexLink)
			{
				var complexHierarchyLink = SourceComplexLink;
				// The flags are recomputed against the original, not the previous pending value.
				// For example, with an original A: setting B gives Modified, setting null gives
				// Deleted, and setting A again gives no flags.
				IsAdded = complexHierarchyLink is null && !(linkedComplexLink is null);
				IsDeleted = !(complexHierarchyLink is null) && linkedComplexLink is null;
				_isModified = !IsAdded && !IsDeleted && complexHierarchyLink != linkedComplexLink;
				_linkedComplexLink = linkedComplexLink;
			}
			return LinkedComplexLink;
		}

		/// <summary>
		/// Производит проверку корректности изменения текущей связи на заданную.
		/// </summary>
		/// <param name="linkedComplexLink">Иерархический объект, которым производится замена текущего(исходного) иерархического объекта.</param>
		private void ValidateChange(ComplexHierarchyLink linkedComplexLink)
		{
			// Clearing the link (null) only requires that the master may be changed; the remaining
			// checks apply only to a non-null target.
			Master.ValidateChanging();
			if (linkedComplexLink is null)
			{
				return;
			}

			if (linkedComplexLink.Reference.ParameterGroup.HierarchyGroup.Id != LinkGroup.SlaveGroupId)
			{
				throw new ArgumentException(string.Format(Messages.AddingLinkedObjectIsNotInRequiredReferenceError, linkedComplexLink, LinkGroup, LinkGroup.SlaveGroup), "linkedComplexLink");
			}
			// An Id of 0 marks an unsaved object, and a link to it cannot be stored.
			if (linkedComplexLink.Id == 0)
			{
				throw new ArgumentException(string.Format(Messages.CanNotCreateLinkToNewObjectError, linkedComplexLink), "linkedComplexLink");
			}
			// For links inside a table one-to-many reference, the target must belong to the same
			// root master object.
			if (linkedComplexLink.Reference.ParameterGroup.IsTableOneToMany && RootMasterObject != linkedComplexLink.Reference.LinkInfo.RootMasterObject)
			{
				throw new ArgumentException(string.Format(Messages.LinkedListObjectMustHaveSameReferenceObjectError, RootMasterObject), "linkedComplexLink");
			}
		}

		/// <summary>
		/// Перезагрузка объекта.
		/// </summary>
		public void Reload()
		{
			// Reloading would lose nothing, yet it is skipped while changes are pending because
			// those changes are read relative to the loaded original.
			if (IsChanged)
			{
				return;
			}

			LinkReference.Objects.Clear();
			// One object is requested, which matches the single-valued link.
			LinkReference.Objects.Load(1, 0);
		}

		/// <summary>
		/// Сбрасывает признаки изменения связи, принимая текущее значение связи как загруженное.
		/// </summary>
		internal void ResetState()
		{
			if (!IsChanged)
			{
				return;
			}

			if (_linkReference != null)
			{
				// After a successful save the pending value becomes the loaded original; a null
				// value becomes an empty list so that SourceComplexLink returns null.
				Loader.SetLinks(_linkedComplexLink is null ? new List<ComplexHierarchyLink>() : new List<ComplexHierarchyLink> { _linkedComplexLink });
			}
			// The field is cleared before the flags are reset, so LinkedComplexLink then falls
			// through to the newly set source.
			_linkedComplexLink = null;

			IsAdded = false;
			IsDeleted = false;
			_isModified = false;
		}

		#endregion
	}
}
