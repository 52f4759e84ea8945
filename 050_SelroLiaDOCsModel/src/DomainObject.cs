namespace SelroLia.DOCs.Model
{
	/// <summary>
	/// An object of the model that the server identifies by a number (a parameter group, a
	/// parameter, a class, a client view, a signature...). Two such objects of the same type are
	/// equal when their numbers are.
	/// </summary>
	public abstract class DomainObject
	{
		/// <summary>
		/// The object's number on the server.
		/// </summary>
		public abstract int Id { get; }

		public override int GetHashCode()
		{
			return Id;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj))
				return true;

			return obj is DomainObject other && other.GetType() == GetType() && other.Id == Id;
		}
	}
}
