namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// The value of a property of an object found by a path (a parameter's value, an object, a
	/// signature, a list of such values), kept read-only so that it can be bound to.
	/// </summary>
	public abstract class ObjectValue
	{
		/// <summary>
		/// The value of a path that leads nowhere (no object, no parameter).
		/// </summary>
		public static readonly ObjectValue Null = new ObjectValue<object>(null);

		/// <summary>
		/// The value held.
		/// </summary>
		public object Value => GetValue();

		/// <summary>
		/// Whether the value is an object of the system (an object, a signature) rather than a plain
		/// value.
		/// </summary>
		public virtual bool IsObject => false;

		protected abstract object GetValue();

		public override string ToString() => GetValue()?.ToString() ?? string.Empty;
	}
}
