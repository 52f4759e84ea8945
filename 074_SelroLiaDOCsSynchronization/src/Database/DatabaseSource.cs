using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.References.ParameterSyncRules;
using SelroLia.DOCs.Synchronization.SyncData;
using SelroLia.DOCs.Synchronization.SyncData.Database;
using SelroLia.DOCs.Synchronization.SyncData.DatabaseTransform;
using SelroLia.DOCs.Synchronization.SyncData.Engine;
using SelroLia.DOCs.Synchronization.Web;
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.SyncData.Model;
using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.Synchronization.Database
{
	/// <summary>
	/// Реализация работы с источником базы данных.
	/// </summary>
	public class DatabaseSource : IDatabaseSource
	{
		#region Methods

		/// <summary>
		/// Plain database sources use the shared database loader; the transform source
		/// re-implements this method to use a different loader.
		/// </summary>
		SyncDataLoader IDatabaseSource.GetLoader()
		{
			return DatabaseSyncDataLoader.Instance;
		}

		/// <summary>
		/// Возвращает провайдер из строки подключения.
		/// </summary>
		/// <param name="connectionString">Строка подключения.</param>
		/// <returns>Провайдер.</returns>
		public String GetProvider(String connectionString)
		{
			// All members delegate to ConnectionStringParameters and hold no state, so one
			// instance can serve any connection string.
			return ConnectionStringParameters.GetProvider(connectionString);
		}

		/// <summary>
		/// Возвращает имя источника данных из строки подключения.
		/// </summary>
		/// <param name="connectionString">Строка подключения.</param>
		/// <returns>Имя источника данных.</returns>
		public String GetDataSource(String connectionString)
		{
			return ConnectionStringParameters.GetDataSource(connectionString);
		}

		/// <summary>
		/// Возвращает имя файла источника данных из строки подключения.
		/// </summary>
		/// <param name="connectionString">Строка подключения.</param>
		/// <returns>Имя файла источника данных.</returns>
		public String GetFileDataSource(String connectionString)
		{
			return ConnectionStringParameters.GetFileDataSource(connectionString);
		}

		/// <summary>
		/// Возвращает расширение файла источника данных из строки подключения.
		/// </summary>
		/// <param name="connectionString">Строка подключения.</param>
		/// <returns>Расширение файла источника данных.</returns>
		public String GetFileExtensionDataSource(String connectionString)
		{
			return ConnectionStringParameters.GetFileExtensionDataSource(connectionString);
		}

		/// <summary>
		/// Возвращает параметры строки подключения.
		/// </summary>
		/// <param name="connectionString">Строка подключения.</param>
		/// <returns>Параметры строки подключения.</returns>
		public Dictionary<String, String> GetParameters(String connectionString)
		{
			return ConnectionStringParameters.GetParameters(connectionString);
		}

		#endregion
	}
}
