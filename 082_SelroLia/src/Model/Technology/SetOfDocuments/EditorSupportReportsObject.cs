/*
 * Wraps one editor table row, exposing its "Object", "File" and "Order" columns as typed
 * properties and one nullable bool column per report name. The report indexer goes through the
 * editor, while SetValueForReport and GetValueForReport touch the row directly. Equality and
 * hashing follow the wrapped row, so wrappers over one row compare equal.
 */
using System;
using System.Data;
using SelroLia.Model.Technology.Common.Interfaces;
namespace SelroLia.Model.Technology.SetOfDocuments
{
	internal class EditorSupportReportsObject : IEditorSupportReportsObject
	{
		private readonly ReportKitEditor _editor;

		public EditorSupportReportsObject(ReportKitEditor editor, DataRow row)
		{
			Row = row;
			_editor = editor;
		}

		public DataRow Row { get; }

		public ISupportReports TechnologicalObject
		{
			get => Row["Object"] as ISupportReports;
			set => Row["Object"] = value;
		}

		public IFileObject File
		{
			get => Row["File"] as IFileObject;
			set => Row["File"] = value;
		}

		public int Order
		{
			// The unboxing cast throws if the cell holds DBNull or a non-int value.
			get => (int)Row["Order"];
			set => Row["Order"] = value;
		}

		public bool? this[IReport report]
		{
			get => _editor.GetValue(this, report);
			set => _editor.SetValue(this, report, value);
		}

		public string GetText()
		{
			return TechnologicalObject.ToString();
		}

		public void SetValueForReport(string reportName, bool? value)
		{
			// Null is stored as DBNull, since a DataRow cell cannot hold a plain null.
			Row[reportName] = value.HasValue ? (object)value.Value : DBNull.Value;
		}

		public bool? GetValueForReport(string reportName)
		{
			// A DBNull cell reads back as null through the as-cast.
			return Row[reportName] as bool?;
		}

		protected bool Equals(EditorSupportReportsObject other)
		{
			return Equals(Row, other.Row);
		}

		public override bool Equals(object obj)
		{
			if (obj is null)
				return false;

			if (ReferenceEquals(this, obj))
				return true;

			if (obj.GetType() != GetType())
				return false;

			return Equals((EditorSupportReportsObject)obj);
		}

		public override int GetHashCode()
		{
			return Row == null ? 0 : Row.GetHashCode();
		}
	}
}
