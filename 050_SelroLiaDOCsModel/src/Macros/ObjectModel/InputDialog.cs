/*
 * Wraps an IInputDialog created by a MacroContext and exposes it to macro scripts as a remotable
 * object. A macro builds the form with the Add methods, which forward to the dialog, then calls
 * Show with the context, then reads or writes field values by name through GetValue, SetValue or
 * the indexer. Callbacks from macros, such as button handlers and filter generators, are wrapped
 * in nested MarshalByRefObject wrappers registered with the context before the dialog receives
 * them. The FieldValueChanged and Closing events attach to the underlying dialog only while at
 * least one macro handler is subscribed, and convert its EventArgs into the macro-facing delegate
 * signatures. SetIcon finds an image object in the icons reference by Guid or by name and passes
 * its icon value to the dialog.
 */
using System;
using System.Collections;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.References.Icons;
using SelroLia.DOCs.Model.References.Macros.MacroFlowchart;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	#region InputDialog

	/// <summary>
	/// Окно ввода данных.
	/// </summary>
	[TypeInfo(Language.EN, "Input Dialog")]
	public class InputDialog : MarshalByRefObject
	{
		/// <summary>
		/// Underlying dialog, created once in the constructor; nearly every member here simply
		/// delegates to it.
		/// </summary>
		private IInputDialog _dialog;
		/// <summary>
		/// Context kept for Show, AddPicture by link name, callback wrapper registration and the
		/// connection used by SetIcon.
		/// </summary>
		private MacroContext _context;

		/// <summary>
		/// The dialog comes from the context and gets its caption before this wrapper is registered
		/// with the same context.
		/// </summary>
		public InputDialog(MacroContext context, string caption)
		{
			_dialog = context.CreateInputDialog();
			_dialog.Caption = caption;
			_context = context;
			context.Register(this);
		}

		/// <summary>
		/// Returning null gives this remoting object an infinite lease, so its proxy is not
		/// disconnected by lease expiry while a macro still holds it.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		#region AddElement

		[Info(Language.EN, "Add Integer")]
		public void AddInteger(string name, int value = 0, bool required = false)
		{
			_dialog.AddIntegerField(name, value, required);
		}

		[Info(Language.EN, "Add Double")]
		public void AddDouble(string name, double value = 0, int decimalPlaces = 3, bool required = false)
		{
			// decimalPlaces defaults to 3 and is passed through unchanged.
			_dialog.AddDoubleField(name, value, decimalPlaces, required);
		}

		[Info(Language.EN, "Add String")]
		public void AddString(string name, string value = "", bool multiline = false, bool required = false, bool useAllWidth = false, int lineCount = 0)
		{
			// The empty string fills the dialog argument between required and useAllWidth, which
			// this method does not expose.
			_dialog.AddStringField(name, value, multiline, required, "", useAllWidth, lineCount);
		}

		[Info(Language.EN, "Add Mask")]
		public void AddMask(string name, string value = "", string mask = "", bool required = false, bool useAllWidth = false, int lineCount = 0)
		{
			// Plain AddMask always uses MaskTypeAccessor.Simple; both AddMask overloads end in
			// AddMaskCore, so mask handling lives in one place.
			AddMaskCore(name, value: value, mask: mask, MaskTypeAccessor.Simple, required, useAllWidth, lineCount);
		}

		[Info(Language.EN, "Add Mask")]
		public void AddMask(string name, string mask, TypeOfMask maskType, string value = "", bool required = false, bool useAllWidth = false, int lineCount = 0)
		{
			// maskType is a TypeOfMask but is passed where a MaskTypeAccessor is expected, so it
			// must be convertible to that type.
			AddMaskCore(name, value: value, mask: mask, maskType, required, useAllWidth, lineCount);
		}

		protected void AddMaskCore(string name, string value, string mask, MaskTypeAccessor maskTypeAccessor, bool required = false, bool useAllWidth = false, int lineCount = 0)
		{
			// In this dialog overload the mask and its type come before the value, unlike
			// AddStringField in AddString, and multiline is fixed to false.
			_dialog.AddStringField(name, mask, maskTypeAccessor.MaskType, value, false, required, useAllWidth, lineCount);
		}

		[Info(Language.EN, "Add Date")]
		public void AddDate(string name, DateTime value = default(DateTime), bool required = false)
		{
			// Passes 8 and the current culture's short date pattern; AddDateTime passes the same
			// 8, while AddTime passes 4 and an empty format.
			_dialog.AddDateField(name, value, required, 8, System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
		}

		[Info(Language.EN, "Add Time")]
		public void AddTime(string name, DateTime value = default(DateTime), bool required = false)
		{
			_dialog.AddDateField(name, value, required, 4, "");
		}

		[Info(Language.EN, "Add Panel")]
		public void AddPanel(string name, string header, double height = 0, bool verticalScrollBar = false, bool autoVerticalScrollBar = false)
		{
			_dialog.AddPanel(name, header, height, verticalScrollBar, autoVerticalScrollBar);
		}

		[Info(Language.EN, "Add Fields To Panel")]
		public void AddFieldsToPanel(string panelName, params string[] fieldNames)
		{
			_dialog.AddFieldsToPanel(panelName, fieldNames);
		}

		[Info(Language.EN, "Add Date and Time")]
		public void AddDateTime(string name, DateTime value = default(DateTime), bool required = false, string mask = "")
		{
			// With no mask given, the format is built from the current culture; under en-US it
			// becomes "M/d/yyyy h:mm:ss tt".
			if (string.IsNullOrEmpty(mask))
			{
				var dateTimeFormat = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat;
				mask = dateTimeFormat.ShortDatePattern + " " + dateTimeFormat.LongTimePattern;
			}

			_dialog.AddDateField(name, value, required, 8, mask);
		}

		[Info(Language.EN, "Add Flag")]
		public void AddFlag(string name, bool value = false, bool required = false, bool useAllWidth = false)
		{
			_dialog.AddFlagField(name, value, required, useAllWidth);
		}

		[Info(Language.EN, "Add Select From List (name, values)")]
		public void AddSelectFromList(string name, params object[] values)
		{
			// This overload gives the field no initial value (null) and makes it optional.
			_dialog.AddSelectValueField(name, null, false, values);
		}

		[Info(Language.EN, "Add Select From List (name, value, required, values)")]
		public void AddSelectFromList(string name, object value, bool required, params object[] values)
		{
			_dialog.AddSelectValueField(name, value, required, values);
		}

		[Info(Language.EN, "Add Multiselect From List (name, values, required)")]
		public void AddMultiselectFromList(string name, object[] values, bool required = false)
		{
			_dialog.AddMultiselectFromList(name, values, required);
		}
		
		/// <summary>
		/// Overload for any non-generic sequence; a null sequence makes Cast throw
		/// ArgumentNullException, and arrays bind to the object[] overload instead.
		/// </summary>
		[Info(Language.EN, "Add Multiselect From List (name, values, required)")]
		public void AddMultiselectFromList(string name, IEnumerable values, bool required = false)
		{
			// Copies the elements of the sequence into a new object array for the dialog.
			_dialog.AddMultiselectFromList(name, values.Cast<object>().ToArray(), required);
		}

		[Info(Language.EN, "Add Select Reference (name, value, required)")]
		public void AddSelectReference(string name, object value = null, bool required = false)
		{
			_dialog.AddSelectReferenceField(name, value, required);
		}

		[Info(Language.EN, "Add Select From Reference (name, dataset, parameter, value, required)")]
		public void AddSelectFromReference(string name, string reference, string parameter = "", object value = null, bool required = false, Guid rootObjectGuid = default(Guid))
		{
			// Supplies an empty string filter and forwards to the string-filter overload, so
			// rootObjectGuid still reaches the dialog.
			AddSelectFromReference(name, reference, parameter, value, required, "", rootObjectGuid);
		}

		[Info(Language.EN, "Add Select From Reference (name, dataset, parameter, value, required, filter)")]
		public void AddSelectFromReference(string name, string reference, string parameter, object value, bool required, string filter, Guid rootObjectGuid = default(Guid))
		{
			_dialog.AddSelectFromReferenceField(name, reference, parameter, value, required, filter, rootObjectGuid);
		}

		/// <summary>
		/// Internal variant that passes a prepared Filter object instead of filter text.
		/// </summary>
		internal void AddSelectFromReference(string name, string reference, string parameter, object value, bool required, Filter filter, Guid rootObjectGuid = default(Guid))
		{
			_dialog.AddSelectFromReferenceField(name, reference, parameter, value, required, filter, rootObjectGuid);
		}

		[Info(Language.EN, "Add Select From Reference (name, dataset, parameter, value, required, filter generator)", "AddSelectFromReference(\"name\", \"dataset\", \"parameter\", value, required, () => { return \"filter\"; })")]
		public void AddSelectFromReference(string name, string reference, string parameter, object value, bool required, Func<string> filterGenerator, Guid rootObjectGuid = default(Guid))
		{
			// The generator is wrapped so the dialog calls it through a registered remotable
			// object; a null generator reaches the dialog as null.
			_dialog.AddSelectFromReferenceField(name, reference, parameter, value, required, StringFuncWrapper.Create(filterGenerator, _context), rootObjectGuid);
		}

		internal void AddSelectFromReference(string name, string reference, string parameter, object value, bool required, ActivityEventHandler filterGenerator)
		{
			// Unlike the public overloads, this one has no rootObjectGuid parameter and always
			// passes default(Guid).
			_dialog.AddSelectFromReferenceField(name, reference, parameter, value, required, filterGenerator, default(Guid));
		}

		[Info(Language.EN, "Add Match Reference Object (name, dataset, parameter, relevanceContext, value, required, useContainsFilter)")]
		public void AddMatchReferenceObject(string name, string reference, string parameter = "", string relevanceContext = null, object value = null, bool required = false, bool useContainsFilter = false)
		{
			// Supplies empty filter and view name and forwards to the string-filter overload.
			AddMatchReferenceObject(name, reference, parameter, relevanceContext, value, required, "", "", useContainsFilter);
		}

		[Info(Language.EN, "Add Match Reference Object (name, dataset, parameter, relevanceContext, value, required, filter, viewName, useContainsFilter)")]
		public void AddMatchReferenceObject(string name, string reference, string parameter, string relevanceContext, object value, bool required, string filter, string viewName = "", bool useContainsFilter = false)
		{
			_dialog.AddMatchReferenceObjectField(name, reference, parameter, relevanceContext, value, required, filter, viewName, useContainsFilter);
		}

		/// <summary>
		/// Internal variant that passes a prepared Filter object instead of filter text.
		/// </summary>
		internal void AddMatchReferenceObject(string name, string reference, string parameter, string relevanceContext, object value, bool required, Filter filter, string viewName, bool useContainsFilter)
		{
			_dialog.AddMatchReferenceObjectField(name, reference, parameter, relevanceContext, value, required, filter, viewName, useContainsFilter);
		}

		[Info(Language.EN, "Add Match Reference Object (name, dataset, parameter, relevanceContext, value, required, filter generator, viewName, useContainsFilter)")]
		public void AddMatchReferenceObject(string name, string reference, string parameter, string relevanceContext, object value, bool required, Func<string> filterGenerator, string viewName = "", bool useContainsFilter = false)
		{
			// The filter generator is wrapped the same way as in AddSelectFromReference; null
			// stays null.
			_dialog.AddMatchReferenceObjectField(name, reference, parameter, relevanceContext, value, required, StringFuncWrapper.Create(filterGenerator, _context), viewName, useContainsFilter);
		}

		internal void AddMatchReferenceObject(string name, string reference, string parameter, string relevanceContext, object value, bool required, ActivityEventHandler filterGenerator, string viewName, bool useContainsFilter)
		{
			_dialog.AddMatchReferenceObjectField(name, reference, parameter, relevanceContext, value, required, filterGenerator, viewName, useContainsFilter);
		}

		[Info(Language.EN, "Add Button", "AddButton(\"name\", (name) => { }, width)")]
		public void AddButton(string name, Action<string> handler, int? width = null)
		{
			// The handler is wrapped for remote invocation; width null is passed as is, and a null
			// handler reaches the dialog as null.
			_dialog.AddButton(name, StringActionWrapper.Create(handler, _context), width);
		}

		[Info(Language.EN, "Add Button", "AddButton(\"name\", (name) => { }, useAllWidth)")]
		public void AddButton(string name, Action<string> handler, bool useAllWidth)
		{
			_dialog.AddButton(name, StringActionWrapper.Create(handler, _context), useAllWidth);
		}

		/// <summary>
		/// Internal overload for flowchart handlers, which are passed straight through without
		/// wrapping.
		/// </summary>
		internal void AddButton(string name, ActivityEventHandler handler, int? width)
		{
			_dialog.AddButton(name, handler, width);
		}

		#endregion AddElement

		[Info(Language.EN)]
		public bool Show()
		{
			// The dialog receives the context when shown; the returned bool comes straight from
			// the dialog.
			return _dialog.Show(_context);
		}

		#region Values

		[Info(Language.EN, "Get Value")]
		public object GetValue(string name)
		{
			return _dialog.GetValue(name);
		}

		/// <summary>
		/// Indexer shorthand, dialog["name"] behaves exactly like GetValue and SetValue.
		/// </summary>
		public object this[string name]
		{
			get { return GetValue(name); }
			set { SetValue(name, value); }
		}

		public void SetValue(string name, object value)
		{
			_dialog.SetValue(name, value);
		}

		#endregion Values

		#region Properties

		[Info(Language.EN)]
		public string Caption
		{
			get { return _dialog.Caption; }
			set { _dialog.Caption = value; }
		}

		[Info(Language.EN, "Add Comment")]
		public void AddComment(string name, string comment)
		{
			_dialog.AddComment(name, comment);
		}
		
		[Info(Language.EN, "Add Group")]
		public void AddGroup(string text)
		{
			_dialog.AddGroup(text);
		}
		
		[Info(Language.EN, "Add Text")]
		public void AddText(string text, int lineCount)
		{
			_dialog.AddText(text, lineCount);
		}
		
		[Info(Language.EN, "Add Text")]
		public void AddText(string text)
		{
			_dialog.AddText(text);
		}

		[Info(Language.EN, "Add Picture (link name, line count)")]
		public int AddPicture(string linkName, int lineCount)
		{
			// Only this overload passes the context, which the dialog needs to resolve the picture
			// by link name.
			return _dialog.AddPicture(_context, linkName, lineCount);
		}

		[Info(Language.EN, "Add Picture (file object, line count)")]
		public int AddPicture(ObjectAccessor fileObject, int lineCount)
		{
			// A file object is given no image path, so an empty string is passed.
			var imagePath = string.Empty;
			return _dialog.AddPicture(fileObject, imagePath, lineCount);
		}

		[Info(Language.EN, "Add Picture (object, image path, line count)")]
		public int AddPicture(ObjectAccessor refObj, string imagePath, int lineCount)
		{
			return _dialog.AddPicture(refObj, imagePath, lineCount);
		}

		[Info(Language.EN, "Change Picture (position, object, image path)")]
		public void ChangePicture(int position, ObjectAccessor refObj, string imagePath = "")
		{
			_dialog.ChangePicture(position, refObj, imagePath);
		}

		[Info(Language.EN, "Add Icon (file object, line count)")]
		public int AddIcon(ObjectAccessor fileObject, int lineCount = 1)
		{
			// A file object is given no icon path, so an empty string is passed.
			return _dialog.AddIcon(fileObject, string.Empty, lineCount);
		}

		[Info(Language.EN, "Add Icon (object, icon path, line count)")]
		public int AddIcon(ObjectAccessor refObj, string iconPath, int lineCount = 1)
		{
			return _dialog.AddIcon(refObj, iconPath, lineCount);
		}

		[Info(Language.EN, "Change Icon (position, object, icon path)")]
		public void ChangeIcon(int position, ObjectAccessor refObj, string iconPath = "")
		{
			_dialog.ChangeIcon(position, refObj, iconPath);
		}
		
		[Info(Language.EN, "Set icon")]
		public void SetIcon(Guid guid)
		{
			// Looks the Guid up in the icons reference; a missing object throws
			// InvalidOperationException naming the reference and Guid, and the Guid's text labels
			// the icon in any later error.
			SetIcon(reference => (ImageReferenceObject)reference.Find(guid) ?? throw new InvalidOperationException(string.Format(Resources.Strings.Messages.ObjectWithIdNotFoundInReference, reference.Name, guid)), guid.ToString());
		}

		[Info(Language.EN, "Set icon")]
		public void SetIcon(string name)
		{
			SetIcon(reference =>
			{
				// The Name parameter is taken from the reference's parameter group; if the group
				// lacks it, InvalidOperationException is thrown before any search.
				var nameParameter = ((GuidDomainObjectCollection<ParameterInfo>)reference.ParameterGroup.Parameters).Find(ImageReferenceObject.Fields.Name) ?? throw new InvalidOperationException(string.Format(Resources.Strings.Messages.ParameterNotFoundInReference, ImageReferenceObject.Fields.Name, reference.Name));
				var iconObjects = reference.Find(nameParameter, ComparisonOperator.Equal, name);

				// The name must match exactly one icon object: zero matches and two or more
				// matches both throw.
				if (iconObjects.Count == 0)
					throw new InvalidOperationException(string.Format(Resources.Strings.Messages.ReferenceObjectNotFound, name));
				else if (iconObjects.Count > 1)
					throw new InvalidOperationException(string.Format(Resources.Strings.Messages.MoreThanOneObjectWithNameFoundInReference, reference.Name, name));

				return (ImageReferenceObject)iconObjects[0];
			}, name);
		}

		private void SetIcon(Func<SelroLia.DOCs.Model.References.Reference, ImageReferenceObject> getIconObject, string icon)
		{
			// Builds a reference from the catalog entry for SpecialReference.Icons; a missing
			// entry yields null through ?. and then throws.
			var reference = _context.Connection.ReferenceCatalog.Find(SpecialReference.Icons)?.CreateReference() ?? throw new InvalidOperationException(string.Format(Resources.Strings.Messages.ReferenceNotFoundException, SystemParameterGroups.Icons));
			// The lookup delegate runs only after the reference exists and may throw its own
			// InvalidOperationException.
			var iconObject = getIconObject(reference);
			// An object found but with no stored icon throws, naming the Guid or name the caller
			// gave.
			var iconValue = iconObject.Icon.Value ?? throw new InvalidOperationException(string.Format(Resources.Strings.Messages.ObjectDoesNotContainIcon, icon, reference.Name));

			_dialog.SetIcon(iconValue);
		}
		
		[Info(Language.EN, "Set Size")]
		public void SetSize(int width, int height)
		{
			_dialog.SetSize(width, height);
		}

		[Info(Language.EN, "Height")]
		public double Height
		{
			get { return _dialog.Height; }
			set { _dialog.Height = value; }
		}

		[Info(Language.EN, "Width")]
		public double Width
		{
			get { return _dialog.Width; }
			set { _dialog.Width = value; }
		}

		[Info(Language.EN, "Set Scroll Bars Visibility")]
		public void SetScrollBarsVisibility(bool verticalScrollBar, bool autoVerticalScrollBar = true)
		{
			_dialog.SetScrollBarsVisibility(verticalScrollBar, autoVerticalScrollBar);
		}

		[Info(Language.EN, "Set Element Visibility")]
		public void SetElementVisibility(string elementName, bool visible)
		{
			_dialog.SetElementVisibility(elementName, visible);
		}

		[Info(Language.EN, "Set Elements Visibility")]
		public void SetElementVisibility(string[] elementNames, bool visible)
		{
			_dialog.SetElementVisibility(elementNames, visible);
		}
		
		[Info(Language.EN, "Set Element Enabled")]
		public void SetElementEnabled(string elementName, bool enabled)
		{
			_dialog.SetElementEnabled(elementName, enabled);
		}

		[Info(Language.EN, "Set Elements Enabled")]
		public void SetElementEnabled(string[] elementNames, bool enabled)
		{
			_dialog.SetElementEnabled(elementNames, enabled);
		}

		[Info(Language.EN, "Set Element Required")]
		public void SetElementRequired(string elementName, bool required)
		{
			_dialog.SetElementRequired(elementName, required);
		}

		[Info(Language.EN, "Set Elements Required")]
		public void SetElementRequired(string[] elementNames, bool required)
		{
			_dialog.SetElementRequired(elementNames, required);
		}

		[Info(Language.EN, "Set Element Filter")]
		public void SetElementFilter(string elementName, string filter)
		{
			_dialog.SetElementFilter(elementName, filter);
		}

		#endregion Properties

		#region Events

		/// <summary>
		/// Private multicast backing delegate for macro handlers; it is null exactly when no macro
		/// handler is subscribed.
		/// </summary>
		event FieldValueChangedEventHandler FieldValueChangedCore;
		[Info(Language.EN, "Field Value Changed", "FieldValueChanged += (name, oldValue, newValue) => { };")]
		public event FieldValueChangedEventHandler FieldValueChanged
		{
			add
			{
				// Only the first subscriber attaches OnFieldValueChanged to the dialog, and
				// removing the last one detaches it, so the dialog holds at most one subscription
				// from this wrapper.
				if (FieldValueChangedCore is null)
					_dialog.FieldValueChanged += OnFieldValueChanged;
				FieldValueChangedCore += value;
			}
			remove
			{
				FieldValueChangedCore -= value;
				if (FieldValueChangedCore is null)
					_dialog.FieldValueChanged -= OnFieldValueChanged;
			}
		}

		event ClosingEventHandler ClosingCore;
		[Info(Language.EN, "Closing Dialog", "Closing += (bool okButtonClicked, ref bool closeDialog) => { };")]
		public event ClosingEventHandler Closing
		{
			add
			{
				// Same lazy attach and detach scheme as FieldValueChanged, applied to the dialog's
				// DialogClosing event.
				if (ClosingCore is null)
					_dialog.DialogClosing += OnClosing;
				ClosingCore += value;
			}
			remove
			{
				ClosingCore -= value;
				if (ClosingCore is null)
					_dialog.DialogClosing -= OnClosing;
			}
		}

		protected void OnClosing(object sender, ClosingEventArgs args)
		{
			// A property cannot be passed by ref, so Close is copied to a local; every handler in
			// the chain gets that same variable, so each sees changes made by earlier handlers.
			var closeDialog = args.Close;
			ClosingCore?.Invoke(args.OkButtonClicked, ref closeDialog);
			// Writes the final decision back; for example, if the dialog proposes Close = true and
			// one handler sets it to false, args.Close becomes false and the dialog stays open.
			args.Close = closeDialog;
		}

		protected void OnFieldValueChanged(object sender, FieldValueChangedEventArgs args)
		{
			// Macro handlers run first; the flowchart handler then runs only if the manager
			// reports it can be invoked.
			FieldValueChangedCore?.Invoke(args.Name, args.OldValue, args.NewValue);
			if (FlowchartMacroHandlerManager.CanInvoke(FieldValueChangedFlowchartHandler))
				FlowchartMacroHandlerManager.Invoke(FieldValueChangedFlowchartHandler, args);
		}

		#endregion Events
		
		#region Flowchart

		/// <summary>
		/// Stored on the underlying dialog rather than in this wrapper, so reading and writing go
		/// straight to it.
		/// </summary>
		internal ActivityEventHandler FieldValueChangedFlowchartHandler
		{
			get { return _dialog.FieldValueChangedFlowchartHandler; }
			set { _dialog.FieldValueChangedFlowchartHandler = value; }
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Gives a macro's button callback a remotable target: the delegate handed to the dialog
		/// points to Execute on this wrapper, which is registered with the context and has an
		/// infinite lease.
		/// </summary>
		private class StringActionWrapper : MarshalByRefObject
		{
			private Action<string> _action;

			public StringActionWrapper(Action<string> action, MacroContext context)
			{
				_action = action;
				context.Register(this);
			}

			public override object InitializeLifetimeService()
			{
				return null;
			}

			private void Execute(string value)
			{
				_action(value);
			}

			public static Action<string> Create(Action<string> action, MacroContext context)
			{
				// A null action yields null rather than a wrapper; the private Execute can be
				// bound here because Create is inside the same class.
				return action is null ? null : new Action<string>(new InputDialog.StringActionWrapper(action, context).Execute);
			}
		}

		/// <summary>
		/// Same scheme as StringActionWrapper, for filter generators that return a string.
		/// </summary>
		private class StringFuncWrapper : MarshalByRefObject
		{
			private Func<string> _func;

			public StringFuncWrapper(Func<string> func, MacroContext context)
			{
				_func = func;
				context.Register(this);
			}

			public override object InitializeLifetimeService()
			{
				return null;
			}

			private string Execute()
			{
				return _func();
			}

			public static Func<string> Create(Func<string> func, MacroContext context)
			{
				// A null function yields null; otherwise the dialog receives a delegate to
				// Execute, which returns whatever the macro's function returns.
				return func is null ? null : new Func<string>(new InputDialog.StringFuncWrapper(func, context).Execute);
			}
		}
		#endregion
	}

	#endregion InputDialog
}
