using System;
using System.Data;

namespace SelroLia.DOCs.Database
{
	/// <summary>
	/// Represents action delegate database query.
	/// </summary>
	/// <typeparam name="T1">Type of the first argument.</typeparam>
	public class ActionQuery<T1> : ActionQuery
	{
		/// <summary>
		/// The delegate.
		/// </summary>
		protected new Action<T1> _action;
		/// <summary>
		/// First argument.
		/// </summary>
		protected T1 _arg1;

		/// <summary>
		/// Initializes a new instance of the <see cref="ActionQuery"/> class.
		/// </summary>
		/// <param name="database"><see cref="DatabaseGateway"/> to be used by the query.</param>
		/// <param name="action">The delegate to perform.</param>
		/// <param name="arg1">The first argument.</param>
		public ActionQuery(DatabaseGateway database, Action<T1> action, T1 arg1) : base(database, null)
		{
			// Fills the hiding field; the base _action stays null and must not be called.
			this._action = action;
			this._arg1 = arg1;
		}

		/// <summary>
		/// Executes the delegate.
		/// </summary>
		/// <param name="inSeparateSession"></param>
		/// <param name="isolationLevel"></param>
		/// <returns>Zero.</returns>
		public override int ExecuteNonQuery(bool inSeparateSession = false, IsolationLevel isolationLevel = System.Data.IsolationLevel.Unspecified)
		{
			// Overrides the base call so the hidden null delegate in ActionQuery is never reached.
			this._action(this._arg1);
			return 0;
		}
	}
}
