/*
 * A button entry in a dialog layout that keeps its settings in properties and turns them into XML
 * and back. FillXmlElement writes them as child elements under the element built by
 * GetXmlElementInstance, and ReadXmlElement reads those children back by element name. Both call
 * the base class first, so the base part of the element comes before the button part. CopyFrom
 * copies every button setting from another ButtonDescription after the base copy. The Image and
 * ImageSource setters share the two backing fields and clear each other, so a button holds its
 * picture either as an Image object or as raw bytes.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Xml.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
	public class ButtonDescription : ItemDescription
	{
		/// <summary>
		/// ButtonString is the value of the type attribute on the root element. Every other
		/// constant names a child element that both FillXmlElement and ReadXmlElement use, so
		/// renaming one changes the stored format and older XML would no longer be read into that
		/// property.
		/// </summary>
		public const string ButtonString = "Button";
		public const string AlwaysEnableString = "AlwaysEnable";
		public const string ImageString = "Image";
		public const string ImageSourceString = "ImageSource";
		public const string ImageLocationString = "ImageLocation";
		public const string ActionTypeString = "ActionType";
		public const string PropertyWindowOpenTypeString = "PropertyWindowOpenType";
		public const string CommandTypeNameString = "CommandTypeName";
		public const string UseCommandIconString = "UseCommandIcon";
		public const string UseCommandTextString = "UseCommandText";
		public const string SetCurrentObjectToCommandString = "SetCurrentObjectToCommand";
		public const string WorkingPageGuidString = "WorkingPageGuid";
		public const string ControlTypeDesignerIntString = "ControlTypeDesignerInt";
		public const string EventIDString = "EventID";
		public const string MacroIDString = "MacroID";
		public const string ReferenceControlNameString = "ReferenceControlName";
		public const string MacroMethodString = "MacroMethod";
		public const string ReferenceFilterGuidString = "ReferenceFilterGuid";
		public const string ReferenceGuidString = "ReferenceGuid";
		public const string MailFolderGuidString = "MailFolderGuid";
		public const string MailAccountGuidString = "MailAccountGuid";
		public const string ReferenceObjectGuidString = "ReferenceObjectGuid";
		public const string ReferenceClassObjectGuidString = "ReferenceClassObjectGuid";
		public const string ReferencePrototypeObjectGuidString = "ReferencePrototypeObjectGuid";
		public const string CatalogObjectGuidString = "CatalogObjectGuid";
		public const string CatalogFolderObjectGuidString = "CatalogFolderObjectGuid";
		public const string SettingsViewGuidString = "SettingsViewGuid";
		public const string KnowledgeBaseObjectGuidString = "KnowledgeBaseObjectGuid";
		/// <summary>
		/// Despite its name, this element stores and restores the KnowledgeHideResultView property
		/// in both directions.
		/// </summary>
		public const string KnowledgeShowResultViewString = "KnowledgeShowResultView";
		public const string KnowledgeActionString = "KnowledgeAction";
		public const string KnowledgeActionMacrosGuidString = "KnowledgeActionMacrosGuid";
		public const string KnowledgeActionMacroMethodString = "KnowledgeActionMacroMethod";
		public const string KnowledgeActionLinkPathString = "KnowledgeActionLinkPath";
		public const string KnowledgeSourceMacroGuidString = "KnowledgeSourceMacroGuid";
		public const string KnowledgeSourceMacroMethodString = "KnowledgeSourceMacroMethod";
		public const string ButtonTextVisibleString = "ButtonTextVisible";

		/// <summary>
		/// Only the two setters below change these fields. Both start null, and after any
		/// assignment at most one of them holds a picture.
		/// </summary>
		private Image _image;
		private byte[] _imageSource;

		public ButtonDescription()
		{
		}

		public bool AlwaysEnable { get; set; }
		public Image Image
		{
			get { return _image; }
			set
			{
				// Compares references, so assigning the same Image object again keeps the current
				// byte source. Any other value, null included, replaces the image and drops the
				// bytes.
				if (_image == value) return;
				_image = value;
				_imageSource = null;
			}
		}

		public byte[] ImageSource
		{
			get { return _imageSource; }
			set
			{
				// When IsNullOrEmpty holds for both the old and new bytes, the assignment is
				// ignored and a current Image survives. For example, assigning null or an empty
				// array while only Image is set leaves Image in place. Assigning an empty array
				// while bytes are stored clears Image and keeps the empty array.
				if (_imageSource.IsNullOrEmpty() && value.IsNullOrEmpty()) return;
				_imageSource = value;
				_image = null;
			}
		}

		public int ImageLocation { get; set; }
		public int ActionType { get; set; }
		public int PropertyWindowOpenType { get; set; }
		public string CommandTypeName { get; set; }
		public bool UseCommandIcon { get; set; }
		public bool UseCommandText { get; set; }
		public bool SetCurrentObjectToCommand { get; set; }
		public Guid WorkingPageGuid { get; set; }
		public int ControlTypeDesignerInt { get; set; }
		public string EventID { get; set; }
		public Guid MacroID { get; set; }
		public string MacroMethod { get; set; }
		public Guid ReferenceFilterGuid { get; set; }
		public Guid ReferenceGuid { get; set; }
		public string ReferenceControlName { get; set; }
		public Guid MailFolderGuid { get; set; }
		public Guid MailAccountGuid { get; set; }
		public Guid ReferenceObjectGuid { get; set; }
		public Guid ReferenceClassObjectGuid { get; set; }
		public Guid ReferencePrototypeObjectGuid { get; set; }
		public Guid CatalogObjectGuid { get; set; }
		public Guid CatalogFolderObjectGuid { get; set; }
		public Guid SettingsViewGuid { get; set; }
		public Guid KnowledgeBaseObjectGuid { get; set; }
		/// <summary>
		/// Serialized under the KnowledgeShowResultView element name.
		/// </summary>
		public bool KnowledgeHideResultView { get; set; }
		public int KnowledgeAction { get; set; }
		public Guid KnowledgeActionMacrosGuid { get; set; }
		public string KnowledgeActionMacroMethod { get; set; }
		public Guid KnowledgeActionLinkPath { get; set; }
		public Guid KnowledgeSourceMacroGuid { get; set; }
		public string KnowledgeSourceMacroMethod { get; set; }
		public bool ButtonTextVisible { get; set; }

		protected override XElement GetXmlElementInstance()
		{
			// The root is a ControlString element whose TypeString attribute is "Button", which
			// marks the element as a button description.
			return new XElement(ControlString, new XAttribute(TypeString, ButtonString));
		}

		protected override void FillXmlElement(XElement element)
		{
			// Base content goes in first, so button children follow whatever the base class adds.
			base.FillXmlElement(element);

			// This check and the one after ImageSource together write AlwaysEnable in every case.
			// A false value is placed before Image and a true value after ImageSource, so only its
			// position among the children varies.
			if (!AlwaysEnable) element.Add(new XElement(AlwaysEnableString, AlwaysEnable));

			// The Image is encoded only on Windows, where System.Drawing images are supported.
			// Elsewhere an Image that is set is left out of the XML.
			if (Image != null && RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				// A null result from the conversion means no Image element is written at all, so
				// reading the XML later leaves Image unchanged.
				var imageSource = Image.ConvertImageToByteArray();
				if (imageSource != null) element.Add(new XElement(ImageString, Convert.ToBase64String(imageSource)));
			}

			// Because the setters keep at most one of Image and ImageSource, usually only one of
			// the two picture elements is written.
			if (!ImageSource.IsNullOrEmpty()) element.Add(new XElement(ImageSourceString, Convert.ToBase64String(ImageSource)));
			if (AlwaysEnable) element.Add(new XElement(AlwaysEnableString, AlwaysEnable));
			// From here on, a value equal to its default (0, Guid.Empty, false, or a null or empty
			// string) is left out. ReadXmlElement then finds no element for it and keeps whatever
			// value the property already has.
			if (ImageLocation != 0) element.Add(new XElement(ImageLocationString, ImageLocation));
			if (ActionType != 0) element.Add(new XElement(ActionTypeString, ActionType));
			if (PropertyWindowOpenType != 0) element.Add(new XElement(PropertyWindowOpenTypeString, PropertyWindowOpenType));
			if (!string.IsNullOrEmpty(CommandTypeName)) element.Add(new XElement(CommandTypeNameString, CommandTypeName));
			if (UseCommandIcon) element.Add(new XElement(UseCommandIconString, UseCommandIcon));
			if (UseCommandText) element.Add(new XElement(UseCommandTextString, UseCommandText));
			if (SetCurrentObjectToCommand) element.Add(new XElement(SetCurrentObjectToCommandString, SetCurrentObjectToCommand));
			if (WorkingPageGuid != Guid.Empty) element.Add(new XElement(WorkingPageGuidString, WorkingPageGuid));
			if (ControlTypeDesignerInt != 0) element.Add(new XElement(ControlTypeDesignerIntString, ControlTypeDesignerInt));
			if (!string.IsNullOrEmpty(EventID)) element.Add(new XElement(EventIDString, EventID));
			if (!string.IsNullOrEmpty(ReferenceControlName)) element.Add(new XElement(ReferenceControlNameString, ReferenceControlName));
			if (MacroID != Guid.Empty) element.Add(new XElement(MacroIDString, MacroID));
			if (!string.IsNullOrEmpty(MacroMethod)) element.Add(new XElement(MacroMethodString, MacroMethod));
			if (ReferenceFilterGuid != Guid.Empty) element.Add(new XElement(ReferenceFilterGuidString, ReferenceFilterGuid));
			if (ReferenceGuid != Guid.Empty) element.Add(new XElement(ReferenceGuidString, ReferenceGuid));

			if (MailFolderGuid != Guid.Empty) element.Add(new XElement(MailFolderGuidString, MailFolderGuid));
			if (MailAccountGuid != Guid.Empty) element.Add(new XElement(MailAccountGuidString, MailAccountGuid));
			if (ReferenceObjectGuid != Guid.Empty) element.Add(new XElement(ReferenceObjectGuidString, ReferenceObjectGuid));
			if (ReferenceClassObjectGuid != Guid.Empty) element.Add(new XElement(ReferenceClassObjectGuidString, ReferenceClassObjectGuid));
			if (ReferencePrototypeObjectGuid != Guid.Empty) element.Add(new XElement(ReferencePrototypeObjectGuidString, ReferencePrototypeObjectGuid));
			if (CatalogObjectGuid != Guid.Empty) element.Add(new XElement(CatalogObjectGuidString, CatalogObjectGuid));
			if (CatalogFolderObjectGuid != Guid.Empty) element.Add(new XElement(CatalogFolderObjectGuidString, CatalogFolderObjectGuid));
			if (SettingsViewGuid != Guid.Empty) element.Add(new XElement(SettingsViewGuidString, SettingsViewGuid));
			// KnowledgeBaseObjectGuid is the only property written unconditionally, so Guid.Empty
			// appears in the XML as all zeros and parses back to Guid.Empty.
			element.Add(new XElement(KnowledgeBaseObjectGuidString, KnowledgeBaseObjectGuid));
			// The element is written only when the flag is true. Reading a "false" value therefore
			// happens only for XML written by other means.
			if (KnowledgeHideResultView) element.Add(new XElement(KnowledgeShowResultViewString, KnowledgeHideResultView));
			if (KnowledgeAction != 0) element.Add(new XElement(KnowledgeActionString, KnowledgeAction));
			if (KnowledgeActionMacrosGuid != Guid.Empty) element.Add(new XElement(KnowledgeActionMacrosGuidString, KnowledgeActionMacrosGuid));
			if (!string.IsNullOrEmpty(KnowledgeActionMacroMethod)) element.Add(new XElement(KnowledgeActionMacroMethodString, KnowledgeActionMacroMethod));
			if (KnowledgeActionLinkPath != Guid.Empty) element.Add(new XElement(KnowledgeActionLinkPathString, KnowledgeActionLinkPath));
			if (KnowledgeSourceMacroGuid != Guid.Empty) element.Add(new XElement(KnowledgeSourceMacroGuidString, KnowledgeSourceMacroGuid));
			if (!string.IsNullOrEmpty(KnowledgeSourceMacroMethod)) element.Add(new XElement(KnowledgeSourceMacroMethodString, KnowledgeSourceMacroMethod));
			if (ButtonTextVisible) element.Add(new XElement(ButtonTextVisibleString, ButtonTextVisible));
		}

		internal protected override void ReadXmlElement(XElement element)
		{
			// The base class reads its own part first. Children the switch does not name are
			// ignored, so base elements and unknown elements pass through without effect.
			base.ReadXmlElement(element);

			// Children are handled in document order, so if a name appears twice the later element
			// wins. Properties with no matching element keep their current values, because nothing
			// here resets them first.
			foreach (var subElement in element.Elements())
			{
				switch (subElement.Name.LocalName)
				{
					case AlwaysEnableString:
						// XElement writes booleans as lowercase "true" or "false", and
						// bool.TryParse accepts them regardless of case. A value that fails to
						// parse skips this child and leaves the property as it was, which is how
						// every parsed case below behaves.
						if (!bool.TryParse(subElement.Value, out var alwaysEnable)) continue;
						AlwaysEnable = alwaysEnable;
						break;
					case ButtonTextVisibleString:
						if (!bool.TryParse(subElement.Value, out var buttonTextVisible)) continue;
						ButtonTextVisible = buttonTextVisible;
						break;
					case ImageString:
						// On other platforms the Image element is skipped, so a button read there
						// keeps its previous Image, or none.
						if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) continue;
						// Going through the setter clears any ImageSource read from an earlier
						// element. If both picture elements are present, the one that comes later
						// in the XML decides the result.
						Image = subElement.Value.ConvertFromString64();
						break;
					case ImageSourceString:
						// Unlike the other cases this is not a Try parse: invalid Base64 makes
						// Convert.FromBase64String throw a FormatException out of the whole read.
						// An empty element decodes to an empty array, which the setter ignores
						// when no bytes are stored yet.
						ImageSource = Convert.FromBase64String(subElement.Value);
						break;
					case ImageLocationString:
						if (!int.TryParse(subElement.Value, out var imageLocation)) continue;
						ImageLocation = imageLocation;
						break;
					case ActionTypeString:
						if (!int.TryParse(subElement.Value, out var actionType)) continue;
						ActionType = actionType;
						break;
					case PropertyWindowOpenTypeString:
						if (!int.TryParse(subElement.Value, out var propertyWindowOpenType)) continue;
						PropertyWindowOpenType = propertyWindowOpenType;
						break;
					case CommandTypeNameString:
						// String properties take the element text as is, and an empty element
						// gives an empty string.
						CommandTypeName = subElement.Value;
						break;
					case UseCommandIconString:
						if (!bool.TryParse(subElement.Value, out var useCommandIcon)) continue;
						UseCommandIcon = useCommandIcon;
						break;
					case UseCommandTextString:
						if (!bool.TryParse(subElement.Value, out var useCommandText)) continue;
						UseCommandText = useCommandText;
						break;
					case SetCurrentObjectToCommandString:
						if (!bool.TryParse(subElement.Value, out var setCurrentObjectToCommand)) continue;
						SetCurrentObjectToCommand = setCurrentObjectToCommand;
						break;
					case WorkingPageGuidString:
						// Guids are written in their default hyphenated form, which Guid.TryParse
						// reads back. Malformed text leaves the property unchanged.
						if (!Guid.TryParse(subElement.Value, out var workingPageGuid)) continue;
						WorkingPageGuid = workingPageGuid;
						break;
					case ControlTypeDesignerIntString:
						if (!int.TryParse(subElement.Value, out var controlTypeDesignerInt)) continue;
						ControlTypeDesignerInt = controlTypeDesignerInt;
						break;
					case EventIDString:
						EventID = subElement.Value;
						break;
					case ReferenceControlNameString:
						ReferenceControlName = subElement.Value;
						break;
					case MacroIDString:
						if (!Guid.TryParse(subElement.Value, out var macroID)) continue;
						MacroID = macroID;
						break;
					case MacroMethodString:
						MacroMethod = subElement.Value;
						break;
					case ReferenceFilterGuidString:
						if (!Guid.TryParse(subElement.Value, out var referenceFilterGuid)) continue;
						ReferenceFilterGuid = referenceFilterGuid;
						break;
					case ReferenceGuidString:
						if (!Guid.TryParse(subElement.Value, out var referenceGuid)) continue;
						ReferenceGuid = referenceGuid;
						break;
					case MailFolderGuidString:
						if (!Guid.TryParse(subElement.Value, out var mailFolderGuid)) continue;
						MailFolderGuid = mailFolderGuid;
						break;
					case MailAccountGuidString:
						if (!Guid.TryParse(subElement.Value, out var mailAccountGuid)) continue;
						MailAccountGuid = mailAccountGuid;
						break;
					case ReferenceObjectGuidString:
						if (!Guid.TryParse(subElement.Value, out var referenceObjectGuid)) continue;
						ReferenceObjectGuid = referenceObjectGuid;
						break;
					case ReferenceClassObjectGuidString:
						if (!Guid.TryParse(subElement.Value, out var referenceClassObjectGuid)) continue;
						ReferenceClassObjectGuid = referenceClassObjectGuid;
						break;
					case ReferencePrototypeObjectGuidString:
						if (!Guid.TryParse(subElement.Value, out var referencePrototypeObjectGuid)) continue;
						ReferencePrototypeObjectGuid = referencePrototypeObjectGuid;
						break;
					case CatalogObjectGuidString:
						if (!Guid.TryParse(subElement.Value, out var catalogObjectGuid)) continue;
						CatalogObjectGuid = catalogObjectGuid;
						break;
					case CatalogFolderObjectGuidString:
						if (!Guid.TryParse(subElement.Value, out var catalogFolderObjectGuid)) continue;
						CatalogFolderObjectGuid = catalogFolderObjectGuid;
						break;
					case SettingsViewGuidString:
						if (!Guid.TryParse(subElement.Value, out var settingsViewGuid)) continue;
						SettingsViewGuid = settingsViewGuid;
						break;
					case KnowledgeBaseObjectGuidString:
						if (!Guid.TryParse(subElement.Value, out var knowledgeBaseObjectGuid)) continue;
						KnowledgeBaseObjectGuid = knowledgeBaseObjectGuid;
						break;
					case KnowledgeShowResultViewString:
						if (!bool.TryParse(subElement.Value, out var knowledgeShowResultView)) continue;
						KnowledgeHideResultView = knowledgeShowResultView;
						break;
					case KnowledgeActionString:
						if (!int.TryParse(subElement.Value, out var knowledgeAction)) continue;
						KnowledgeAction = knowledgeAction;
						break;
					case KnowledgeActionMacrosGuidString:
						if (!Guid.TryParse(subElement.Value, out var knowledgeActionMacrosGuid)) continue;
						KnowledgeActionMacrosGuid = knowledgeActionMacrosGuid;
						break;
					case KnowledgeActionMacroMethodString:
						KnowledgeActionMacroMethod = subElement.Value;
						break;
					case KnowledgeActionLinkPathString:
						if (!Guid.TryParse(subElement.Value, out var knowledgeActionLinkPath)) continue;
						KnowledgeActionLinkPath = knowledgeActionLinkPath;
						break;
					case KnowledgeSourceMacroGuidString:
						if (!Guid.TryParse(subElement.Value, out var knowledgeSourceMacroGuidString)) continue;
						KnowledgeSourceMacroGuid = knowledgeSourceMacroGuidString;
						break;
					case KnowledgeSourceMacroMethodString:
						KnowledgeSourceMacroMethod = subElement.Value;
						break;
				}
			}
		}

		public override void CopyFrom(Description description)
		{
			base.CopyFrom(description);

			// If the source is not a ButtonDescription, only the base part is copied and the
			// button settings stay as they were.
			if (!(description is ButtonDescription button)) return;

			// Assignments copy references for Image and the ImageSource array, so both
			// descriptions then share the same image object or byte array.
			AlwaysEnable = button.AlwaysEnable;
			// ImageSource is assigned first. Assigning Image after it then leaves at most one of
			// the two set, through the setters.
			ImageSource = button.ImageSource;
			Image = button.Image;
			ImageLocation = button.ImageLocation;
			ActionType = button.ActionType;
			PropertyWindowOpenType = button.PropertyWindowOpenType;
			CommandTypeName = button.CommandTypeName;
			UseCommandIcon = button.UseCommandIcon;
			UseCommandText = button.UseCommandText;
			SetCurrentObjectToCommand = button.SetCurrentObjectToCommand;
			WorkingPageGuid = button.WorkingPageGuid;
			ControlTypeDesignerInt = button.ControlTypeDesignerInt;
			EventID = button.EventID;
			MacroID = button.MacroID;
			MacroMethod = button.MacroMethod;
			ReferenceFilterGuid = button.ReferenceFilterGuid;
			ReferenceGuid = button.ReferenceGuid;
			ReferenceControlName = button.ReferenceControlName;
			MailFolderGuid = button.MailFolderGuid;
			MailAccountGuid = button.MailAccountGuid;
			ReferenceObjectGuid = button.ReferenceObjectGuid;
			ReferenceClassObjectGuid = button.ReferenceClassObjectGuid;
			ReferencePrototypeObjectGuid = button.ReferencePrototypeObjectGuid;
			CatalogObjectGuid = button.CatalogObjectGuid;
			CatalogFolderObjectGuid = button.CatalogFolderObjectGuid;
			SettingsViewGuid = button.SettingsViewGuid;
			KnowledgeBaseObjectGuid = button.KnowledgeBaseObjectGuid;
			KnowledgeHideResultView = button.KnowledgeHideResultView;
			KnowledgeAction = button.KnowledgeAction;
			KnowledgeActionMacrosGuid = button.KnowledgeActionMacrosGuid;
			KnowledgeActionMacroMethod = button.KnowledgeActionMacroMethod;
			KnowledgeActionLinkPath = button.KnowledgeActionLinkPath;
			KnowledgeSourceMacroGuid = button.KnowledgeSourceMacroGuid;
			KnowledgeSourceMacroMethod = button.KnowledgeSourceMacroMethod;
			ButtonTextVisible = button.ButtonTextVisible;
		}
	}
}
