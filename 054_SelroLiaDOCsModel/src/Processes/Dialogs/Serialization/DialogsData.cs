/*
 * Holds dialog records and object-dialog usage links tied to a server connection, and converts
 * them to and from XML. WriteXml emits optional Dialogs and DialogUsing elements; ReadXml reads
 * them back in that order and builds the usage collection from the dialogs it has just read, so
 * Dialogs must come first. Clone copies both collections into a new instance that shares the
 * connection.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using SelroLia.DOCs.Model.Processes.Objects;

namespace SelroLia.DOCs.Model.Processes.Dialogs.Serialization
{
	[Serializable]
	public class DialogsData : IXmlSerializable
	{
		public DialogsData()
		{
		}

		public DialogsData(ServerConnection connection)
		{
			Connection = connection ?? throw new ArgumentNullException(nameof(connection));
		}

		/// <summary>
		/// Not written to XML, so an instance made through the parameterless constructor has no
		/// connection.
		/// </summary>
		[XmlIgnore]
		public ServerConnection Connection { get; }

		public DialogDataCollection Dialogs { get; set; }

		public ObjectDialogUsingCollection DialogUsing { get; set; }

		public DialogsData Clone()
		{
			var data = new DialogsData(Connection);

			if (Dialogs != null)
			{
				// A new list, so adding or removing dialogs in the clone does not change this
				// instance's list.
				data.Dialogs = new DialogDataCollection();

				foreach (var dialog in Dialogs)
				{
					data.Dialogs.Add(dialog);
				}
			}

			if (DialogUsing != null)
				data.DialogUsing = new ObjectDialogUsingCollection(DialogUsing);

			return data;
		}

		#region IXmlSerializable Members

		XmlSchema IXmlSerializable.GetSchema()
		{
			return null;
		}

		void IXmlSerializable.ReadXml(XmlReader reader)
		{
			// An empty wrapper element is consumed and leaves both collections null.
			if (reader.IsEmptyElement)
			{
				reader.ReadStartElement();
				return;
			}

			reader.ReadStartElement();

			if (reader.Name == "Dialogs")
			{
				try
				{
					Dialogs = new DialogDataCollection(Connection);

					if (!reader.IsEmptyElement)
					{
						var subtree = reader.ReadSubtree();
						try
						{
							// Moves the subtree onto the child's start element before the
							// collection reads it.
							if (subtree?.Read() == true)
								((IXmlSerializable)Dialogs).ReadXml(subtree);
						}
						finally
						{
							subtree.Close();
						}

						// Once the subtree is closed, the reader sits on the Dialogs end tag,
						// which this consumes.
						reader.ReadEndElement();
					}
					else
					{
						reader.ReadStartElement();
					}
				}
				catch
				{
					// A failed read leaves Dialogs null instead of throwing.
					Dialogs = null;
				}
			}

			if (reader.Name == "DialogUsing")
			{
				try
				{
					// Built on the dialogs read above, which may be null if that element was
					// missing or failed.
					DialogUsing = new ObjectDialogUsingCollection(Dialogs);

					if (!reader.IsEmptyElement)
					{
						var subtree = reader.ReadSubtree();
						try
						{
							if (subtree?.Read() == true)
								((IXmlSerializable)DialogUsing).ReadXml(subtree);
						}
						finally
						{
							subtree.Close();
						}

						reader.ReadEndElement();
					}
					else
					{
						reader.ReadStartElement();
					}
				}
				catch
				{
					DialogUsing = null;
				}
			}

			reader.ReadEndElement();
		}

		void IXmlSerializable.WriteXml(XmlWriter writer)
		{
			if (Dialogs != null)
			{
				writer.WriteStartElement("Dialogs");
				((IXmlSerializable)Dialogs).WriteXml(writer);
				writer.WriteEndElement();
			}

			if (DialogUsing != null)
			{
				writer.WriteStartElement("DialogUsing");
				((IXmlSerializable)DialogUsing).WriteXml(writer);
				writer.WriteEndElement();
			}
		}

		#endregion
	}
}
