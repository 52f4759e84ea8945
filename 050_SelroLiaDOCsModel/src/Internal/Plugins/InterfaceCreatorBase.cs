namespace SelroLia.DOCs.Model.Internal.Plugins
{
	using SelroLia.DOCs.Model.Plugins;
	using SelroLia.DOCs.Common.Plugins;

	/// <summary>
	/// This is a basic helper class for the classes created for the <see cref="SessionBase"/> derived classes
	/// </summary>
	internal class InterfaceCreatorBase
	{
		/// <summary>
		/// Created only through derived classes.
		/// </summary>
		protected InterfaceCreatorBase() { }

		/// <summary>
		/// Creates an object of specified type
		/// </summary>
		/// <returns>Created object</returns>
		public virtual object CreateInterfaceAsObject()
		{
			// Returns null unless a derived class overrides it.
			return null;
		}

		#region Protected members
		#region Context: Context { get; set }
		/// <summary>
		/// Возвращает контекст, в котором ведется работа
		/// </summary>
		public Context Context { get; protected set; }
		#endregion
		#region AssemblyLoader: AssemblyLoader { get; set }
		/// <summary>
		/// Set by the derived creator; null means no implementation has been found yet.
		/// </summary>
		public AssemblyLoader AssemblyLoader { get; internal set; }
		#endregion
		#region IsFound: bool { get; set }
		/// <summary>
		/// True only when the cache or the plugin map supplied a loader at creation.
		/// </summary>
		public bool IsFoundInterfaceInReposytories { get; protected set; }
		#endregion
		#endregion
	}
}
