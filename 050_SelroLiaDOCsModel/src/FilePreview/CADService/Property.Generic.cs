namespace SelroLia.DOCs.Model.FilePreview.CADService
{
	/// <summary>
	/// Represents a property with value.
	/// </summary>
	public abstract class Property<T> : Property
	{
		public Property(string name, T value) : base(name)
		{
			Value = value;
		}

		public new T Value
		{
			// Throws InvalidCastException if DataValue wraps a value of another type.
			get => (T)base.Value;
			// The typed value is fixed by the constructor, though the base Value stays writable.
			private set => base.Value = value;
		}
	}
}
