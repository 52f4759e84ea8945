/*
 * Holds a procedure's dialog collection and its run dialog, and moves both to and from XML.
 * Reading rebuilds the collection from the reader and then reads the layout of the "RunDialog"
 * element. Writing emits them in the same order, so the read and write paths must stay in step.
 */
using System.Xml;
using System.Xml.Serialization;

using SelroLia.DOCs.Model.Processes.Dialogs;

namespace SelroLia.DOCs.Model.Processes.Objects
{
	internal sealed class ProcedureDialogsData : AdapterData
	{
		#region Fields

		private const string _runDialogString = "RunDialog";

		private DialogDataCollection _dialogs;

		#endregion

		public ProcedureDialogsData()
		{
			_dialogs = new DialogDataCollection();
			RunDialog = new DialogData(null);
		}

		public DialogDataCollection Dialogs
		{
			get => _dialogs;
			internal set
			{
				// A null assignment is ignored, so the getter keeps returning the last non-null
				// collection.
				if (value != null)
					_dialogs = value;
			}
		}

		public DialogData RunDialog
		{
			get;
			internal set;
		}

		protected override void ReadXmlCore(XmlReader reader)
		{
			_dialogs = new DialogDataCollection();
			((IXmlSerializable)Dialogs).ReadXml(reader);

			var xml = DataAdapterXmlHelper.Read(_runDialogString, reader);
			RunDialog = new DialogData(null, xml);
		}

		protected override void WriteXmlCore(XmlWriter writer)
		{
			((IXmlSerializable)_dialogs).WriteXml(writer);
			DataAdapterXmlHelper.Write(_runDialogString, writer, RunDialog.LayoutXml);
		}
	}
}
