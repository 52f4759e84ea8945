/*
 * Implements a filter term that tests one column of a DataRow. It holds the column either as a
 * resolved BomColumn or as a pending Guid string. The pending id is resolved lazily against the
 * owning filter's BomGroup columns. At that moment the stored value, which XML reading leaves as
 * strings, is converted to the column's data type with the invariant culture. ReadXml and WriteXml
 * round-trip the column id and the operand as a Value attribute or a Values list. The replace and
 * remove methods let callers rebind or drop the column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Search;
using SelroLia.Reporting.Bom.Resources;

namespace SelroLia.Reporting.Bom
{
	public class ReportParameterTerm : Term
	{
		private BomColumn _column;

		private string _columnId;
		private object _value;

		public ReportParameterTerm()
		{
		}

		public ReportParameterTerm(BomColumn bomColumn) : this()
		{
			Column = bomColumn;
		}

		public ReportParameterTerm(ReportParameterTerm source, TermGroup owner) : base(source, owner)
		{
			_value = source._value;
			_column = source._column;
			_columnId = source._columnId;
		}

		public BomGroupFilter.BomFilter Filter => Owner?.Filter as BomGroupFilter.BomFilter;

		public BomColumn Column
		{
			get
			{
				UpdateColumnById();
				return _column;
			}
			set
			{
				_column = value;
				_columnId = null;
			}
		}

		private void UpdateColumnById()
		{
			// Resolution needs both a pending id and a known group. If no column matches, the id
			// is kept so a later call can retry.
			if (_column == null && !string.IsNullOrEmpty(_columnId) && Filter?.BomGroup != null)
			{
				_column = Filter.BomGroup.Columns.FirstOrDefault(c => string.Compare(c.Guid, _columnId) == 0);

				if (_column == null)
				{
					return;
				}

				// Clearing the id marks the term as resolved, so the conversion below runs only
				// once per resolution.
				_columnId = null;

				if (_value == null || Operator == null || !Operator.SupportsSecondOperand) 
					return;
					
				if (Operator.RequireValueList)
				{
					if (_value is List<object> values)
					{
						for (var i = 0; i < values.Count; i++)
						{
							values[i] = values[i] == null ? null : Convert.ChangeType(values[i], _column.DataType, CultureInfo.InvariantCulture);
						}
					}
					else
					{
						// When the operator needs a list but the value is not a List<object>, the
						// value is dropped instead of converted.
						_value = null;
					}
				}
				else
				{
					_value = Convert.ChangeType(_value, Column.DataType, CultureInfo.InvariantCulture);
				}
			}
		}

		internal bool UsingColumn(string columnId)
		{
			if (string.IsNullOrEmpty(_columnId))
			{
				return Column != null && string.Compare(columnId, Column.Guid) == 0;
			}

			return string.Compare(columnId, _columnId) == 0;
		}

		public override string ParameterName => Column == null ? string.Empty : Column.Name;

		protected override bool ValidateParameter()
		{
			//обработка без колонки производится в IsValid
			//варнинги об этом не выводятся, ошибки производятся при попытке сравнить без колонки
			return true;
		}

		protected override object GetValue()
		{
			UpdateColumnById();
			return _value;
		}

		protected override void SetValue(object value)
		{
			// Resolving first means any pending conversion applies to the old value, so the new
			// value is never converted afterwards.
			UpdateColumnById();
			_value = value;
		}

		public override TermGroupItem Clone(TermGroup owner)
		{
			return new ReportParameterTerm(this, owner);
		}

		internal void ReplaceColumn(string newColumnId)
		{
			_column = null;
			_columnId = newColumnId;
		}

		protected override void ReadXml(XmlReader reader)
		{
			base.ReadXml(reader);

			_column = null;
			_value = null;
			_columnId = reader.GetAttribute("Column");

			if (Operator != null && Operator.SupportsSecondOperand && !Operator.RequireValueList)
			{
				_value = reader.GetAttribute("Value");
			}

			// This is read before ReadStartElement, which moves the reader past the start tag. The
			// flag decides whether child elements and an end tag follow.
			bool isEmpty = reader.IsEmptyElement;

			reader.ReadStartElement();

			if (!isEmpty && Operator != null && Operator.SupportsSecondOperand && Operator.RequireValueList)
			{
				bool isEmpty1 = reader.IsEmptyElement;

				reader.ReadStartElement("Values");

				if (!isEmpty1)
				{
					List<object> values = new List<object>();

					// Each child is either a Null element, which gives a null entry, or an element
					// whose text is kept as a string until the column is resolved.
					while (reader.IsStartElement())
					{
						if (reader.IsStartElement("Null"))
						{
							values.Add(null);
							reader.ReadStartElement();
						}
						else
						{
							values.Add(reader.ReadElementContentAsString());
						}
					}

					reader.ReadEndElement();
					_value = values;
				}
			}

			if (!isEmpty)
			{
				reader.ReadEndElement();
			}

			if (Filter.BomGroup != null)
			{
				UpdateColumnById();
			}
		}

		protected override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);

			// A pending id is written as it stands, so an unresolved term keeps its column through
			// a save and reload.
			if (_column == null)
			{
				if (!string.IsNullOrEmpty(_columnId))
				{
					writer.WriteAttributeString("Column", _columnId);
				}
			}
			else
			{
				writer.WriteAttributeString("Column", _column.Guid);
			}

			if (Operator != null && Operator.SupportsSecondOperand)
			{
				if (Operator.RequireValueList)
				{
					if (_value is System.Collections.IEnumerable values)
					{
						writer.WriteStartElement("Values");
						foreach (var value in values)
						{
							if (value == null)
							{
								writer.WriteStartElement("Null");
								writer.WriteEndElement();
							}
							else
							{
								writer.WriteElementString("Value", Convert.ToString(value, CultureInfo.InvariantCulture));
							}
						}
						writer.WriteEndElement();
					}
				}
				else
				{
					// A null single operand is written as an empty string attribute.
					writer.WriteAttributeString("Value", _value == null ? string.Empty : Convert.ToString(_value, System.Globalization.CultureInfo.InvariantCulture));
				}
			}
		}

		protected override bool IsValid(MacroContext formulaContext, bool throwOnError)
		{
			if (!base.IsValid(formulaContext, throwOnError))
			{
				return false;
			}

			if (Column == null)
			{
				if (throwOnError)
				{
					throw new InvalidOperationException(string.Format(Texts.FilterTermWithoutColumnError, Filter.BomGroup));
				}

				return false;
			}

			return true;
		}

		protected override bool MatchCore(object obj, MacroContext formulaContext = null)
		{
			// Any object other than a DataRow never matches.
			if (!(obj is DataRow dataRow))
				 return false;

			var columnName = DataSetBomGenerator.GeneratorHelper.GetBomColumnName(Column, false);
			return Operator.Compare(dataRow.GetValue(columnName), Value);
		}

		internal void ReplaceColumnId(string oldId, string newId)
		{
			// Matches against the id the term currently refers to, whether resolved or pending. On
			// a match, the term goes back to the pending state so the next access resolves the new
			// id.
			string columnId = _column == null ? _columnId : _column.Guid;

			if (string.Compare(oldId, columnId) == 0)
			{
				_column = null;
				_columnId = newId;
			}
		}

		internal void RemoveColumn(BomColumn column)
		{
			if (_column == null)
			{
				if (string.Compare(_columnId, column.Guid) == 0)
				{
					_columnId = null;
				}
			}
			else if (_column == column)
			{
				_column = null;
			}
		}
	}
}
