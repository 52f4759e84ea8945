#nullable enable

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Dialogs;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Configuration.WorkingPages
{
	/// <summary>
	/// Класс для управления рабочими страницами.
	/// </summary>
	/// <remarks>
	/// <para>Используйте данный класс для получения рабочих страниц, их обновления, удаления, а также экспорта и импорта рабочих страниц.</para>
	/// <para>Получить информацию об отдельной рабочей странице можно с помощью методов <see cref="Find(ServerConnection,Int32)">Find(Int32)</see> и <see cref="Find(ServerConnection,Guid)">Find(Guid)</see>.</para>
	/// </remarks>
	/// <seealso cref="WorkingPage"/>
	public static class WorkingPageManager
	{
        /// <summary>
        /// This overload and the other obsolete ones use the global ServerGateway.Connection.
        /// </summary>
        [Obsolete( "Use GetPages(ServerConnection connection)" )]
		public static List<WorkingPage> GetPages()
		{
            return GetPages( ServerGateway.Connection );
		}
		
		/// <summary>
		/// Возвращает все доступные рабочие страницы.
		/// </summary>
        /// <param name="connection">Соединение с сервером.</param>
		/// <returns>Последовательность всех доступных рабочих страниц, если рабочих странниц нет, возвращает пустую последовательность.</returns>
		public static List<WorkingPage> GetPages(ServerConnection connection)
		{
            if ( connection == null )
                throw new ArgumentNullException( nameof(connection) );

            // An empty type filter lists pages of every type, unlike the Windows and web lists
            // below.
            List<SelroLia.DOCs.Data.Dialogs.WorkingPage> collection = connection.Server.GetWorkingPages( new List<PageType>() );
            return Convert( connection, collection );
		}
		
        public static List<WorkingPage> GetWindowsPages(ServerConnection connection)
        {
            if ( connection == null )
                throw new ArgumentNullException( nameof(connection) );

            List<SelroLia.DOCs.Data.Dialogs.WorkingPage> collection = connection.Server.GetWorkingPages( new List<PageType>() { PageType.Windows } );
            return Convert( connection, collection );
        }

        public static async Task<List<WorkingPage>> GetWindowsPagesAsync(ServerConnection connection, CancellationToken token = default)
        {
            if ( connection == null )
                throw new ArgumentNullException( nameof(connection) );

            List<PageType> types = new List<PageType>() { PageType.Windows };
            List<SelroLia.DOCs.Data.Dialogs.WorkingPage> collection = await connection.Server.GetWorkingPagesAsync( types, token ).ConfigureAwait( false );
            return await ConvertAsync( connection, collection, token ).ConfigureAwait( false );
        }

        public static List<WorkingPage> GetWebPages(ServerConnection connection)
        {
            if ( connection == null )
                throw new ArgumentNullException( nameof(connection) );

            List<SelroLia.DOCs.Data.Dialogs.WorkingPage> collection = connection.Server.GetWorkingPages( new List<PageType>() { PageType.Web } );
            return Convert( connection, collection );
        }
        
        [Obsolete( "Use GetDefaultStartPage(ServerConnection connection)" )]
        public static WorkingPage? GetDefaultStartPage()
        {
            // A key with id 0 and an empty Guid asks the server for the current user's default
            // start page, not for a particular page.
            return Find( ServerGateway.Connection, 0, Guid.Empty );
        }

        /// <summary>
        /// Возвращает рабочую страницу со странницей по умолчанию для текущего пользователя.
        /// </summary>
        /// <param name="connection">Соединение с сервером.</param>
        /// <returns>Рабочую страницу со странницей по умолчанию для текущего пользователя.</returns>
        public static WorkingPage? GetDefaultStartPage(ServerConnection connection)
        {
            return Find( connection, 0, Guid.Empty );
        }

        /// <summary>
        /// Возвращает рабочую страницу со странницей по умолчанию для текущего пользователя.
        /// </summary>
        /// <param name="connection">Соединение с сервером.</param>
        /// <returns>Рабочую страницу со странницей по умолчанию для текущего пользователя.</returns>
        public static Task<WorkingPage?> GetDefaultStartPageAsync(ServerConnection connection, CancellationToken token = default)
        {
            return FindAsync( connection, 0, Guid.Empty, token );
        }

        /// <summary>
        /// Возвращает рабочую страницу с указанным идентификатором.
        /// </summary>
        /// <param name="pageId">Идентификатор рабочей страницы.</param>
        /// <returns>Рабочая страница с указанным идентификатором или <see langword="null"/>, если рабочая страница с таким идентификатором не найдена или нет прав к её просмотру.</returns>
        [Obsolete( "Use Find(ServerConnection connection, int pageId)" )]
        public static WorkingPage? Find( int pageId )
        {
            return Find( ServerGateway.Connection, pageId, Guid.Empty );
        }

        /// <summary>
        /// Возвращает рабочую страницу с указанным идентификатором.
        /// </summary>
        /// <param name="connection">Соединение с сервером.</param>
        /// <param name="pageId">Идентификатор рабочей страницы.</param>
        /// <returns>Рабочая страница с указанным идентификатором или <see langword="null"/>, если рабочая страница с таким идентификатором не найдена или нет прав к её просмотру.</returns>
        public static WorkingPage? Find( ServerConnection connection, int pageId )
        {
            return Find( connection, pageId, Guid.Empty );
        }

        /// <summary>
        /// Возвращает рабочую страницу с указанным глобальным уникальным идентификатором.
        /// </summary>
        /// <param name="pageGuid">Идентификатор рабочей страницы.</param>
        /// <returns>Рабочая страница с указанным глобальным уникальным идентификатором или <see langword="null"/>, если рабочая страница с таким идентификатором не найдена или нет прав к её просмотру.</returns>
        [Obsolete( "Use Find(ServerConnection connection, Guid pageGuid)" )]
        public static WorkingPage? Find( Guid pageGuid )
        {
            return Find( ServerGateway.Connection, 0, pageGuid );
        }

        /// <summary>
        /// Возвращает рабочую страницу с указанным глобальным уникальным идентификатором.
        /// </summary>
        /// <param name="connection">Соединение с сервером.</param>
        /// <param name="pageGuid">Идентификатор рабочей страницы.</param>
        /// <returns>Рабочая страница с указанным глобальным уникальным идентификатором или <see langword="null"/>, если рабочая страница с таким идентификатором не найдена или нет прав к её просмотру.</returns>
        public static WorkingPage? Find( ServerConnection connection, Guid pageGuid )
        {
            return Find( connection, 0, pageGuid );
        }

        /// <summary>
        /// Экспортирует рабочие страницы в файл.
        /// </summary>
        /// <param name="stream">Поток для записи в него бинарных данных экспортированных рабочих страниц.</param>
        /// <returns>Значение <see langword="true"/>, если рабочие страницы экспортированы успешно и могут быть записаны в поток; в противном случае - <see langword="false"/>.</returns>
        [Obsolete( "Use Export(ServerConnection connection, Stream stream, IEnumerable<WorkingPage> pages)" )]
        public static bool Export( Stream stream )
        {
            return Export( ServerGateway.Connection, stream, null );
        }

        /// <summary>
        /// Экспортирует указанные рабочие страницы в файл.
        /// </summary>
        /// <param name="stream">Поток для записи в него бинарных данных экспортированных рабочих страниц.</param>
        /// <param name="pages">Коллекция рабочих страниц, которые необходимы экспортировать.</param>
        /// <returns>Значение <see langword="true"/>, если указанные рабочие страницы экспортированы успешно и могут быть записаны в поток; в противном случае - <see langword="false"/>.</returns>
        [Obsolete( "Use Export(ServerConnection connection, Stream stream, IEnumerable<WorkingPage> pages)" )]
        public static bool Export( Stream stream, IEnumerable<WorkingPage> pages )
        {
            return Export( ServerGateway.Connection, stream, pages );
        }

        /// <summary>
        /// Экспортирует указанные рабочие страницы в файл.
        /// </summary>
        /// <param name="connection">Соединение с сервером.</param>
        /// <param name="stream">Поток для записи в него бинарных данных экспортированных рабочих страниц.</param>
        /// <param name="pages">Коллекция рабочих страниц, которые необходимы экспортировать. Если коллекция равна <see langword="null"/> - будут экспортированы все рабочие страницы, доступные данному пользователю.</param>
        /// <returns>Значение <see langword="true"/>, если указанные рабочие страницы экспортированы успешно и могут быть записаны в поток; в противном случае - <see langword="false"/>.</returns>
        public static bool Export(ServerConnection connection, Stream stream, IEnumerable<WorkingPage>? pages = null )
        {
            if ( connection == null )
                throw new ArgumentNullException( nameof(connection) );
            if ( stream == null )
                throw new ArgumentNullException( nameof(stream) );

            List<int>? workingPageIds = null;

            if ( pages != null )
            {
                // New pages (Id 0) and null items are skipped; they don't exist on the server, so
                // they can't be exported.
                workingPageIds = pages.Where( p => p != null && p.Id > 0 ).Select( p => p.Id ).ToList();

                // A list with nothing exportable gives false, while a null list exports every page
                // the user can see.
                if ( workingPageIds.Count == 0 )
                    return false;
            }

            using ( Stream exportedStream = connection.Server.ExportWorkingPages( workingPageIds ) )
            {
                // Copies in 256 KB chunks (1024 * 256 bytes). The exported stream is disposed by
                // the using block whatever the copy does.
                StreamHelper.Copy( exportedStream, stream, 1024 * 256, true, true );
                return true;
            }
        }
        
        /// <summary>
        /// Импортирует рабочие страницы из файла и добавляет их в хранилище файлов.
        /// </summary>
        /// <param name="stream">Поток, содержащиий бинарные данные рабочих страниц для импорта.</param>
        /// <returns>Последовательность импортированных рабочих страниц. Если <paramref name="stream"/> имеет нулевой размер, метод возвращает пустую последовательность.</returns>
        [Obsolete( "Use Import(ServerConnection connection, Stream stream)" )]
        public static List<WorkingPage> Import( Stream stream )
        {
            return Import( ServerGateway.Connection, stream );
        }

        /// <summary>
        /// Импортирует рабочие страницы из файла и добавляет их в хранилище файлов.
        /// </summary>
        /// <param name="connection">Соединение с сервером.</param>
        /// <param name="stream">Поток, содержащиий бинарные данные рабочих страниц для импорта.</param>
        /// <returns>Последовательность импортированных рабочих страниц. Если <paramref name="stream"/> имеет нулевой размер, метод возвращает пустую последовательность.</returns>
        public static List<WorkingPage> Import( ServerConnection connection, Stream stream )
        {
            if ( connection == null )
                throw new ArgumentNullException( nameof(connection) );
            if ( stream == null )
                throw new ArgumentNullException( nameof(stream) );

            // Reads Length, so the stream must support seeking; a non-seekable stream throws
            // NotSupportedException here.
            if ( stream.Length == 0 )
                return new List<WorkingPage>();

            List<SelroLia.DOCs.Data.Dialogs.WorkingPage> collection = connection.Server.ImportWorkingPages( stream );
            return Convert( connection, collection );
        }

        #region Методы

        private static WorkingPage? Find( ServerConnection connection, int id, Guid guid )
        {
            if ( connection == null )
                throw new ArgumentNullException( nameof(connection) );

            SelroLia.DOCs.Data.Dialogs.WorkingPage? data = connection.Server.GetWorkingPage( new GuidKey( id, guid ) );

			if ( data == null )
				return null;
			
			return new WorkingPage( connection, data, GetUsers( connection, data.StartPageUsers ) );
        }

        private static async Task<WorkingPage?> FindAsync( ServerConnection connection, int id, Guid guid, CancellationToken token = default )
        {
            if ( connection == null )
                throw new ArgumentNullException( nameof(connection) );

            SelroLia.DOCs.Data.Dialogs.WorkingPage? data = await connection.Server.GetWorkingPageAsync( new GuidKey( id, guid ), token ).ConfigureAwait( false );

			if ( data == null )
				return null;

			Dictionary<Int32, UserReferenceObject> users = await GetUsersAsync( connection, data.StartPageUsers, token ).ConfigureAwait( false );
			return new WorkingPage( connection, data, users );
        }

		private static List<WorkingPage> Convert(ServerConnection connection, List<SelroLia.DOCs.Data.Dialogs.WorkingPage>? data)
		{
			if ( data.IsNullOrEmpty() )
				return new List<WorkingPage>();
			
			// Start page user ids from all pages are gathered and looked up in one batch. A 0 for
			// all users may be in the batch, but Initialize never looks it up.
			int[] userIds = data.Where( p => p.StartPageUsers != null )
				.SelectMany( p => p.StartPageUsers ).Distinct().ToArray();
			Dictionary<Int32, UserReferenceObject> users = GetUsers( connection, userIds );
			
			return data.Select( p => new WorkingPage( connection, p, users ) ).ToList();
		}

		private static Dictionary<Int32, UserReferenceObject> GetUsers( ServerConnection connection, ICollection<int> userIds )
		{
			// Results that are not UserReferenceObject are dropped. ToDictionary throws if the
			// lookup returns the same Id twice.
			return connection.References.Users.Find( userIds ).OfType<UserReferenceObject>().ToDictionary( u => u.Id );
		}

        private static async Task<List<WorkingPage>> ConvertAsync( ServerConnection connection, List<SelroLia.DOCs.Data.Dialogs.WorkingPage>? data, CancellationToken token = default )
        {
            if ( data.IsNullOrEmpty() )
                return new List<WorkingPage>();

            int[] userIds = data.Where( p => p.StartPageUsers != null ).SelectMany( p => p.StartPageUsers ).Distinct().ToArray();
            Dictionary<Int32, UserReferenceObject> users = await GetUsersAsync( connection, userIds, token ).ConfigureAwait( false );

            return data.Select( p => new WorkingPage( connection, p, users ) ).ToList();
        }

        private static async Task<Dictionary<Int32, UserReferenceObject>> GetUsersAsync( ServerConnection connection, ICollection<int> userIds, CancellationToken token = default )
        {
            // The same batch lookup as GetUsers but asynchronous; the null argument is passed on
            // to Users.FindAsync.
            return (await connection.References.Users.FindAsync( userIds, null, token ).ConfigureAwait( false )).OfType<UserReferenceObject>().ToDictionary( u => u.Id );
        }

        #endregion
	}
}
