/*
 * Describes three kinds of layout item, each tagged in XML by a control element whose Type
 * attribute names its kind, with their own settings carried as child elements on top of the
 * ItemDescription base. GetXmlElementInstance supplies that tagged element. FillXmlElement adds
 * the base content first and then the subclass children. ReadXmlElement lets the base read first,
 * then scans the children by local name. CopyFrom always copies the base state, then copies
 * subclass properties only when the source is of the same type.
 */
namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
	using System;
	using System.Xml.Linq;

	public class VariableDescription : ItemDescription
	{
		public const string VariableString = "Variable";
		public const string FormatString = "Format";
		public const string EditFormatString = "EditFormat";
		public const string TypeNameString = "TypeName";
		public const string EditableString = "Editable";

		public const string UserControlString = "UserControl";
		public const string XmlUserControlString = "XMLUserControl";
		public const string SupportValueChangedEventString = "SupportValueChangedEvent";

		/// <summary>
		/// Editable starts true, so XML with no Editable child, or with an unparsable one, yields
		/// an editable item.
		/// </summary>
		public VariableDescription() : base()
		{
			this.Editable = true;
		}

		public string UserControl { get; set; }

		public bool Editable { get; set; }

		public string VariableName { get; set; }

		public string Format { get; set; }

		public string EditFormat { get; set; }

		public bool SupportValueChangedEvent { get; set; }

        #region Serialization

        protected override XElement GetXmlElementInstance()
        {
            return new XElement(ControlString, new XAttribute(TypeString, VariableString));
        }

        /// <summary>
        /// Every property is written, even when null: a null string gives an empty element, which
        /// reads back as an empty string rather than null. Booleans are written as "True" or
        /// "False", which bool.TryParse accepts on reading.
        /// </summary>
        protected override void FillXmlElement(XElement element)
		{
			base.FillXmlElement(element);

			element.Add(new XElement(VariableDescription.VariableString, this.VariableName));
			element.Add(new XElement(VariableDescription.FormatString, this.Format));
			element.Add(new XElement(VariableDescription.EditFormatString, this.EditFormat));
			element.Add(new XElement(VariableDescription.EditableString, this.Editable));
			element.Add(new XElement(VariableDescription.UserControlString, this.UserControl));
			element.Add(new XElement(VariableDescription.SupportValueChangedEventString, this.SupportValueChangedEvent));
		}

		protected internal override void ReadXmlElement(XElement element)
		{
			if (element == null)
			{
				return;
			}

			base.ReadXmlElement(element);

			// Matching uses only the local name, so namespaces are ignored. Unknown children are
			// skipped, and when a name repeats, the last element wins.
			foreach (XElement subElement in element.Elements())
			{
				switch (subElement.Name.LocalName)
				{
					case VariableDescription.VariableString:
						this.VariableName = subElement.Value;
						break;

					case VariableDescription.EditableString:
						bool editable;
						// On a value that does not parse, the current Editable value (true on a
						// fresh instance) is kept instead of being set to false.
						if (!bool.TryParse(subElement.Value, out editable))
						{
							break;
						}
						this.Editable = editable;
						break;

					case VariableDescription.FormatString:
						this.Format = subElement.Value;
						break;

					case VariableDescription.EditFormatString:
						this.EditFormat = subElement.Value;
						break;

					case VariableDescription.UserControlString:
						this.UserControl = subElement.Value;
						break;

					case VariableDescription.SupportValueChangedEventString:
						bool supportValueChangedEvent;
						// As with Editable, an unparsable value keeps the current setting, which
						// is false on a fresh instance.
						if (bool.TryParse(subElement.Value, out supportValueChangedEvent))
						{
							this.SupportValueChangedEvent = supportValueChangedEvent;
						}
						break;
				}
			}
		}
		#endregion

		/// <summary>
		/// The base copy runs for any source type. The six variable properties move only from
		/// another VariableDescription; any other source leaves them unchanged.
		/// </summary>
		public override void CopyFrom(Description description)
		{
			base.CopyFrom(description);

			VariableDescription variableDescription = description as VariableDescription;
			if (variableDescription == null)
			{
				return;
			}

			this.UserControl = variableDescription.UserControl;
			this.Editable = variableDescription.Editable;
			this.VariableName = variableDescription.VariableName;
			this.SupportValueChangedEvent = variableDescription.SupportValueChangedEvent;
			this.Format = variableDescription.Format;
			this.EditFormat = variableDescription.EditFormat;
		}
	}

	public class WebBrowserDescription : ItemDescription
	{
		internal const string WebBrowserTypeString = "WebBrowser";
		private const string AddressString = "Address";

		public string Address { get; set; }

        #region Serialization
        protected override XElement GetXmlElementInstance()
        {
            return new XElement(ControlString, new XAttribute(TypeString, WebBrowserTypeString));
        }

        protected override void FillXmlElement(XElement element)
		{
			base.FillXmlElement(element);

			// A null or empty Address writes no child, so reading that XML back leaves Address
			// untouched: null on a new instance.
			if (!string.IsNullOrEmpty(this.Address))
			{
				element.Add(new XElement(AddressString, this.Address));
			}
		}

		protected internal override void ReadXmlElement(XElement element)
		{
			if (element == null)
			{
				return;
			}

			base.ReadXmlElement(element);

			foreach (XElement subElement in element.Elements())
			{
				// Any other child name is ignored here. If several Address children appear, the
				// last one is kept.
				if (subElement.Name.LocalName == AddressString)
				{
					this.Address = subElement.Value;
				}
			}
		}
        #endregion

		public override void CopyFrom(Description description)
		{
			base.CopyFrom(description);

			WebBrowserDescription webDescription = description as WebBrowserDescription;
			if (webDescription == null)
			{
				return;
			}

			this.Address = webDescription.Address;
		}
	}

	/// <summary>
	/// Класс описывает элемент настраиваемой формы Windows с типом "WorkflowProgress".
	/// </summary>
	public class WorkflowProgressDescription : ItemDescription
	{
		/// <summary>
		/// This class's serialization only sets the element's Type. The two GUIDs below are moved
		/// between instances by CopyFrom alone.
		/// </summary>
		internal const string WorkflowProgressTypeString = "WorkflowProgress";

		public Guid ReferenceGuid { get; set; }

		public Guid ReferenceObjectGuid { get; set; }

        #region Serialization
        protected override XElement GetXmlElementInstance()
        {
            return new XElement(ControlString, new XAttribute(TypeString, WorkflowProgressTypeString));
        }
        #endregion

        /// <summary>
        /// Both GUIDs are copied only from another WorkflowProgressDescription. With any other
        /// source only the base state changes, and Guid.Empty defaults stay as they are.
        /// </summary>
        public override void CopyFrom(Description description)
        {
            base.CopyFrom(description);

            WorkflowProgressDescription progress = description as WorkflowProgressDescription;
            if (progress == null)
            {
                return;
            }

            this.ReferenceGuid = progress.ReferenceGuid;
            this.ReferenceObjectGuid = progress.ReferenceObjectGuid;
        }
    }
}
