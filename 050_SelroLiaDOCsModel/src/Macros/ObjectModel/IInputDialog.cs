/*
 * Builds and runs a macro input form. Fields, buttons, panels, pictures, icons, comments and text
 * are added under names; the form is shown with Show(MacroContext), and values are read or written
 * with GetValue and SetValue. A field change raises FieldValueChanged, or calls
 * FieldValueChangedFlowchartHandler for flowchart macros, and closing raises DialogClosing. The
 * SetElement methods take one element name or an array of them.
 */
using System;
using System.Windows.Forms;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Configuration.ControlSettings;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

using EventArgs = System.EventArgs;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	public interface IInputDialog
	{
		#region Events
		/// <summary>
		/// Field changes can be handled in two ways: this event, or the ActivityEventHandler
		/// property FieldValueChangedFlowchartHandler used by flowchart macros.
		/// </summary>
		event EventHandler<FieldValueChangedEventArgs> FieldValueChanged;

		event EventHandler<ClosingEventArgs> DialogClosing;
		#endregion Events

		#region Свойства

		string Caption { get; set; }

		ActivityEventHandler FieldValueChangedFlowchartHandler { get; set; }

		/// <summary>
		/// Высота диалогового окна. 
		/// Задание отрицательной высоты игнорируется. 
		/// При задании больше 0 до автоподбора высоты ставится как максимальная высота. 
		/// Устанавливается нулевое значение для автоподбора 
		/// </summary>
		double Height { get; set; }

		/// <summary>
		/// Ширина диалогового окна. 
		/// Задание отрицательной ширины игнорируется. 
		/// При задании больше 0 до автоподбора ширины ставится как максимальная ширина. 
		/// Устанавливается нулевое значение для автоподбора 
		/// </summary>
		double Width { get; set; }

		#endregion Свойства

		#region Методы

		void AddIntegerField(string name, int value, bool required);

		void AddDoubleField(string name, double value, int decimalPlaces, bool required);

		/// <summary>
		/// There are three AddStringField overloads. The later two place mask before value and add
		/// a MaskType. Only the last one adds useSpellChecker. In the first overload, lineCount is
		/// the last parameter.
		/// </summary>
		void AddStringField(string name, string value, bool multiline, bool required, string mask, bool useAllWidth, int lineCount);

		void AddStringField(string name, string mask, MaskType maskType, string value, bool multiline, bool required, bool useAllWidth, int lineCount);

		void AddStringField(string name, string mask, MaskType maskType, string value, bool multiline, bool required, bool useAllWidth, int lineCount, bool useSpellChecker);

		void AddDateField(string name, DateTime value, bool required, int mode, string mask);

		void AddFlagField(string name, bool value, bool required, bool useAllWidth);

		/// <summary>
		/// Choices are passed as a params array, so they can be listed inline after required.
		/// </summary>
		void AddSelectValueField(string name, object value, bool required, params object[] values);

		/// <summary>
		/// Unlike AddSelectValueField, this takes the choices as an explicit array and has no
		/// initial value.
		/// </summary>
		void AddMultiselectFromList(string name, object[] values, bool required);

		void AddSelectReferenceField(string name, object value, bool required);

		#region SelectFromReferenceField

		/// <summary>
		/// The four overloads differ only in how the filter is supplied: a string, a Filter object,
		/// a Func&lt;string&gt; generator, or a flowchart ActivityEventHandler. rootObjectGuid is
		/// optional in every overload.
		/// </summary>
		void AddSelectFromReferenceField(
			string name,
			string reference,
			string parameter,
			object value,
			bool required,
			string filter,
			Guid rootObjectGuid = default(Guid));

		void AddSelectFromReferenceField(
			string name,
			string reference,
			string parameter,
			object value,
			bool required,
			Filter filter,
			Guid rootObjectGuid = default(Guid));

		void AddSelectFromReferenceField(
			string name,
			string reference,
			string parameter,
			object value,
			bool required,
			Func<string> filterGenerator,
			Guid rootObjectGuid = default(Guid));

        void AddSelectFromReferenceField(
            string name,
            string reference,
            string parameter,
            object value,
            bool required,
            ActivityEventHandler filterGenerator,
            Guid rootObjectGuid = default(Guid));
        #endregion

        #region MatchReferenceObject

        /// <summary>
        /// Takes the same four filter forms as AddSelectFromReferenceField, adds relevanceContext,
        /// viewName and useContainsFilter, and has no optional parameters.
        /// </summary>
        void AddMatchReferenceObjectField(
			string name,
			string reference,
			string parameter,
			string relevanceContext,
			object value,
			bool required,
			string filter,
			string viewName,
			bool useContainsFilter);

		void AddMatchReferenceObjectField(
			string name,
			string reference,
			string parameter,
			string relevanceContext,
			object value,
			bool required,
			Filter filter,
			string viewName,
			bool useContainsFilter);

		void AddMatchReferenceObjectField(
			string name,
			string reference,
			string parameter,
			string relevanceContext,
			object value,
			bool required,
			Func<string> filterGenerator,
			string viewName,
			bool useContainsFilter);

        void AddMatchReferenceObjectField(
            string name,
            string reference,
            string parameter,
            string relevanceContext,
            object value,
            bool required,
            ActivityEventHandler filterGenerator,
            string viewName,
            bool useContainsFilter);
        #endregion


        /// <summary>
        /// Width is given either as a nullable int or as the useAllWidth flag. The handler is an
        /// Action&lt;string&gt;.
        /// </summary>
        void AddButton(string name, Action<string> handler, int? width);
        void AddButton(string name, Action<string> handler, bool useAllWidth);

        /// <summary>
        /// The panel has no header by default, a height of 0, and both scroll flags off.
        /// AddFieldsToPanel refers to the panel by this name.
        /// </summary>
        void AddPanel(string name, string header = null, double height = 0, bool verticalScrollBar = false, bool autoVerticalScrollBar = false);

		void AddFieldsToPanel(string panelName, params string[] fieldName);

		/// <summary>
		/// Takes the macro context and returns a bool, unlike the parameterless Show of the common
		/// dialogs.
		/// </summary>
		bool Show(MacroContext context);

		object GetValue(string name);

		void SetValue(string name, object value);

		void SetIcon(IconImage icon);

		void AddComment(string name, string comment);

		void AddGroup(string text);

		/// <summary>
		/// AddPicture and AddIcon return an int. ChangePicture and ChangeIcon take an int position
		/// to replace an added image from another object or parameter.
		/// </summary>
		int AddPicture(MacroContext context, string parameterName, int lineCount);

		int AddPicture(ObjectAccessor refObject, string parameterName, int lineCount);

		void ChangePicture(int position, ObjectAccessor refObject, string parameterName);

		/// <summary>
		/// lineCount defaults to 1 for icons only; both AddPicture overloads require it.
		/// </summary>
		int AddIcon(ObjectAccessor refObject, string parameterName, int lineCount = 1);

		void ChangeIcon(int position, ObjectAccessor refObject, string parameterName);

		void AddText(string text, int lineCount);

		void AddText(string text);

		/// <summary>
		/// Takes int sizes, while the Height and Width properties are doubles with their own
		/// negative and zero rules.
		/// </summary>
		void SetSize(int width, int height);

		void SetElementVisibility(string elementName, bool visible);

		void SetElementEnabled(string elementName, bool enabled);

		void SetElementRequired(string elementName, bool required);

		/// <summary>
		/// These array overloads apply the same change to several element names in one call.
		/// </summary>
		void SetElementVisibility(string[] elementNames, bool visible);

		void SetElementEnabled(string[] elementNames, bool enabled);

		void SetElementRequired(string[] elementNames, bool required);

		void SetElementFilter(string elementName, string filter);

		void SetElementFilter(string elementName, Filter filter);

		/// <summary>
		/// autoVerticalScrollBar defaults to true here, but to false in AddPanel.
		/// </summary>
		void SetScrollBarsVisibility(bool verticalScrollBar, bool autoVerticalScrollBar = true);

        /// <summary>
        /// This is the flowchart counterpart of the Action&lt;string&gt; AddButton that takes a
        /// width.
        /// </summary>
        void AddButton(string name, ActivityEventHandler handler, int? width);
        #endregion Методы
    }
}
