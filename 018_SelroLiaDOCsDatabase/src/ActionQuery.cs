using System;
using System.Data;
using System.Text;

namespace SelroLia.DOCs.Database
{
	/// <summary>
	/// Represents action delegate database query.
	/// </summary>
	public class ActionQuery : Query
	{
		/// <summary>
		/// The delegate.
		/// </summary>
		protected Action _action;

		/// <summary>
		/// Initializes a new instance of the <see cref="ActionQuery"/> class.
		/// <br>Инициализирует новый экземпляр класса <see cref="ActionQuery"/>.</br>
		/// </summary>
		/// <param name="database"><see cref="DatabaseGateway"/> to be used by the query.</param>
		/// <param name="action">The delegate to perform.</param>
		public ActionQuery(DatabaseGateway database, Action action) : base(database)
		{
			// The base field stays unset in subclasses: each passes null here and hides _action
			// with its own field, so only the matching ExecuteNonQuery override may invoke a
			// delegate.
			this._action = action;
		}

		/// <summary>
		/// Parameters cannot be added.
		/// </summary>
		public override bool CanAddParameter
		{
			get { return false; }
		}

		/// <summary>
		/// Returns no recordset.
		/// </summary>
		public override bool ReturnRecordset
		{
			get { return false; }
		}

		/// <summary>
		/// Executes the delegate.
		/// </summary>
		/// <param name="inSeparateSession"></param>
		/// <param name="isolationLevel"></param>
		/// <returns>Zero.</returns>
		public override int ExecuteNonQuery(bool inSeparateSession = false, IsolationLevel isolationLevel = System.Data.IsolationLevel.Unspecified)
		{
			// A null delegate throws NullReferenceException here; the constructor does not check
			// it.
			this._action();
			return 0;
		}

		/// <summary>
		/// Same as <see cref="ExecuteNonQuery"/>, but returns <see cref="object"/>.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="inSeparateSession"></param>
		/// <returns>Zero.</returns>
		public override object ExecuteSql(ExecuteType type, bool inSeparateSession = false)
		{
			// Always runs under the default isolation level; the execute type is ignored and zero
			// is always returned.
			this.ExecuteNonQuery(inSeparateSession);
			return 0;
		}

		/// <inheritdoc />
		public override object ExecuteOracle(ExecuteType type)
		{
			// Oracle and PostgreSQL paths share the same delegate run, so the delegate runs once
			// per call whatever the platform.
			return this.ExecuteSql(type);
		}

		/// <inheritdoc />
		public override object ExecutePostgreSql(ExecuteType type)
		{
			return ExecuteSql(type);
		}

		/// <summary>
		/// Does nothing.
		/// </summary>
		/// <param name="builder"></param>
		public override void GetOracleText(StringBuilder builder)
		{
		}

		/// <inheritdoc />
		public override void GetPostgreSqlText(StringBuilder builder)
		{
		}

		/// <summary>
		/// Does nothing.
		/// </summary>
		/// <param name="builder"></param>
		public override void GetSqlText(StringBuilder builder)
		{
		}

		/// <summary>
		/// Returns string "ActionQuery executing...".
		/// </summary>
		/// <returns>String "ActionQuery executing..."</returns>
		public override string ToString()
		{
			// No SQL text exists, so debug output shows only the query name and a fixed marker.
			return "/*" + this.QueryName + "*/" + Environment.NewLine + "ActionQuery executing...";
		}
	}
}
