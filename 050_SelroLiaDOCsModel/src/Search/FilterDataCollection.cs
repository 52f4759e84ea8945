/*
 * Keeps an ordered list of FilterData items behind IList, refusing null through Add and Insert,
 * and can shift one item a step up or down. ReadXml builds a FilterData for each non-empty child
 * element and hands it a connection taken from the reader. WriteXml asks each item to write
 * itself, in list order. Equality and hashing both go through ToString, so two collections are
 * equal when their items join to the same text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SelroLia.DOCs.Model.Configuration;

#nullable enable

namespace SelroLia.DOCs.Model.Search
{
	public class FilterDataCollection : IList<FilterData>, IXmlSerializable
	{
		private readonly List<FilterData> _filters;
		public FilterDataCollection()
		{
			_filters = new List<FilterData>();
		}
		public FilterDataCollection(FilterDataCollection other) : this()
		{
			if (other == null)
			{
				throw new ArgumentNullException(nameof(other));
			}
			foreach (var filter in other)
			{
				this.Add(filter);
			}
		}
		/// <summary>
		/// An item can move up unless it is first, and down unless it is last; an item not in the
		/// list cannot move either way.
		/// </summary>
		public bool CanMove(FilterData item, bool up)
		{
			var index = IndexOf(item);
			if (index < 0)
			{
				return false;
			}
			return up ? index > 0 : index < Count - 1;
		}
		public void Move(FilterData item, bool up)
		{
			if (!CanMove(item, up))
			{
				return;
			}
			// Removing the item shifts the later items back by one, so the new index is one away
			// from the old one: with [A, B, C], moving B up gives [B, A, C], and moving it down
			// inserts at 2 for [A, C, B].
			var index = IndexOf(item);
			Remove(item);
			Insert(up ? index - 1 : index + 1, item);
		}
		public override string ToString() => String.Join("; ", _filters);

		#region IList<FilterData>

		public int IndexOf(FilterData item)
		{
			return _filters.IndexOf(item);
		}

		public void Insert(int index, FilterData item)
		{
			if (item == null)
			{
				throw new ArgumentNullException(nameof(item));
			}
			_filters.Insert(index, item);
		}

		public void RemoveAt(int index)
		{
			_filters.RemoveAt(index);
		}

		public FilterData this[int index]
		{
			get
			{
				return _filters[index];
			}
			set
			{
				_filters[index] = value;
			}
		}

		#endregion

		#region ICollection<FilterData>

		public void Add(FilterData item)
		{
			if (item == null)
			{
				throw new ArgumentNullException(nameof(item));
			}
			_filters.Add(item);
		}

		public void Clear()
		{
			_filters.Clear();
		}

		public bool Contains(FilterData item)
		{
			return _filters.Contains(item);
		}

		public void CopyTo(FilterData[] array, int arrayIndex)
		{
			_filters.CopyTo(array, arrayIndex);
		}

		public int Count => _filters.Count;

		public bool IsReadOnly => false;

		public bool Remove(FilterData item)
		{
			return _filters.Remove(item);
		}

		#endregion

		#region IEnumerable<FilterData>

		public IEnumerator<FilterData> GetEnumerator()
		{
			return _filters.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		#region IXmlSerializable

		public XmlSchema? GetSchema() => null;

		public void ReadXml(XmlReader reader)
		{
			// Taken once here and passed to every FilterData built from the child elements.
			var connection = reader.GetConnection();
			reader.MoveToElement();
			// An empty wrapper element has no end tag, so it is skipped whole and the collection
			// keeps its current items.
			if (reader.IsEmptyElement)
			{
				reader.Skip();
				return;
			}

			reader.ReadStartElement();
			reader.MoveToContent();

			while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
			{
				// Empty child elements are skipped and add no filter.
				if (!reader.IsEmptyElement)
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						var filter = new FilterData(connection);

						// The subtree stops FilterData from reading past its own element; closing
						// it leaves the reader on that child's end tag, which ReadEndElement then
						// consumes.
						var subtree = reader.ReadSubtree();

						try
						{
							filter.ReadXml(subtree);
						}
						finally
						{
							subtree.Close();
						}

						reader.ReadEndElement();

						Add(filter);
					}
				}
				else
				{
					reader.Skip();
				}

				reader.MoveToContent();
			}

			reader.ReadEndElement();
		}

		public void WriteXml(XmlWriter writer)
		{
			_filters.ForEach(filter =>
			{
				filter.WriteXml(writer);
			});
		}

		#endregion

		#region Object

		public override bool Equals(object? obj)
		{
			if (!(obj is FilterDataCollection other))
			{
				return false;
			}

			// The items' ToString output decides equality, not their identity, and GetHashCode
			// hashes the same text.
			return ToString().Equals(other.ToString());
		}

		public override int GetHashCode() => ToString().GetHashCode();

		#endregion
	}
}
