/*
 * Holds a filter as its serialized XML and builds the Filter object from it only when asked. The
 * Filter getter deserializes FilterXml against the stored connection on first read and caches the
 * result in _filter. SetFilter validates and serializes an incoming filter, and replaces both the
 * XML and the cached object only when the XML text changes.
 */
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Internal.Search
{
	internal struct FilterField
	{
		#region Constructors

		public FilterField(ServerConnection connection, string filterXml)
		{
			_connection = connection;
			_filter = null;
			FilterXml = filterXml;
		}

		#endregion

		#region Public properties

		public Filter Filter
		{
			get
			{
				if (_filter == null && !string.IsNullOrEmpty(FilterXml))
				{
					_filter = Filter.Deserialize(FilterXml, _connection);
				}

				return _filter;
			}
		}

		public string FilterXml
		{
			get;
			private set;
		}

		#endregion

		#region Public methods

		public Filter GetFilterCopy()
		{
			return Filter?.Clone();
		}

		/// <summary>
		/// Serializes with the requested mode and restores the filter's own mode in finally, even
		/// if Serialize throws. It returns true only when the new XML differs, so an equal filter
		/// leaves the cache untouched.
		/// </summary>
		public bool SetFilter(Filter filter, ObjectSerializationMode mode)
		{
			string xml = null;

			if (filter != null)
			{
				filter.Validate(new MacroContext(filter.MasterGroup));

				var originalMode = filter.SerializationMode;

				try
				{
					filter.SerializationMode = mode;
					xml = filter.Serialize();
				}
				finally
				{
					filter.SerializationMode = originalMode;
				}
			}
			else
			{
				// Фильтр пустой, но не может быть нулевым. Нас устроит пустая строка.
				xml = string.Empty;
			}

			if (FilterXml != xml)
			{
				_filter = filter?.Clone();
				FilterXml = xml;
				return true;
			}

			return false;
		}

		#endregion

		#region Private fields

		private readonly ServerConnection _connection;
		private Filter _filter;

		#endregion
	}
}
