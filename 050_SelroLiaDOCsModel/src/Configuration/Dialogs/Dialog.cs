using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Dialogs;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using ClassObject = SelroLia.DOCs.Model.Classes.ClassObject;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;

namespace SelroLia.DOCs.Model.Configuration.Dialogs
{
	/// <summary>
	/// Editable model over a server dialog record. Edits go to a cloned copy between BeginChanges
	/// and EndChanges, so readers see the pending values while editing.
	/// </summary>
	public class Dialog : StateGuidDomainObject
	{
		private SelroLia.DOCs.Data.Dialogs.Dialog _source;
		private SelroLia.DOCs.Data.Dialogs.Dialog _editableSource;
		private List<DialogGroup> _groups;

		internal Dialog(ParameterGroup owner, ClassObject classObject, DialogType type)
		{
			// A new dialog starts in edit mode: source and editable copy are the same object, so
			// Changing is true at once and EndChanges saves it.
			_source = _editableSource = new SelroLia.DOCs.Data.Dialogs.Dialog();

			_source.Key.Guid = Guid.NewGuid();
			_source.GroupId = owner.Id;
			_source.Type = (SelroLia.DOCs.Data.Dialogs.DialogType)type;

			ParameterGroup = owner;
			_groups = new List<DialogGroup>();

			// IsAdded makes EndChanges save even with no property changes, and makes CancelChanges
			// discard the dialog.
			IsAdded = true;

			// Without a class the dialog belongs to the parameter group itself, and one-to-one
			// links are resolved from the group instead of the class.
			if (classObject != null)
			{
				Class = classObject;
				_source.ClassId = classObject.Id;
			}
		}

		internal Dialog(ParameterGroup owner, ClassObject classObject, SelroLia.DOCs.Data.Dialogs.Dialog source, List<DialogPage> pages)
		{
			ParameterGroup = owner;
			Class = classObject;

			Refresh(source, pages);
		}

		/// <summary>
		/// Existing groups are reused by Id so references held by callers stay valid across a
		/// refresh. Groups no longer in the source are dropped.
		/// </summary>
		internal void Refresh(SelroLia.DOCs.Data.Dialogs.Dialog source, List<DialogPage> pages)
		{
			_source = source;

			List<DialogGroup> groups = new List<DialogGroup>(source.Groups.Count);

			foreach (var groupData in source.Groups)
			{
				// _groups is null when called from the constructor, so every group is created new
				// on first load.
				var group = _groups?.Find(g => g.Id == groupData.Key.Id);

				if (group == null)
				{
					group = new DialogGroup(groupData, this, pages);
				}
				else
				{
					group.Refresh(groupData, pages);
				}

				groups.Add(group);
			}

			_groups = groups;

			// The group data now lives in DialogGroup objects; clearing it stops the source from
			// holding a second copy. A later Clone of the source carries no groups.
			source.Groups = null;
		}

		/// <summary>
		/// While editing, every getter and setter works on the editable copy, so pending values are
		/// visible before they are saved.
		/// </summary>
		private SelroLia.DOCs.Data.Dialogs.Dialog Source { get { return (_editableSource ?? _source); } }

		public override int Id
		{
			get { return Source.Key.Id; }
		}

		public override Guid Guid
		{
			get { return Source.Key.Guid; }
		}

		public ParameterGroup ParameterGroup { get; }

		public ClassObject Class { get; }

		/// <summary>
		/// Получает или задает признак, можно ли исользовать окно свойств, как дополнительное рабочее окно
		/// </summary>
		public bool IsDockable
		{
			get { return Source.Dockable; }
			set
			{
				ValidateChanging();

				if (IsDockable != value)
				{
					Source.Dockable = value;
					IsModified = true;
				}
			}
		}

		/// <summary>
		/// Получает или задает признак, размещать ли панель инструментов в отдельном окне для группы параметров
		/// </summary>
		public bool HideToolbarInSeparateWindow
		{
			get { return Source.HideToolbarInSeparateWindow; }
			set
			{
				ValidateChanging();

				if (HideToolbarInSeparateWindow != value)
				{
					Source.HideToolbarInSeparateWindow = value;
					IsModified = true;
				}
			}
		}

		/// <summary>
		/// Получает или задает признак, редактировать ли списки объектов в панели свойств
		/// </summary>
		public bool EditObjectListInPropertyPanel
		{
			get { return Source.EditObjectListInPropertyPanel; }
			set
			{
				ValidateChanging();

				if (EditObjectListInPropertyPanel != value)
				{
					Source.EditObjectListInPropertyPanel = value;
					IsModified = true;
				}
			}
		}

		/// <summary>
		/// Получает список связей "Один к одному" панели свойств
		/// </summary>
		/// <returns>
		/// Возвращает список связей "Один к одному" панели свойств
		/// </returns>
		public List<ParameterGroup> GetLinkDialogs()
		{
			// Returns an empty list, never null, when no links are stored.
			if (Source.LinkDialogs == null || Source.LinkDialogs.Count == 0)
			{
				return new List<ParameterGroup>();
			}

			List<ParameterGroup> parameterGroups = new List<ParameterGroup>(Source.LinkDialogs.Count);

			foreach (Guid linkGuid in Source.LinkDialogs)
			{
				ParameterGroup linkGroup;

				if (Class != null)
				{
					// Guids whose link is no longer found in the class or group are skipped, so
					// the result can be shorter than the stored list.
					linkGroup = Class.OneToOneLinks.Find(linkGuid);
				}
				else
				{
					linkGroup = ParameterGroup.OneToOneLinks.Find(linkGuid);
				}

				if (linkGroup != null)
				{
					parameterGroups.Add(linkGroup);
				}
			}

			return parameterGroups;
		}

		/// <summary>
		/// Добавляет "Один к одному" панели свойств
		/// </summary>
		/// <param name="link">Связь</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="link"/> равно null</exception>
		/// <exception cref="System.ArgumentException">
		/// <para><paramref name="link"/> не является связью "Один к одному".</para>
		/// <para>-или-</para>
		/// <para>Связь "Один к одному" <paramref name="link"/> не доступна в данном контексте.</para>
		/// </exception>
		public void AddLinkDialog(ParameterGroup link)
		{
			ValidateChanging();

			if (link == null)
			{
				throw new ArgumentNullException(nameof(link));
			}

			if (!link.IsLinkToOne)
			{
				throw new ArgumentException(String.Format(SelroLia.DOCs.Resources.Strings.Messages.LinkIsNotToOneObjectError, link), nameof(link));
			}

			// A link must belong to the same owner that GetLinkDialogs resolves against, or it
			// could never be found again.
			if (Class == null)
			{
				if (!ParameterGroup.OneToOneLinks.Contains(link))
				{
					throw new ArgumentException(
						String.Format(SelroLia.DOCs.Resources.Strings.Messages.ReferenceNotContainsLinkError, ParameterGroup), nameof(link));
				}
			}
			else
			{
				if (!Class.OneToOneLinks.Contains(link))
				{
					throw new ArgumentException(
						String.Format(SelroLia.DOCs.Resources.Strings.Messages.ClassDoesNotContainLinkError, link, Class), nameof(link));
				}
			}

			if (Source.LinkDialogs == null)
			{
				Source.LinkDialogs = new List<Guid>();
			}

			// Adding a guid already in the list changes nothing and does not mark the dialog
			// modified.
			if (!Source.LinkDialogs.Contains(link.Guid))
			{
				Source.LinkDialogs.Add(link.Guid);
				IsModified = true;
			}
		}

		public bool ContainsLinkDialog(Guid linkGuid)
		{
			return Source.LinkDialogs != null && Source.LinkDialogs.Contains(linkGuid);
		}

		/// <summary>
		/// Удаляет  "Один к одному" панели свойств
		/// </summary>
		/// <param name="linkGuid">Идентификатор связи</param>
		public bool RemoveLinkDialog(Guid linkGuid)
		{
			ValidateChanging();

			if (Source.LinkDialogs != null && Source.LinkDialogs.Remove(linkGuid))
			{
				IsModified = true;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Получает коллекцию групп панели свойств
		/// </summary>
		public ReadOnlyCollection<DialogGroup> Groups
		{
			get { return _groups.AsReadOnly(); }
		}

		/// <summary>
		/// Меняет местами две группы панели свойств
		/// </summary>
		/// <param name="group1">Первая группа</param>
		/// <param name="group2">Вторая группа</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="group1"/> или <paramref name="group2"/> равно null</exception>
		/// <exception cref="System.ArgumentException">
		/// <para><paramref name="group1"/> или <paramref name="group2"/> не является группой панели свойств.</para>
		/// <para>-или-</para>
		/// <para>Группа панели свойств не найдены в данном контексте.</para>
		/// </exception>
		public void SwapGroups(DialogGroup group1, DialogGroup group2)
		{
			// Swapping needs no BeginChanges: it goes to the server at once, and the local order
			// changes only after the server call returns.
			if (group1 == null)
			{
				throw new ArgumentNullException(nameof(group1));
			}

			if (group2 == null)
			{
				throw new ArgumentNullException(nameof(group2));
			}

			ValidateLicense();

			int index1 = _groups.IndexOf(group1);

			if (index1 < 0)
			{
				throw new ArgumentException(String.Format(SelroLia.DOCs.Resources.Strings.Messages.DialogGroupNotFoundError, group1), nameof(group1));
			}

			int index2 = _groups.IndexOf(group2);

			if (index2 < 0)
			{
				throw new ArgumentException(String.Format(SelroLia.DOCs.Resources.Strings.Messages.DialogGroupNotFoundError, group2), nameof(group2));
			}

			ParameterGroup.Connection.Server.SwapDialogGroups(group1.Id, group2.Id);

			_groups[index1] = group2;
			_groups[index2] = group1;
		}

		/// <summary>
		/// Создает новую группу панели свойств
		/// </summary>
		public DialogGroup CreateGroup()
		{
			// A new group needs the dialog Id, which the server assigns only when the dialog is
			// first saved.
			if (IsAdded)
			{
				throw new InvalidOperationException(SelroLia.DOCs.Resources.Strings.Messages.CreateGroupInAddedDialogError);
			}

			ValidateLicense();

			DialogGroup group = new DialogGroup(this);
			_groups.Add(@group);

			return group;
		}

		internal void RemoveGroup(DialogGroup group)
		{
			_groups.Remove(group);
		}

		/// <summary>
		/// Подготавливает панель свойств для редактирования. После того, как изменения выполнены нобходимо вызвать метод EndChanges.
		/// </summary>
		public void BeginChanges()
		{
			if (IsDeleted)
			{
				throw new InvalidOperationException(SelroLia.DOCs.Resources.Strings.Messages.BeginChangesForDeletedDialogError);
			}

			ValidateLicense();

			// A second BeginChanges keeps the edits already made instead of cloning again.
			if (_editableSource == null)
			{
				_editableSource = _source.Clone();
			}
		}

		/// <summary>
		/// Проверяет наличие лицензии для редактирования структуры
		/// </summary>
		/// <param name="throwOnError">Определяет необходимость исключения, если нет лицензии, если имеет значение false то она просто вернет результат</param>
		/// <returns>true - если лицензия есть, false - если лицензия отсутствует</returns>
		/// <exception cref="System.InvalidOperationException">Нет лицензии редактировать панели свойств</exception>
		public bool ValidateLicense(bool throwOnError = true)
		{
			if (!ParameterGroup.Connection.HasLicense(ParameterGroup.ReferenceGroup.ReferenceInfo.GetStructureEditLicense()))
			{
				if (throwOnError)
				{
					throw new InvalidOperationException(
						String.Format(SelroLia.DOCs.Resources.Strings.Messages.ReferenceStructureEditLicenseError, ParameterGroup.ReferenceGroup));
				}

				return false;
			}

			return true;
		}

		/// <summary>
		/// Отменяет все изменения и возвращает панель свойств в исходное состояние перед вызовом метода BeginChanges.
		/// </summary>
		public void CancelChanges()
		{
			ValidateChanging();

			_editableSource = null;

			// An unsaved dialog has nothing to restore to. Delete returns early for added dialogs,
			// so it is neither sent to the server nor removed from its owner's list.
			if (IsAdded) // Если объект был добавлен, при отмене изменений удалим его и все, что он содержит
			{
				Delete();
			}
		}

		/// <summary>
		/// Сохраняет все сделанные изменения в панели свойств
		/// </summary>
		public void EndChanges()
		{
			ValidateChanging();

			if (IsAdded || IsModified)
			{
				// The server assigns the key to a new record; it is copied back so Id and Guid are
				// correct after the save.
				GuidKey id = ParameterGroup.Connection.Server.SaveDialog(_editableSource);

				if (IsAdded)
				{
					_editableSource.Key = id;
				}
			}

			// The saved editable copy becomes the source, and ResetState clears the added and
			// modified flags.
			_source = _editableSource;
			_editableSource = null;

			ResetState();
		}

		/// <summary>
		/// Сохраняет все сделанные изменения в панели свойств
		/// </summary>
		public async ValueTask EndChangesAsync(CancellationToken token)
		{
			ValidateChanging();

			if (IsAdded || IsModified)
			{
				// With ConfigureAwait(false) the rest of this method can run on a thread-pool
				// thread.
				GuidKey id = await ParameterGroup.Connection.Server.SaveDialogAsync(_editableSource, token).ConfigureAwait(false);

				if (IsAdded)
				{
					_editableSource.Key = id;
				}
			}

			_source = _editableSource;
			_editableSource = null;

			ResetState();
		}

		/// <summary>
		/// Удаляет панель свойств
		/// </summary>
		public void Delete()
		{
			// Added dialogs are not on the server and deleted ones are already gone; both return
			// without checking the licence.
			if (IsAdded || IsDeleted)
			{
				return;
			}

			ValidateLicense();

			if (!IsAdded && !IsDeleted)
			{
				// The dialog is removed from its owner's list only if the server reports it
				// deleted.
				IsDeleted = ParameterGroup.Connection.Server.DeleteDialog(Id);
			}
			else
			{
				IsDeleted = true;
			}

			if (IsDeleted)
			{
				ParameterGroup.Dialogs.RemoveDialog(this);
			}
		}

		/// <summary>
		/// Удаляет панель свойств
		/// </summary>
		public async ValueTask DeleteAsync(CancellationToken token = default)
		{
			if (IsAdded || IsDeleted)
			{
				return;
			}

			ValidateLicense();

			if (!IsAdded && !IsDeleted)
			{
				var deleted = await ParameterGroup.Connection.Server.DeleteDialogAsync(Id, token).ConfigureAwait(false);
				IsDeleted = deleted;
			}
			else
			{
				IsDeleted = true;
			}

			if (IsDeleted)
			{
				ParameterGroup.Dialogs.RemoveDialog(this);
			}
		}

		/// <summary>
		/// Возвращает признак того, выполняется ли в данный момент редактирование объекта
		/// </summary>
		public bool Changing
		{
			get { return _editableSource != null; }
		}

		private void ValidateChanging()
		{
			if (!Changing)
			{
				throw new InvalidOperationException(SelroLia.DOCs.Resources.Strings.Messages.BeginChangesNotCalledInDialogError);
			}
		}

		public override string ToString()
		{
			return SelroLia.DOCs.Resources.Strings.Texts.PropertiesDialog + " " + (Class == null ? ParameterGroup.ToString() : Class.ToString());
		}
	}
}
