/*
 * Edits the name and comment of an extended parameters storage. A builder made with only a
 * connection has no storage, while the other constructor wraps an existing one. Name and Comment
 * work on a clone of the storage's source, trim their input, store null as an empty string and
 * flag the builder as modified.
 */
using System;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Model.Structure.Builders
{
    public class ExtendedParametersStorageBuilder
    {
	    private readonly ServerConnection _connection;

	    private SelroLia.DOCs.Data.ExtendedParametersStorage _data;

        public ExtendedParametersStorageBuilder(ServerConnection connection)
        {
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }

        public ExtendedParametersStorageBuilder(ServerConnection connection, ExtendedParametersStorage valuesStorage)
        {
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
            ValuesStorage = valuesStorage ?? throw new ArgumentNullException(nameof(valuesStorage));
        }

        public ExtendedParametersStorage ValuesStorage { get; private set; }

	    /// <summary>
	    /// A builder made without a storage counts as new.
	    /// </summary>
	    public bool IsAdded => ValuesStorage == null;

	    public bool IsModified { get; set; }

	    public string Name
	    {
		    get => Data.Name;
		    set
		    {
			    // The comparison is against the edited copy, so setting back the original value
			    // restores it, though the modified flag stays set.
			    if (string.Compare(Data.Name, value) != 0)
			    {
				    Data.Name = value == null ? string.Empty : value.Trim();
				    IsModified = true;
			    }
		    }
	    }

	    public string Comment
	    {
		    get => Data.Comment;
		    set
		    {
			    // The comparison uses the raw value, so " Note" against a stored "Note" counts as
			    // a change: the trimmed "Note" is stored again and the modified flag is set.
			    if (string.Compare(Data.Comment, value) != 0)
			    {
				    Data.Comment = value == null ? string.Empty : value.Trim();
				    IsModified = true;
			    }
            }
	    }

	    /// <summary>
	    /// Cloned on first access, so edits change the clone rather than the storage's source
	    /// object. With no storage this throws, so Name and Comment fail on a new builder.
	    /// </summary>
	    private SelroLia.DOCs.Data.ExtendedParametersStorage Data
	    {
		    get
		    {
			    if (_data == null)
			    {
				    if(ValuesStorage == null)
						throw new InvalidOperationException();

				    _data = (SelroLia.DOCs.Data.ExtendedParametersStorage) ValuesStorage.Source.Clone();
			    }

			    return _data;
		    }
	    }
    }
}
