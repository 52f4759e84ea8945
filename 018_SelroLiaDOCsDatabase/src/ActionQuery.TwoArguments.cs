using System;
using System.Data;

namespace SelroLia.DOCs.Database
{
	/// <summary>
	/// Represents action delegate database query.
	/// </summary>
	/// <typeparam name="T1">Type of the first argument.</typeparam>
	/// <typeparam name="T2">Type of the second argument.</typeparam>
	public class ActionQuery<T1, T2> : ActionQuery<T1>
	{
		/// <summary>
		/// The delegate.
		/// </summary>
		protected new Action<T1, T2> _action;

		/// <summary>
		/// Second argument.
		/// </summary>
		protected T2 _arg2;

		/// <summary>
		/// Initializes a new instance of the <see cref="ActionQuery"/> class.
		/// </summary>
		/// <param name="database"><see cref="DatabaseGateway"/> to be used by the query.</param>
		/// <param name="action">The delegate to perform.</param>
		/// <param name="arg1">The first argument.</param>
		/// <param name="arg2">The second argument.</param>
		public ActionQuery(DatabaseGateway database, Action<T1, T2> action, T1 arg1, T2 arg2) : base(database, null, arg1)
		{
			// Hides the Action<T1> field of the parent, which stays null; _arg1 is stored by the
			// parent constructor.
			this._action = action;
			this._arg2 = arg2;
		}

		/// <summary>
		/// Executes the delegate.
		/// </summary>
		/// <param name="inSeparateSession"></param>
		/// <param name="isolationLevel"></param>
		/// <returns>Zero.</returns>
		public override int ExecuteNonQuery(bool inSeparateSession = false, IsolationLevel isolationLevel = System.Data.IsolationLevel.Unspecified)
		{
			// Override is required; the inherited version would invoke the parent's null delegate.
			this._action(this._arg1, this._arg2);
			return 0;
		}
	}
}
