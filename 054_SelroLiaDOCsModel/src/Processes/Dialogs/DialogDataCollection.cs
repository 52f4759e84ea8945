/*
 * Keeps an ordered list of DialogData, tracks whether the list or any dialog in it changed, and
 * reads and writes the list as XML. Add rejects repeated Guids. Public mutators raise a one-way
 * change flag unless IsDeserializing is set, and ReadXml sets it for its whole run. Only
 * SetChanged(false) clears the flag. When read, common dialogs are resolved by Guid through
 * Connection, so a collection that reads common entries needs the connection constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.References.ProcedureDialogs;

namespace SelroLia.DOCs.Model.Processes.Dialogs;

public class DialogDataCollection : IList<DialogData>, IXmlSerializable
{
	#region Fields
	private readonly List<DialogData> _dialogs = new List<DialogData>();
	private bool _isChanged;
	#endregion

	#region Constructors
	public DialogDataCollection()
	{}

	/// <summary>
	/// ReadXml resolves common dialogs through Connection; the parameterless constructor leaves it
	/// null.
	/// </summary>
	public DialogDataCollection(ServerConnection connection)
	{
		Connection = connection ?? throw new ArgumentNullException(nameof(connection));
	}
	#endregion

	#region Properties
    [XmlIgnore]
    public ServerConnection Connection { get; }
	#endregion

	#region Methods
	/// <summary>
	/// Items are added as the same instances, not copies, and Add drops repeated Guids. The flag
	/// those Add calls raise is cleared afterwards, so the copy starts with no change of its own.
	/// </summary>
	public DialogDataCollection(DialogDataCollection source)
	{
		foreach (var dialogData in source)
		{
			Add(dialogData);
		}

		_isChanged = false;

		Connection = source.Connection;
	}

    internal bool IsChanged
    {
        // Item flags are checked on every read, so an untouched list holding one edited dialog
        // still reports true.
        get => _isChanged || this.Any(o => o.IsChanged);

        // Assignments are ignored once the flag is true, so setting false never clears it;
        // SetChanged(false) resets the field directly.
        private set
        {
            if (_isChanged)
                return;

            _isChanged = value;
        }
    }
	
    internal bool IsDeserializing { get; set; }
	#endregion
    #region Indexers
    public DialogData this[Guid dialogGuid] => _dialogs.FirstOrDefault(o => o.Guid == dialogGuid);
    #endregion

	public DialogData this[int index]
	{
		get => _dialogs[index];
		set
		{
			_dialogs[index] = value;

            if (!IsDeserializing)
                IsChanged = true;
		}
	}

    public int Count => _dialogs.Count;

    public int IndexOf(DialogData dialog) => _dialogs.IndexOf(dialog);

    /// <summary>
    /// True raises only this collection's flag; false clears it and pushes SetChanged(false) down
    /// to every dialog.
    /// </summary>
    internal void SetChanged(bool value)
    {
        if (value)
        {
            IsChanged = true;
            return;
        }

        _isChanged = false;
        foreach (var item in this)
            item.SetChanged(value);
    }

    /// <summary>
    /// Stores the dialog as given, without the null and Guid checks that Add applies.
    /// </summary>
    public void Insert(int index, DialogData dialog)
	{
		_dialogs.Insert(index, dialog);

        if (!IsDeserializing)
            IsChanged = true;
	}

	public void RemoveAt(int index)
	{
		_dialogs.RemoveAt(index);

        if (!IsDeserializing)
            IsChanged = true;
	}

	/// <summary>
	/// Null dialogs and dialogs whose Guid is already present are ignored and do not raise the
	/// change flag.
	/// </summary>
	public void Add(DialogData dialog)
	{
		if (dialog == null || _dialogs.Any(d => d.Guid == dialog.Guid))
			return;

        _dialogs.Add(dialog);

        if (!IsDeserializing)
            IsChanged = true;
	}

	public void Clear()
	{
		_dialogs.Clear();

        if (!IsDeserializing)
            IsChanged = true;
	}

    public bool Remove(DialogData dialog)
    {
        bool result = _dialogs.Remove(dialog);

        if (result && !IsDeserializing)
            IsChanged = true;

        return result;
    }
    #region Serialization

	System.Xml.Schema.XmlSchema IXmlSerializable.GetSchema() => null;

	void IXmlSerializable.ReadXml(XmlReader reader)
	{
        ProcedureDialogsReference procedureDialogsReference = null;

        // Keeps the Clear and Add calls below from raising the change flag; the finally block
        // resets it even when reading throws.
        IsDeserializing = true;
        try
        {
            var isEmptyElement = reader.IsEmptyElement;

            reader.ReadStartElement();
            // An empty wrapper returns before Clear, so the current dialogs stay as they are.
            if (isEmptyElement)
                return;

            Clear();
            if (reader.Name == "Dialogs")
            {
                var isEmptyParent = reader.IsEmptyElement;
                reader.ReadStartElement();
                if (!isEmptyParent)
                {
                    while (reader.Name == "DialogData")
                    {
                        string guidString = reader.GetAttribute("Guid");
                        string name = reader.GetAttribute("Name");
                        bool isCommon = reader.GetBoolAttribute("Common", false);
                        string formulaVisible = reader.GetAttribute("FormulaVisible");
                        var layoutXml = string.Empty;
                        if (reader.IsEmptyElement)
                        {
                            reader.ReadStartElement();
                        }
                        else
                        {
                            layoutXml = reader.ReadInnerXml();
                        }

                        // Entries with an unparsable Guid or an empty Name are read past but not
                        // added.
                        if (Guid.TryParse(guidString, out var guid) && !string.IsNullOrEmpty(name))
                        {
                            if (isCommon)
                            {
                                // Created once per read, on the first common entry, and reused for
                                // the rest.
                                if (procedureDialogsReference == null)
                                    procedureDialogsReference = (ProcedureDialogsReference)Connection.ReferenceCatalog.Find(SystemParameterGroups.ProcedureDialogs).CreateReference();
                                
                                var procedureDiaogReferenceObject = procedureDialogsReference.Find(guid);
                                // A common dialog missing from the reference is dropped, and the
                                // stored layout is not used for common entries.
                                if (procedureDiaogReferenceObject != null)
                                {
                                    Add(new CommonDialogData(this, procedureDiaogReferenceObject, formulaVisible, false));
                                }
                            }
                            else
                            {
                                Add(new DialogData(this, guid, name, formulaVisible, layoutXml));
                            }
                        }
                    }

                    reader.ReadEndElement();
                }
            }

            reader.ReadEndElement();
        }
        finally
        {
            IsDeserializing = false;
        }
	}

	void IXmlSerializable.WriteXml(XmlWriter writer)
	{
        // Nothing is written for an empty collection; ReadXml treats a wrapper without a Dialogs
        // element as holding no dialogs.
        if (Count == 0)
            return;

        writer.WriteStartElement("Dialogs");

        foreach (var dialogData in this)
		{
			writer.WriteStartElement("DialogData");

			writer.WriteAttributeString("Guid", dialogData.Guid.ToString());
			// Name is written for common dialogs too, because ReadXml drops any entry with an
			// empty Name.
			writer.WriteAttributeString("Name", dialogData.Name);
            writer.WriteAttribute("Common", dialogData is CommonDialogData, false);
            if (!string.IsNullOrWhiteSpace(dialogData.FormulaVisible))
                writer.WriteAttributeString("FormulaVisible", dialogData.FormulaVisible);

            // Layout that parses as XML is embedded as its root element, which ReadXml gets back
            // as markup through ReadInnerXml. Layout that fails to parse is written as escaped
            // text, so the output stays well-formed.
            if (!string.IsNullOrEmpty(dialogData.LayoutXml))
            {
                try
                {
                    var layoutDocument = new System.Xml.XmlDocument();
                    layoutDocument.LoadXml(dialogData.LayoutXml);
                    layoutDocument.DocumentElement.WriteTo(writer);
                }
                catch (XmlException)
                {
                    writer.WriteString(dialogData.LayoutXml);
                }
            }

            writer.WriteEndElement();
		}

		writer.WriteEndElement();
	}
    #endregion
	#region IList<DialogData>
	/// <summary>
	/// Explicit members forward to the public ones, so change tracking and Add's checks also apply
	/// through IList and ICollection; Contains and CopyTo use the list directly.
	/// </summary>
	void IList<DialogData>.Insert(int index, DialogData dialog) => Insert(index, dialog);

	void IList<DialogData>.RemoveAt(int index) => RemoveAt(index);

	DialogData IList<DialogData>.this[int index]
	{
		get => this[index];
		set => this[index] = value;
	}
	#endregion

	#region ICollection<DialogData>
	void ICollection<DialogData>.Add(DialogData item) => Add(item);

	void ICollection<DialogData>.Clear() => Clear();

	bool ICollection<DialogData>.Contains(DialogData item) => _dialogs.Contains(item);

	void ICollection<DialogData>.CopyTo(DialogData[] array, int arrayIndex) => _dialogs.CopyTo(array, arrayIndex);

	bool ICollection<DialogData>.IsReadOnly => ((ICollection<DialogData>)_dialogs).IsReadOnly;

	bool ICollection<DialogData>.Remove(DialogData item) => Remove(item);
	#endregion

	#region IEnumerable<DialogData>
	IEnumerator<DialogData> IEnumerable<DialogData>.GetEnumerator() => _dialogs.GetEnumerator();

	IEnumerator IEnumerable.GetEnumerator() => _dialogs.GetEnumerator();
	#endregion
}
