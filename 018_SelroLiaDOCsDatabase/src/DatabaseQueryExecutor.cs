/*
 * Abstract base that holds the database gateway passed at construction. It exposes that gateway,
 * and the naming object read from it, to derived classes. The class declares no members beyond
 * these two properties and the constructor.
 */
using System.Data.Common;
using NLog;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Common.Helpers.Configuration;
using SelroLia.DOCs.Database.Escaping;
using SelroLia.DOCs.Database.Features;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Select.Fields.Conditional;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Database.Terms.Conditional;
using SelroLia.DOCs.Database.Update;
using SelroLia.DOCs.Database.Values;
using SelroLia.DOCs.Database.WhereConditions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.ServerResources;

namespace SelroLia.DOCs.Database
{
	/// <summary>
	/// Провайдер данных базы данных.
	/// </summary>
	public abstract class DatabaseQueryExecutor
	{
		#region Конструктор

		/// <summary>  
		/// Инициализирует новый экземпляр класса «DatabaseQueryExecutor».  
		/// </summary>
		protected DatabaseQueryExecutor(DatabaseGateway databaseGateway)
		{
			// The gateway is the only stored state. Naming is read from the gateway on every
			// access rather than kept in a field, so it always follows the naming object the
			// gateway currently holds.
			this.DatabaseGateway = databaseGateway;
		}

		#endregion

		#region Свойства

		/// <summary>  
		/// Свойство DatabaseGateway.  
		/// </summary>
		protected DatabaseGateway DatabaseGateway { get; }

		#region Закрытые

		/// <summary>  
		/// Свойство Naming.  
		/// </summary>
		protected DatabaseNaming Naming => this.DatabaseGateway.Naming;

		#endregion

		#endregion
	}
}
