using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Mail;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Resources.Icons;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Mail
{
	/// <summary>
	/// Папка с задачами
	/// </summary>
    public class TaskFolder 
		: MailItemFolder
	{
		// Поля

		private string _filterXml;
		private bool _isPrivate;
		private bool _loadSharedTasks;

		// Методы статические

		private static string GenerateNewName( DOCsAccount account )
		{
			string name = Strings.Texts.NewFolder;

			// ReSharper disable once ConvertToLocalFunction
			Func<TaskFolder, string> selector =
				folder => folder.Name;
			// Names are compared case-sensitively.
			HashSet<string> folderNames = new HashSet<string>( account.TaskFolders.Select( selector ) );

			// Example: if the plain name and the name with [1] are taken, the result ends in [2].
			int i = 1;
			while( folderNames.Contains( name ) )
				name = string.Format( "{0} [{1}]", Strings.Texts.NewFolder, i++ );

			return name;
		}

		// Свойства

		/// <summary>
		/// Аккаунт, в котором опубликована папка
		/// </summary>
		public new DOCsAccount Account
		{
			get
			{
				return (DOCsAccount)base.Account;
			}
		}
		/// <summary>
		/// Признак того, что папка приватная
		/// </summary>
		public bool IsPrivate
		{
			get
			{
				return _isPrivate;
			}
			set
			{
				// The access check runs before the comparison, so assigning the unchanged value
				// still throws on a shared folder for a non-administrator.
				ValidateReadOnly();

				bool changed = !( _isPrivate == value );

				if ( changed )
				{
					_isPrivate = value;

					SetModified();
				}
			}
		}
		/// <summary>
		/// Признак того, что необходимо загружать задачи из всех аккаунтов DOCs подключения
		/// </summary>
		public bool LoadSharedTasks
		{
			get
			{
				return _loadSharedTasks;
			}
			set
			{
				ValidateReadOnly();

				bool changed = !( _loadSharedTasks == value );

				if ( changed )
				{
					_loadSharedTasks = value;

					SetModified();
				}
			}
		}

		internal override bool ValidateDeleteAccess( bool throwOnError = true )
		{
			// Deleting requires full task access regardless of IsPrivate; ValidateDelete adds the
			// administrator rule for shared folders.
			if ( Account.TaskAccess != MailTasksAccess.All )
			{
				if ( throwOnError )
					throw new InvalidOperationException( Strings.Messages.NoRightsForOperation );

				return false;
			}

			return true;
		}
		/// <summary>
		/// Проверяет, что изменение параметров папки с задачами разрешено с учетом ее свойства <see cref="P:SelroLia.DOCs.Model.Mail.TaskFolder.IsPrivate" />
		/// </summary>
		protected override void ValidateReadOnly()
		{
			base.ValidateReadOnly();

			// The check uses the current value, so a shared folder needs administrator rights for
			// any change, including making it private, while a private folder can be changed by
			// anyone.
			if ( IsPrivate == false )
			{
				if ( Account.Connection.IsAdministrator == false )
					throw new InvalidOperationException( Strings.Messages.CannotEditCommonTaskFolder );
			}
		}
		/// <summary>
		/// Проверяет, что удаление папки с задачами разрешено с учетом ее свойства <see cref="P:SelroLia.DOCs.Model.Mail.TaskFolder.IsPrivate" />
		/// </summary>
		protected override bool ValidateDelete( bool throwOnError = true )
		{
			if ( base.ValidateDelete( throwOnError ) == false )
				return false;

			if ( IsPrivate == false )
			{
				if ( Account.Connection.IsAdministrator == false )
				{
					if ( throwOnError )
						throw new InvalidOperationException( Strings.Messages.CannotDeleteCommonFolder );

					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Конструктор папки с задачами
		/// </summary>
        [Obsolete]
        public TaskFolder()
			: base( DOCsAccount.Instance, GenerateNewName( DOCsAccount.Instance ) )
		{
		}

		/// <summary>
		/// Конструктор папки с задачами
		/// </summary>
		/// <param name="account"></param>
		public TaskFolder( DOCsAccount account )
			: base( account, GenerateNewName( account ) )
		{
			// New folders start private, so their creator can edit them without administrator
			// rights.
			_isPrivate = true;
		}

		/// <summary>
		/// Конструктор папки с задачами
		/// </summary>
		/// <param name="connection"></param>
		public TaskFolder( ServerConnection connection )
			: base( connection.CheckNull().Mail.DOCsAccount, GenerateNewName( connection.CheckNull().Mail.DOCsAccount ) )
		{
			_isPrivate = true;
		}

		internal TaskFolder( Account account, Data.Mail.MailFolder folderData )
			: base( account, folderData )
		{
		}
		
		internal override void Refresh( SelroLia.DOCs.Data.Mail.MailFolder folderData )
		{
			base.Refresh( folderData );

			_filterXml = folderData.TaskFilter;
			_isPrivate = folderData.IsPrivate;
			_loadSharedTasks = folderData.LoadSharedTasks;
		}
		/// <summary>
		/// Возвращает фильтр, указанный для папки с задачами
		/// </summary>
		public Filter GetFilter()
		{
			return Filter.Deserialize( _filterXml, Account.Connection );
		}

		/// <summary>
		/// Устанавливает фильтр для папки с задачами
		/// </summary>
		/// <param name="filter"></param>
		public void SetFilter( Filter filter )
		{
			// Clearing an already empty filter is a no-op and does not mark the folder modified.
			if ( filter == null
			  && string.IsNullOrEmpty( _filterXml ) )
				return;

			if ( filter == null )
			{
				ValidateReadOnly();

				_filterXml = null;
			}
			else
			{
				filter.Validate( null );

				string xml = filter.Serialize();

				// A filter that serializes to the stored XML leaves the folder unmodified.
				if ( xml == _filterXml )
					return;

				ValidateReadOnly();

				_filterXml = xml;
			}

			SetModified();
		}

		/// <summary>
		/// Возвращает список задач, которые состоят в указанной папке
		/// </summary>
		public List<MailTask> GetTasks()
		{
			return GetTasks( new TaskLoadSettings() );
		}

		/// <summary>
		/// Возвращает список задач, которые состоят в указанной папке
		/// </summary>
		/// <param name="settings">Параметры загрузки задач</param>
		public List<MailTask> GetTasks( TaskLoadSettings settings )
		{
			settings = settings ?? new TaskLoadSettings();

			Filter filter = GetFilter();
			List<MailTask> tasks = new List<MailTask>();

			if ( filter == null )
			{
				// With no stored filter, the caller's filter is used as is, and may itself be
				// null.
				filter = settings.Filter;
			}
			else
			{
				if ( settings.Filter != null )
					filter.Merge( settings.Filter, LogicalOperator.And );
			}

			// This overwrites the caller's settings.Filter with the combined filter, so a settings
			// object reused across calls carries the folder filter along.
			settings.Filter = filter;

			// The same settings are applied to every DOCs account, and the results are
			// concatenated without removing duplicates.
			if ( LoadSharedTasks )
			{
				foreach ( DOCsAccount mailAccount in Account.Connection.Mail.Accounts.OfType<DOCsAccount>() )
				{
					tasks.AddRange( mailAccount.GetTasks( settings ) );
				}
			}
			else
			{
				tasks = Account.GetTasks( settings );
			}

			return tasks;
		}

		internal override void OnSaving( SelroLia.DOCs.Data.Mail.MailFolder folderData )
		{
			folderData.Type = SelroLia.DOCs.Data.Mail.MailItemType.Task;

			// A null filter is saved as an empty string; GetFilter and SetFilter treat both as no
			// filter.
			folderData.TaskFilter = _filterXml ?? string.Empty;
			folderData.IsPrivate = IsPrivate;
			folderData.LoadSharedTasks = LoadSharedTasks;
		}

		internal override Icon GetDefaultIcon()
		{
			return Icons.FolderOpen;
		}

		internal override Icon GetSystemIcon()
		{
			// Only the two system task folders get these icons; others fall back to the base
			// class.
			if ( Guid == MailFolders.ActiveTasks )
				return Icons.Task;

			if ( Guid == MailFolders.CompletedTasks )
				return Icons.TaskCompleteStateIcon;

			return base.GetSystemIcon();
		}

		internal override byte[] GetSystemSvgIcon()
		{
			if ( Guid == MailFolders.ActiveTasks )
				return Icons.ActiveTasksFolder_small;

			if ( Guid == MailFolders.CompletedTasks )
				return Icons.CompletedTasksFolder_small;

			return base.GetSystemSvgIcon();
		}

		/// <summary>
		/// Проверяет, является ли объект корректным для сохранения на сервер
		/// </summary>
		protected override void ValidateSave()
		{
			if ( Account.TaskAccess != MailTasksAccess.All )
				throw new InvalidOperationException( Strings.Messages.NoRightsForOperation );
		}
	}
}
