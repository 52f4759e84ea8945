/*
 * Describes a check box control together with an optional action: an event id, or a macro Guid and
 * method name. It is saved as a Control element typed CheckBox, and each property becomes a child
 * element named after the property itself. ReadXmlElement reads those elements back and CopyFrom
 * takes them from another CheckBoxDescription.
 */
using System;
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
	// -V3109
	public class CheckBoxDescription : ItemDescription
	{
		/// <summary>
		/// None is 0, and it is the value FillXmlElement leaves out. Macros and Event follow as 1
		/// and 2, which are the numbers written to XML.
		/// </summary>
		public enum ButtonActionType
		{
			None = 0,
			Macros,
			Event
		}

		public const string CheckBoxString = "CheckBox";

		public CheckBoxDescription()
		{ }

		public ButtonActionType ActionType { get; set; }

		public String EventID { get; set; }

		public Guid MacroID { get; set; }

		public String MacroMethod { get; set; }

		public String UserPropertyName { get; set; }

		protected override XElement GetXmlElementInstance()
		{
			return new XElement(ControlString, new XAttribute(TypeString, CheckBoxString));
		}

		protected override void FillXmlElement(XElement element)
		{
			base.FillXmlElement(element);

			// Strings are written whenever they are not null. An empty string still produces an
			// empty element, and that reads back as an empty string.
			if (UserPropertyName != null)
				element.Add(new XElement(nameof(UserPropertyName), UserPropertyName));
			// The enum is stored as its number, so Event is written as 2.
			if (ActionType != ButtonActionType.None)
				element.Add(new XElement(nameof(ActionType), (int)ActionType));
			if (EventID != null)
				element.Add(new XElement(nameof(EventID), EventID));
			if (MacroID != Guid.Empty)
				element.Add(new XElement(nameof(MacroID), MacroID));
			if (MacroMethod != null)
				element.Add(new XElement(nameof(MacroMethod), MacroMethod));
		}

		internal protected override void ReadXmlElement(XElement element)
		{
			base.ReadXmlElement(element);

			// A null element gives no iterations here.
			foreach (var subElement in element?.Elements() ?? Array.Empty<XElement>())
			{
				switch (subElement.Name.LocalName)
				{
					case nameof(UserPropertyName):
						UserPropertyName = subElement.Value;
						break;
					case nameof(ActionType):
						// The number is cast without a range check, so a value such as 7 becomes
						// an unnamed ButtonActionType.
						if (int.TryParse(subElement.Value, out var actionType))
							ActionType = (ButtonActionType)actionType;
						break;
					case nameof(EventID):
						EventID = subElement.Value;
						break;
					case nameof(MacroID):
						if (Guid.TryParse(subElement.Value, out var macroID))
							MacroID = macroID;
						break;
					case nameof(MacroMethod):
						MacroMethod = subElement.Value;
						break;
				}
			}
		}

		public override void CopyFrom(Description description)
		{
			base.CopyFrom(description);

			if (!(description is CheckBoxDescription checkBoxDescription))
				return;

			UserPropertyName = checkBoxDescription.UserPropertyName;
			ActionType = checkBoxDescription.ActionType;
			EventID = checkBoxDescription.EventID;
			MacroID = checkBoxDescription.MacroID;
			MacroMethod = checkBoxDescription.MacroMethod;
		}
	}
}
