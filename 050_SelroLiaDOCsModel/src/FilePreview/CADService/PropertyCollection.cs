/*
 * Holds properties with unique names and offers typed lookups by name. Each getter returns null
 * when the name is missing or when the stored property is of the wrong kind.
 */
namespace SelroLia.DOCs.Model.FilePreview.CADService
{
	using System.Collections;
	using System.Collections.Generic;

	/// <summary>
	/// Represents a collection of SelroLiaCAD properties.
	/// </summary>
	public sealed class PropertyCollection : IEnumerable<Property>
	{
		public List<Property> Collection = new List<Property>();

		public PropertyCollection()
		{
		}

		public int Count => Collection.Count;

		#region public methods

		/// <summary>
		/// Rejects null and any name already present, so the first property added under a name is
		/// the one kept.
		/// </summary>
		public bool Add(Property property)
		{
			if (property == null || Collection.Find(p => p.Name == property.Name) != null)
			{
				return false;
			}
			Collection.Add(property);

			return true;
		}

		public Property Find(string name)
		{
			return Collection.Find(p => p.Name == name);
		}

		public double? GetRealProperty(string name)
		{
			var property = Find(name);
			if (property == null)
			{
				return null;
			}
			else if (property is RealProperty || property is IntProperty)
			{
				return System.Convert.ToDouble(property.Value);
			}

			return null;
		}

		public int? GetIntProperty(string name)
		{
			// Only an IntProperty matches; a RealProperty of 5.0 still yields null.
			var property = Find(name) as IntProperty;
			if (property == null)
			{
				return null;
			}

			return property.Value;
		}

		public string GetTextProperty(string name)
		{
			var property = Find(name) as TextProperty;
			if (property == null)
			{
				return null;
			}

			return property.Value;
		}
		#endregion

		#region IEnumerable

		IEnumerator<Property> IEnumerable<Property>.GetEnumerator()
		{
			return Collection.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return Collection.GetEnumerator();
		}

		#endregion
	}
}
