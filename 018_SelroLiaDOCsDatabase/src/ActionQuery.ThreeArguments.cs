using System;
using System.Data;

namespace SelroLia.DOCs.Database
{
	/// <summary>
	/// Represents action delegate database query.
	/// </summary>
	/// <typeparam name="T1">Type of the first argument.</typeparam>
	/// <typeparam name="T2">Type of the second argument.</typeparam>
	/// <typeparam name="T3">Type of the third argument.</typeparam>
	public class ActionQuery<T1, T2, T3> : ActionQuery<T1, T2>
	{
		/// <summary>
		/// The delegate.
		/// </summary>
		protected new Action<T1, T2, T3> _action;

		/// <summary>
		/// Third argument.
		/// </summary>
		protected T3 _arg3;

		/// <summary>
		/// Initializes a new instance of the <see cref="ActionQuery"/> class.
		/// </summary>
		/// <param name="database"><see cref="DatabaseGateway"/> to be used by the query.</param>
		/// <param name="action">The delegate to perform.</param>
		/// <param name="arg1">The first argument.</param>
		/// <param name="arg2">The second argument.</param>
		/// <param name="arg3">The third argument.</param>
		public ActionQuery(DatabaseGateway database, Action<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3) : base(database, null, arg1, arg2)
		{
			// The parent constructor already stores arg1 and arg2, so the second assignment of
			// _arg2 only repeats it.
			this._action = action;
			this._arg2 = arg2;
			this._arg3 = arg3;
		}

		/// <summary>
		/// Executes the delegate.
		/// </summary>
		/// <param name="inSeparateSession"></param>
		/// <param name="isolationLevel"></param>
		/// <returns>Zero.</returns>
		public override int ExecuteNonQuery(bool inSeparateSession = false, IsolationLevel isolationLevel = System.Data.IsolationLevel.Unspecified)
		{
			// Must override every level: each ancestor's own _action field is null in this
			// instance.
			this._action(this._arg1, this._arg2, this._arg3);
			return 0;
		}
	}
}
