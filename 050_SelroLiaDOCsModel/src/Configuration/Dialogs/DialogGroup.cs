using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;

namespace SelroLia.DOCs.Model.Configuration.Dialogs
{
	/// <summary>
	/// Editable model of one group of pages in a dialog, using the same clone-on-edit scheme as
	/// Dialog.
	/// </summary>
	public class DialogGroup : StateGuidDomainObject
	{
		private SelroLia.DOCs.Data.Dialogs.DialogGroup _source;
		private SelroLia.DOCs.Data.Dialogs.DialogGroup _editableSource;
		private IconImageHolder _iconHolder;

		private List<DialogPage> _pages;
		private ParameterGroup _generatedForGroup;

		internal DialogGroup(Dialog owner)
		{
			_source = _editableSource = new SelroLia.DOCs.Data.Dialogs.DialogGroup();

			_source.Key.Guid = Guid.NewGuid();
			// Takes the dialog Id at creation; Dialog.CreateGroup throws for an unsaved dialog, so
			// this Id is a saved one.
			_source.DialogId = owner.Id;

			_pages = new List<DialogPage>();

			Dialog = owner;

			IsAdded = true;
		}

		internal DialogGroup(SelroLia.DOCs.Data.Dialogs.DialogGroup source, Dialog owner, List<DialogPage> pages)
		{
			Dialog = owner;

			Refresh(source, pages);
		}

		internal void Refresh(SelroLia.DOCs.Data.Dialogs.DialogGroup source, List<DialogPage> pages)
		{
			_source = source;

			// The cached icon and related group are cleared only outside an edit, so values set in
			// the current edit are kept.
			if (!Changing)
			{
				_iconHolder.Reset();
				_generatedForGroup = null;
			}

			_pages = new List<DialogPage>(source.DialogPages.Count);

			foreach (int pageId in source.DialogPages)
			{
				// Page ids with no matching page in the supplied list are skipped.
				var page = pages.Find(p => p.Id == pageId);

				if (page != null)
				{
					_pages.Add(page);
				}
			}

			// Pages now live in _pages; clearing the id list stops the source from holding a
			// second copy. A later Clone carries no page ids.
			source.DialogPages = null;
		}

		private SelroLia.DOCs.Data.Dialogs.DialogGroup Source { get { return _editableSource ?? _source; } }

		public override int Id
		{
			get { return Source.Key.Id; }
		}

		public override Guid Guid
		{
			get { return Source.Key.Guid; }
		}

		public Dialog Dialog { get; private set; }

		public string Name
		{
			get { return Source.Name; }
			set
			{
				ValidateChanging();

				// Null is stored as an empty string, so Name and Comment are never set to null
				// here.
				if (value == null)
				{
					value = String.Empty;
				}

				if (Name != value)
				{
					_editableSource.Name = value;
					IsModified = true;
				}
			}
		}

		/// <summary>
		/// Получает или задает комментарий группы панели свойств
		/// </summary>
		public string Comment
		{
			get { return Source.Comment; }
			set
			{
				ValidateChanging();

				if (value == null)
				{
					value = String.Empty;
				}

				if (Comment != value)
				{
					_editableSource.Comment = value;
					IsModified = true;
				}
			}
		}

		/// <summary>
		/// Получает или задает иконку панели свойств
		/// </summary>
		public IconImage Icon
		{
			get
			{
				if (!_iconHolder.IsLoaded)
				{
					// Loaded from the server on first read and cached by the holder until Refresh
					// resets it.
					_iconHolder.Set(IconLoader.Load(Dialog.ParameterGroup.Connection, Data.IconType.DialogGroup, Id));
				}

				return _iconHolder.Icon;
			}
			set
			{
				ValidateChanging();

				// An assignment before any load is always treated as a change, because the current
				// icon is unknown.
				if (!_iconHolder.IsLoaded || _iconHolder.Icon != value)
				{
					_iconHolder.Icon = value;
					_editableSource.Icon = value?.GetServerValue();

					IsModified = true;
				}
			}
		}

		public ParameterGroup GeneratedForGroup
		{
			get
			{
				if (_generatedForGroup == null && Source.GeneratedForGroupId > 0)
				{
					_generatedForGroup = Dialog.ParameterGroup.GetOneToManyRelations().Find(Source.GeneratedForGroupId);

					// A stored id that is no longer among the one-to-many relations is reset to 0,
					// so later reads skip the lookup. Outside an edit this writes to the saved
					// source.
					if (_generatedForGroup == null)
					{
						Source.GeneratedForGroupId = 0;
					}
				}

				return _generatedForGroup;
			}
			set
			{
				ValidateChanging();

				if (GeneratedForGroup != value)
				{
					if (value == null)
					{
						_generatedForGroup = null;

						_editableSource.GeneratedForGroupId = 0;
					}
					else
					{
						// Only a relation whose master is this dialog's parameter group is
						// accepted.
						if (value.MasterGroup != Dialog.ParameterGroup)
						{
							throw new ArgumentException(
								String.Format(
									SelroLia.DOCs.Resources.Strings.Messages.ItemDoesNotContainItemError,
									value.Type, value, Dialog.ParameterGroup.Type.Name, Dialog.ParameterGroup), nameof(value));
						}

						_generatedForGroup = value;

						_editableSource.GeneratedForGroupId = value.Id;
					}

					IsModified = true;
				}
			}
		}

		/// <summary>
		/// Получает коллекцию страниц группы панели свойств
		/// </summary>
		public ReadOnlyCollection<DialogPage> Pages
		{
			get { return _pages.AsReadOnly(); }
		}

		/// <summary>
		/// Меняет местами две страницы группы панели свойств
		/// </summary>
		/// <param name="page1">Первая информационная панель группы панели свойств</param>
		/// <param name="page2">Вторая информационная панель группы панели свойств</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="page1"/> или <paramref name="page2"/> равно null</exception>
		/// <exception cref="System.ArgumentException">
		/// <para><paramref name="page1"/> или <paramref name="page2"/> не является информационной панелью группы панели свойств.</para>
		/// <para>-или-</para>
		/// <para>Информационные панели группы панели свойств не найдены в данном контексте.</para>
		/// </exception>
		public void SwapPages(DialogPage page1, DialogPage page2)
		{
			if (page1 == null)
			{
				throw new ArgumentNullException(nameof(page1));
			}

			if (page2 == null)
			{
				throw new ArgumentNullException(nameof(page2));
			}

			Dialog.ValidateLicense();

			int index1 = _pages.IndexOf(page1);

			if (index1 < 0)
			{
				throw new ArgumentException(String.Format(SelroLia.DOCs.Resources.Strings.Messages.DialogGroupDoesNotContainPage, page1), nameof(page1));
			}

			int index2 = _pages.IndexOf(page2);

			if (index2 < 0)
			{
				throw new ArgumentException(String.Format(SelroLia.DOCs.Resources.Strings.Messages.DialogGroupDoesNotContainPage, page2), nameof(page2));
			}

			// Page order, membership and removal are sent to the server at once and need no
			// BeginChanges. The local list changes only after the server call succeeds.
			Dialog.ParameterGroup.Connection.Server.SwapDialogGroupPages(Id, page1.Id, page2.Id);

			_pages[index1] = page2;
			_pages[index2] = page1;
		}

		/// <summary>
		/// Добавляет информационную панель в группу панели свойств
		/// </summary>
		/// <param name="page">Информационная панель, добавляемая в группу панели свойств</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="page"/> равно null</exception>
		/// <exception cref="System.ArgumentException">
		/// 	<paramref name="page"/> не является информационной панелью справочников.
		/// </exception>
		public void AddPage(DialogPage page)
		{
			if (page == null)
			{
				throw new ArgumentNullException(nameof(page));
			}

			Dialog.ValidateLicense();

			// A page from another parameter group is rejected before anything is sent to the
			// server.
			if (page.ParameterGroup != Dialog.ParameterGroup)
			{
				throw new ArgumentException(
					String.Format(SelroLia.DOCs.Resources.Strings.Messages.CanNotAddDialogPageFormOtherGroupError, page.ParameterGroup, Dialog.ParameterGroup), nameof(page));
			}

			Dialog.ParameterGroup.Connection.Server.AddDialogPageToGroup(Id, page.Id);
			_pages.Add(page);
		}

		/// <summary>
		/// Добавляет информационную панель в группу панели свойств
		/// </summary>
		/// <param name="page">Информационная панель, добавляемая в группу панели свойств</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="page"/> равно null</exception>
		/// <exception cref="System.ArgumentException">
		/// 	<paramref name="page"/> не является информационной панелью справочников.
		/// </exception>
		public async Task AddPageAsync(DialogPage page, CancellationToken cancellationToken)
		{
			if (page == null)
			{
				throw new ArgumentNullException(nameof(page));
			}

			Dialog.ValidateLicense();

			if (page.ParameterGroup != Dialog.ParameterGroup)
			{
				throw new ArgumentException(
					String.Format(SelroLia.DOCs.Resources.Strings.Messages.CanNotAddDialogPageFormOtherGroupError, page.ParameterGroup, Dialog.ParameterGroup), nameof(page));
			}

			await Dialog.ParameterGroup.Connection.Server.AddDialogPageToGroupAsync(Id, page.Id, cancellationToken).ConfigureAwait(false);
			_pages.Add(page);
		}

		/// <summary>
		/// Удаляет информационную панель из группы панели свойств
		/// </summary>
		/// <param name="page">Информационная панель, удаляемая из группы панели свойств</param>
		/// <returns>
		/// <c>true</c> - если информационная панель была найдена и удалена, в противном случае <c>false</c>.
		/// </returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="page"/> равно null</exception>
		public bool RemovePage(DialogPage page)
		{
			if (page == null)
			{
				throw new ArgumentNullException(nameof(page));
			}

			Dialog.ValidateLicense();

			// A page not in this group returns false without a server call.
			if (!_pages.Contains(page))
			{
				return false;
			}

			Dialog.ParameterGroup.Connection.Server.RemoveDialogPageFromGroup(Id, page.Id);

			RemoveDialogPage(page);

			return true;
		}

		/// <summary>
		/// Удаляет информационную панель из группы панели свойств
		/// </summary>
		/// <param name="page">Информационная панель, удаляемая из группы панели свойств</param>
		/// <returns>
		/// <c>true</c> - если информационная панель была найдена и удалена, в противном случае <c>false</c>.
		/// </returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="page"/> равно null</exception>
		public async ValueTask<bool> RemovePageAsync(DialogPage page, CancellationToken token = default)
		{
			if (page == null)
			{
				throw new ArgumentNullException(nameof(page));
			}

			Dialog.ValidateLicense();

			if (!_pages.Contains(page))
			{
				return false;
			}

			await Dialog.ParameterGroup.Connection.Server.RemoveDialogPageFromGroupAsync(Id, page.Id, token).ConfigureAwait(false);

			RemoveDialogPage(page);

			return true;
		}

		internal void RemoveDialogPage(DialogPage page)
		{
			_pages.Remove(page);
		}

		/// <summary>
		/// Подготавливает группу панели свойств для редактирования. После того, как изменения выполнены нобходимо вызвать метод EndChanges.
		/// </summary>
		public void BeginChanges()
		{
			if (IsDeleted)
			{
				throw new InvalidOperationException(SelroLia.DOCs.Resources.Strings.Messages.BeginChangesForDeletedDialogGroupError);
			}

			Dialog.ValidateLicense();

			if (_editableSource == null)
			{
				// The clone carries no icon data, so the current icon is copied in. Saving then
				// keeps the existing icon.
				_editableSource = _source.Clone();

				if (Icon != null)
				{
					_editableSource.Icon = Icon.GetServerValue();
				}
			}
		}

		/// <summary>
		/// Отменяет все изменения и возвращает группу панели свойств в исходное состояние перед вызовом метода BeginChanges.
		/// </summary>
		public void CancelChanges()
		{
			ValidateChanging();

			_editableSource = null;
			_iconHolder.Reset();
			_generatedForGroup = null;

			// An unsaved group is discarded. Delete marks it deleted and removes it from the
			// dialog without a server call.
			if (IsAdded) // Если объект был добавлен, при отмене изменений удалим его и все, что он содержит
			{
				Delete();
			}
		}

		/// <summary>
		/// Сохраняет все сделанные изменения в группе панели свойств
		/// </summary>
		public void EndChanges()
		{
			ValidateChanging();

			if (IsAdded || IsModified)
			{
				GuidKey id = Dialog.ParameterGroup.Connection.Server.SaveDialogGroup(_editableSource);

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
		/// Сохраняет все сделанные изменения в группе панели свойств
		/// </summary>
		public async ValueTask EndChangesAsync(CancellationToken token)
		{
			ValidateChanging();

			if (IsAdded || IsModified)
			{
				GuidKey id = await Dialog.ParameterGroup.Connection.Server.SaveDialogGroupAsync(_editableSource, token).ConfigureAwait(false);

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
		/// Удаляет группу панели свойств
		/// </summary>
		public void Delete()
		{
			// Unlike Dialog.Delete, this checks the licence even for added or already deleted
			// groups.
			Dialog.ValidateLicense();

			if (!IsAdded && !IsDeleted)
			{
				IsDeleted = Dialog.ParameterGroup.Connection.Server.DeleteDialogGroup(Id);
			}
			else
			{
				IsDeleted = true;
			}

			if (IsDeleted)
			{
				Dialog.RemoveGroup(this);
			}
		}

		/// <summary>
		/// Удаляет группу панели свойств
		/// </summary>
		public async ValueTask DeleteAsync(CancellationToken token = default)
		{
			Dialog.ValidateLicense();

			if (!IsAdded && !IsDeleted)
			{
				var deleted = await Dialog.ParameterGroup.Connection.Server.DeleteDialogGroupAsync(Id, token).ConfigureAwait(false);
				IsDeleted = deleted;
			}
			else
			{
				IsDeleted = true;
			}

			if (IsDeleted)
			{
				Dialog.RemoveGroup(this);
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
				throw new InvalidOperationException(SelroLia.DOCs.Resources.Strings.Messages.BeginChangesNotCalledInDialogGroupError);
			}
		}

		/// <summary>
		/// Получает список страниц группы панели свойств, соответствующих объекту
		/// </summary>
		/// <returns>
		/// Возвращает список страниц группы панели свойств, соответствующих объекту
		/// </returns>
		public List<DialogPage> GetObjectPages(ReferenceObject referenceObject)
		{
			// Starts from a copy of all pages and removes those whose filter the object does not
			// match. Pages keep their group order.
			List<DialogPage> dialogPages = new List<DialogPage>(Pages);

			foreach (DialogPage dialogPage in Pages)
			{
				Filter filter = dialogPage.GetFilter();

				if (!referenceObject.Match(filter))
				{
					dialogPages.Remove(dialogPage);
				}
			}

			return dialogPages;
		}

		/// <summary>
		/// Загружает иконку группы панели свойств из присоединенного сервера
		/// </summary>
		/// <returns>Иконка группы панели свойств</returns>
		public async ValueTask<IconImage> GetIconAsync(CancellationToken token = default)
		{
			if (!_iconHolder.IsLoaded)
			{
				var icon = await IconLoader.LoadAsync(Dialog.ParameterGroup.Connection, Data.IconType.DialogGroup, Id, token).ConfigureAwait(false);
				_iconHolder.Set(icon);
			}

			return _iconHolder.Icon;
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
