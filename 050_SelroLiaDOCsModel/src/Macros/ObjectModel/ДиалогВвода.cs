/*
 * Exposes the base InputDialog to macros under Russian member names, declaring no fields and
 * delegating every call to a base member. A macro builds a ДиалогВвода from a context and caption,
 * adds fields, panels, pictures and text, then calls Показать and reads results through Значение.
 * The element setters, property accessors and events reach the same base members, so there is one
 * set of dialog state. Most wrappers pass their arguments through unchanged. A few fill in fixed
 * values: the obsolete double wrapper, the simple mask overload, and the reference-selection and
 * object-matching overloads that have no filter parameter.
 */
using Res = SelroLia.DOCs.Resources.Macros;

using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Bills;
using SelroLia.DOCs.Model.References.Comments;
using SelroLia.DOCs.Model.References.Documents;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.References.Objects;
using SelroLia.DOCs.Model.References.Products;
using SelroLia.DOCs.Model.References.Settings;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel.Styles;
using SelroLia.DOCs.Model.Macros.ObjectModel.CollectionControl;
using SelroLia.DOCs.Model.Workflow;
using SelroLia.Reporting;
using SelroLia.DOCs.Model.Templates;
using System.Windows.Input;
using SelroLia.DOCs.Model.Macros.ObjectModel.IntervalPanel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Methodics.Operations;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Macros.ObjectModel.Methodics;
using MacrosMethodics = SelroLia.DOCs.Model.Macros.ObjectModel.Methodics;
using SelroLia.DOCs.Model.Macros.ObjectModel.Methodics.Nomenclatures;
using SelroLia.DOCs.Model.Macros.ObjectModel.Methodics.BinaryAssociations;
using SelroLia.DOCs.Model.Macros.ObjectModel.Methodics.Nomenclatures.Documents;
using SelroLia.DOCs.Model.Macros.ObjectModel.Methodics.Nomenclatures.OperationComponents;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	/// <summary>
	/// TypeInfo tags the class with Language.RU and key "InputDialog". Every member except the
	/// obsolete ДобавитьДвоичное carries an Info attribute whose Key is the English operation name,
	/// so overloads of one operation share a key such as "AddMask" or "AddPicture". The key is not
	/// always the base member called: "AddMask" leads to AddMaskCore.
	/// </summary>
	[TypeInfo(Language.RU, "Диалог ввода", Key = "InputDialog")]
	public class ДиалогВвода: SelroLia.DOCs.Model.Macros.ObjectModel.InputDialog
	{
		/// <summary>
		/// Context and caption go straight to the base constructor; nothing else is initialised at
		/// this level.
		/// </summary>
		public ДиалогВвода(MacroContext context, string заголовок) : base(context, заголовок)
		{
		}

		#region AddInteger

		[Info(
			Language.RU,
			"Добавить целое",
			Key = "AddInteger")]
		public void ДобавитьЦелое(
			string имя,
			int значение = 0,
			bool обязательное = false)
		{
			// When omitted, 0 and false are passed to AddInteger, so ДобавитьЦелое("Кол") forwards
			// ("Кол", 0, false).
			AddInteger(имя, значение, обязательное);
		}

		#endregion

		#region AddDouble

		/// <summary>
		/// Obsolete with error set to true, so any macro calling this name fails to compile with
		/// the message naming ДобавитьДействительное. The body fixes precision at 3, the same as
		/// ДобавитьДействительное's default, so a call renamed with the same arguments forwards
		/// identical values.
		/// </summary>
		[Obsolete("Используйте ДобавитьДействительное вместо ДобавитьДвоичное", true)]
		public void ДобавитьДвоичное(
			string имя,
			double значение = 0,
			bool обязательное = false)
		{
			AddDouble(имя, значение, 3, обязательное);
		}

		[Info(
			Language.RU,
			"Добавить действительное",
			Key = "AddDouble")]
		public void ДобавитьДействительное(
			string имя,
			double значение = 0,
			int точность = 3,
			bool обязательное = false)
		{
			// Precision is the third positional argument, ahead of обязательное.
			// ДобавитьДействительное("Сумма", 1.5, true) does not compile because bool does not
			// convert to int; use a named argument or pass 3 explicitly.
			AddDouble(имя, значение, точность, обязательное);
		}

		#endregion

		#region AddString

		[Info(
			Language.RU,
			"Добавить строковое",
			Key = "AddString")]
		public void ДобавитьСтроковое(
			string имя,
			string значение = "",
			bool многострочное = false,
			bool обязательное = false,
			bool использоватьВсюШирину = false,
			int количествоСтрок = 0)
		{
			// All six arguments keep their order; количествоСтрок defaults to 0 and
			// использоватьВсюШирину to false.
			AddString(имя, значение, многострочное, обязательное, использоватьВсюШирину, количествоСтрок);
		}

		#endregion

		#region AddMask

		/// <summary>
		/// The two mask overloads order their arguments differently. Here the second is the value
		/// and the third the mask, so ДобавитьМаску("Код", "12", "99") sends value "12" and mask
		/// "99". The overload below takes the mask second and a ТипМаски third.
		/// </summary>
		[Info(
			Language.RU,
			"Добавить маску",
			Key = "AddMask")]
		public void ДобавитьМаску(
			string имя,
			string значение = "",
			string маска = "",
			bool обязательное = false)
		{
			// The mask type is fixed to MaskTypeAccessor.Простая; the trailing false and 0 are
			// fixed arguments to AddMaskCore that neither overload exposes.
			AddMaskCore(имя, значение, маска, MaskTypeAccessor.Простая, обязательное, false, 0);
		}

		[Info(
			Language.RU,
			"Добавить маску",
			Key = "AddMask")]
		public void ДобавитьМаску(
			string имя,
			string маска,
			ТипМаски типМаски,
			string значение = "",
			bool обязательное = false)
		{
			// Same AddMaskCore call with the same trailing false and 0; only the argument order
			// and the caller-chosen mask type differ from the overload above.
			AddMaskCore(имя, значение, маска, типМаски, обязательное, false, 0);
		}

		#endregion

		#region AddDate

		[Info(
			Language.RU,
			"Добавить дату",
			Key = "AddDate")]
		public void ДобавитьДату(
			string имя,
			DateTime значение = default(DateTime),
			bool обязательное = false)
		{
			// default(DateTime) is DateTime.MinValue, and that value is what AddDate receives when
			// the macro omits one; ДобавитьВремя and ДобавитьДатуИВремя behave the same way.
			AddDate(имя, значение, обязательное);
		}

		#endregion

		#region AddTime

		[Info(
			Language.RU,
			"Добавить время",
			Key = "AddTime")]
		public void ДобавитьВремя(
			string имя,
			DateTime значение = default(DateTime),
			bool обязательное = false)
		{
			AddTime(имя, значение, обязательное);
		}

		#endregion

		#region AddDateTime

		[Info(
			Language.RU,
			"Добавить дату и время",
			Key = "AddDateTime")]
		public void ДобавитьДатуИВремя(
			string имя,
			DateTime значение = default(DateTime),
			bool обязательное = false,
			string маска = "")
		{
			// Here маска comes last and defaults to "", after обязательное, unlike the mask
			// overloads.
			AddDateTime(имя, значение, обязательное, маска);
		}

		#endregion

		#region AddFlag

		[Info(
			Language.RU,
			"Добавить флаг",
			Key = "AddFlag")]
		public void ДобавитьФлаг(
			string имя,
			bool значение = false,
			bool обязательное = false,
			bool использоватьВсюШирину = false)
		{
			// Flag value, required and full-width settings pass through; all default to false.
			AddFlag(имя, значение, обязательное, использоватьВсюШирину);
		}

		#endregion

		#region AddSelectFromList

		/// <summary>
		/// The choices are collected by params; a single object[] argument becomes значения itself
		/// rather than one list item, per C# params rules.
		/// </summary>
		[Info(
			Language.RU,
			"Добавить выбор из списка (имя, значения)",
			Key = "AddSelectFromList")]
		public void ДобавитьВыборИзСписка(
				string имя,
			params object[] значения)
		{
			AddSelectFromList(имя, значения);
		}

		/// <summary>
		/// A bool third argument makes C# pick this overload, because bool is a better conversion
		/// than object: ДобавитьВыборИзСписка("Вид", "А", true, "А", "Б") sends value "А", required
		/// true and items {"А","Б"}. To list true as an item, pass the items as an object[].
		/// </summary>
		[Info(
			Language.RU,
			"Добавить выбор из списка (имя, значение, обязательное, значения)",
			Key = "AddSelectFromList")]
		public void ДобавитьВыборИзСписка(
			string имя,
			object значение,
			bool обязательное,
			params object[] значения)
		{
			AddSelectFromList(имя, значение, обязательное, значения);
		}

		#endregion

		#region AddMultiselectFromList

		/// <summary>
		/// An array argument binds here because object[] is more specific than IEnumerable; lists
		/// and other sequences go to the overload below.
		/// </summary>
		[Info(
			Language.RU,
			"Добавить множественный выбор из списка (имя, значения, обязательное)",
			Key = "AddMultiselectFromList")]
		public void ДобавитьМножественныйВыборИзСписка(
			string имя,
			object[] значения,
			bool обязательное = false)
		{
			AddMultiselectFromList(имя, значения, обязательное);
		}

		[Info(
			Language.RU,
			"Добавить множественный выбор из списка (имя, значения, обязательное)",
			Key = "AddMultiselectFromList")]
		public void ДобавитьМножественныйВыборИзСписка(
			string имя,
			System.Collections.IEnumerable значения,
			bool обязательное = false)
		{
			// Receives non-array collections, forwarded with their static type IEnumerable.
			AddMultiselectFromList(имя, значения, обязательное);
		}

		#endregion

		#region AddSelectReference

		[Info(
			Language.RU,
			"Добавить выбор справочника (имя, значение, обязательное)",
			Key = "AddSelectReference")]
		public void ДобавитьВыборСправочника(
			string имя,
			object значение = null,
			bool обязательное = false)
		{
			// значение defaults to null and обязательное to false.
			AddSelectReference(имя, значение, обязательное);
		}

		#endregion

		#region AddSelectFromReference

		[Info(
			Language.RU,
			"Добавить выбор из справочника (имя, справочник, параметр, значение, обязательное)",
			Key = "AddSelectFromReference")]
		public void ДобавитьВыборИзСправочника(
			string имя,
			string справочник,
			string параметр = "",
			object значение = null,
			bool обязательное = false,
			System.Guid корневойОбъект = default(System.Guid))
		{
			// The base call gets "" as the filter; корневойОбъект passes through, default(Guid)
			// when omitted.
			AddSelectFromReference(имя, справочник, параметр, значение, обязательное, "", корневойОбъект);
		}

		/// <summary>
		/// A literal null filter matches both this overload and the Func&lt;string&gt; overload
		/// below, so it does not compile; cast to string or Func&lt;string&gt; to choose.
		/// </summary>
		[Info(
			Language.RU,
			"Добавить выбор из справочника (имя, справочник, параметр, значение, обязательное, фильтр)",
			Key = "AddSelectFromReference")]
		public void ДобавитьВыборИзСправочника(
				string имя,
				string справочник,
				string параметр,
				object значение,
				bool обязательное,
				string фильтр,
				System.Guid корневойОбъект = default(System.Guid))
		{
			AddSelectFromReference(имя, справочник, параметр, значение, обязательное, фильтр, корневойОбъект);
		}

		[Info(
			Language.RU,
			"Добавить выбор из справочника (имя, справочник, параметр, значение, обязательное, генератор фильтра)",
			"ДобавитьВыборИзСправочника(\"имя\", \"справочник\", \"параметр\", значение, обязательное, () => { return \"фильтр\"; })",
			Key = "AddSelectFromReference")]
		public void ДобавитьВыборИзСправочника(
			string имя,
			string справочник,
			string параметр,
			object значение,
			bool обязательное,
			Func<string> генераторФильтра,
			System.Guid корневойОбъект = default(System.Guid))
		{
			// The generator is passed on as a delegate and not invoked here, so when it runs is up
			// to AddSelectFromReference.
			AddSelectFromReference(имя, справочник, параметр, значение, обязательное, генераторФильтра, корневойОбъект);
		}

		#endregion

		#region AddMatchReferenceObject

		[Info(
			Language.RU,
			"Добавить подбор объекта (имя, справочник, параметр, контекст релевантности, значение, обязательное, использоватьФильтрСодержит)",
			Key = "AddMatchReferenceObject")]
		public void ДобавитьПодборОбъекта(
				string имя,
				string справочник,
				string параметр = "",
				string контекстРелевантности = "",
				object значение = null,
				bool обязательное = false,
				bool использоватьФильтрСодержит = false)
		{
			// Filter and вид are both sent as "" here; the other arguments keep their order.
			AddMatchReferenceObject(имя, справочник, параметр, контекстРелевантности, значение, обязательное, "", "", использоватьФильтрСодержит);
		}

		[Info(
			Language.RU,
			"Добавить подбор объекта (имя, справочник, параметр, контекст релевантности, значение, обязательное, фильтр, вид, использоватьФильтрСодержит = false)",
			Key = "AddMatchReferenceObject")]
		public void ДобавитьПодборОбъекта(
				string имя,
				string справочник,
				string параметр,
				string контекстРелевантности,
				object значение,
				bool обязательное,
				string фильтр,
				string вид = "",
				bool использоватьФильтрСодержит = false)
		{
			// As with ДобавитьВыборИзСправочника, a bare null filter matches this and the
			// Func<string> overload, and the call does not compile until cast.
			AddMatchReferenceObject(имя, справочник, параметр, контекстРелевантности, значение, обязательное, фильтр, вид, использоватьФильтрСодержит);
		}

		[Info(
			Language.RU,
			"Добавить подбор объекта (имя, справочник, параметр, контекст релевантности, значение, обязательное, генератор фильтра)",
			"ДобавитьПодборОбъекта(\"имя\", \"справочник\", \"параметр\", контекстРелевантности, значение, обязательное, () => { return \"фильтр\"; }, вид, использоватьФильтрСодержит)",
			Key = "AddMatchReferenceObject")]
		public void ДобавитьПодборОбъекта(
				string имя,
				string справочник,
				string параметр,
				string контекстРелевантности,
				object значение,
				bool обязательное,
				Func<string> генераторФильтра,
				string вид = "",
				bool использоватьФильтрСодержит = false)
		{
			// The filter generator is forwarded uncalled, together with вид and the
			// contains-filter flag.
			AddMatchReferenceObject(имя, справочник, параметр, контекстРелевантности, значение, обязательное, генераторФильтра, вид, использоватьФильтрСодержит);
		}
		#endregion

		#region AddButton

		[Info(
			Language.RU,
			"Добавить кнопку",
			"ДобавитьКнопку(\"имя\", (имя) => { }, ширина)",
			Key = "AddButton")]
		public void ДобавитьКнопку(
			string имя,
			Action<string> обработчик,
			int? ширина = null)
		{
			// With only a name and handler this overload is chosen and ширина is null, because the
			// bool overload has no default for its third parameter.
			AddButton(имя, обработчик, ширина);
		}

		[Info(
			Language.RU,
			"Добавить кнопку",
			"ДобавитьКнопку(\"имя\", (имя) => { }, использоватьВсюШирину)",
			Key = "AddButton")]
		public void ДобавитьКнопку(
			string имя,
			Action<string> обработчик,
			bool использоватьВсюШирину)
		{
			// Chosen when the third argument is a bool; it forwards the full-width flag instead of
			// a width.
			AddButton(имя, обработчик, использоватьВсюШирину);
		}

		#endregion

		#region AddPanel

		[Info(
			Language.RU,
			"Добавить панель",
			Key = "AddPanel")]
		public void ДобавитьПанель(
			string имя,
			string заголовок = "",
			double высота = 0,
			bool вертикальнаяПолосаПрокрутки = false,
			bool автоотображениеВертикальнойПолосыПрокрутки = true)
		{
			// высота defaults to 0, the vertical scrollbar flag to false and its auto-show flag to
			// true.
			AddPanel(имя, заголовок, высота, вертикальнаяПолосаПрокрутки, автоотображениеВертикальнойПолосыПрокрутки);
		}

		[Info(
			Language.RU,
			"Добавить элементы на панель",
			Key = "AddFieldsToPanel")]
		public void ДобавитьЭлементыНаПанель(
			string имяПанели,
			params string[] именаЭлементов)
		{
			// Element names arrive via params, so ДобавитьЭлементыНаПанель("П", "А", "Б") forwards
			// "П" with {"А","Б"}.
			AddFieldsToPanel(имяПанели, именаЭлементов);
		}

		#endregion

		#region Show

		[Info(
			Language.RU,
			Key = "Show")]
		public bool Показать()
		{
			// Returns the base Show result unchanged.
			return Show();
		}

		[Info(
			Language.RU,
			Key = "GetValue")]
		public object Значение(string имя)
		{
			// The result is typed object, so a macro must cast it to use it as a number, date or
			// string.
			return GetValue(имя);
		}

		[Info(
			Language.RU,
			Key = "Caption")]
		public string Заголовок
		{
			// Getter and setter go straight to the base Caption; no copy is held here.
			get { return Caption; }
			set { Caption = value; }
		}

		#endregion

		#region AddComment

		[Info(
			Language.RU,
			"Добавить комментарий",
			Key = "AddComment")]
		public void ДобавитьКомментарий(
			string имя,
			string комментарий)
		{
			// Name and comment text pass through unchanged.
			AddComment(имя, комментарий);
		}

		#endregion

		#region AddGroup

		[Info(
			Language.RU,
			"Добавить группу",
			Key = "AddGroup")]
		public void ДобавитьГруппу(
			string текст)
		{
			// Takes only text, no element name.
			AddGroup(текст);
		}

		#endregion

		#region AddPicture

		[Info(
			Language.RU,
			"Добавить изображение (имя связи, количество строк)",
			Key = "AddPicture")]
		public int ДобавитьИзображение(
			string имяСвязи,
			int количествоСтрок)
		{
			// The int from AddPicture is returned to the macro unchanged; the change methods below
			// take an int индекс.
			return AddPicture(имяСвязи, количествоСтрок);
		}

		[Info(
			Language.RU,
			"Добавить изображение (файл, количество строк)",
			Key = "AddPicture")]
		public int ДобавитьИзображение(
				ObjectAccessor файл,
				int количествоСтрок)
		{
			// Same as above, with a file object in place of a link name.
			return AddPicture(файл, количествоСтрок);
		}

		[Info(
			Language.RU,
			"Добавить изображение (объект, путь к изображению, количество строк)",
			Key = "AddPicture")]
		public int ДобавитьИзображение(
				ObjectAccessor объект,
				string путьКИзображению,
				int количествоСтрок)
		{
			// Takes an object plus a path; every ДобавитьИзображение overload requires
			// количествоСтрок.
			return AddPicture(объект, путьКИзображению, количествоСтрок);
		}

		[Info(
			Language.RU,
			"Изменить изображение",
			Key = "ChangePicture")]
		public void ИзменитьИзображение(
			int индекс,
			ObjectAccessor объект,
			string путьКИзображению = "")
		{
			// путьКИзображению defaults to "" here, although the object-and-path add overload
			// requires it.
			ChangePicture(индекс, объект, путьКИзображению);
		}
		#endregion

		#region AddIcon

		[Info(
			Language.RU,
			"Добавить иконку (файл, количество строк)",
			Key = "AddIcon")]
		public int ДобавитьИконку(
			ObjectAccessor файл,
			int количествоСтрок = 1)
		{
			// Icons default to one row, unlike pictures, where the row count is always required.
			return AddIcon(файл, количествоСтрок);
		}

		[Info(
			Language.RU,
			"Добавить иконку (объект, путь к иконке, количество строк)",
			Key = "AddIcon")]
		public int ДобавитьИконку(
			ObjectAccessor объект,
			string путьКИконке,
			int количествоСтрок = 1)
		{
			// Returns AddIcon's int unchanged; количествоСтрок defaults to 1.
			return AddIcon(объект, путьКИконке, количествоСтрок);
		}

		[Info(
			Language.RU,
			"Изменить иконку",
			Key = "ChangeIcon")]
		public void ИзменитьИконку(
			int индекс,
			ObjectAccessor объект,
			string путьКИконке = "")
		{
			// путьКИконке defaults to "", mirroring ИзменитьИзображение.
			ChangeIcon(индекс, объект, путьКИконке);
		}
		#endregion

		#region AddText

		[Info(
			Language.RU,
			"Добавить текст",
			Key = "AddText")]
		public void ДобавитьТекст(
			string текст,
			int количествоСтрок)
		{
			// Forwards an explicit line count.
			AddText(текст, количествоСтрок);
		}

		[Info(
			Language.RU,
			"Добавить текст",
			Key = "AddText")]
		public void ДобавитьТекст(
			string текст)
		{
			// Calls the one-argument AddText, so no line count is passed from here.
			AddText(текст);
		}

		#endregion

		#region SetIcon

		[Info(
			Language.RU,
			"Установить иконку из справочника \"Изображения\"",
			Key = "SetIcon")]
		public void УстановитьИконку(
			Guid guid)
		{
			// A Guid argument selects this overload; a string selects the one below.
			SetIcon(guid);
		}

		[Info(
			Language.RU,
			"Установить иконку из справочника \"Изображения\"",
			Key = "SetIcon")]
		public void УстановитьИконку(
				string наименование)
		{
			// Forwards the name string to the string overload of SetIcon.
			SetIcon(наименование);
		}
		#endregion

		#region SetSize

		[Info(
			Language.RU,
			"Установить размер",
			Key = "SetSize")]
		public void УстановитьРазмер(
			int ширина,
			int высота)
		{
			// SetSize takes whole numbers, while Высота and Ширина below read and write doubles
			// through the base Height and Width.
			SetSize(ширина, высота);
		}

		[Info(
			Language.RU,
			"Высота",
			Key = "Height")]
		public double Высота
		{
			// Get and set forward to the base Height; nothing is stored here.
			get { return Height; }
			set { Height = value; }
		}

		[Info(
			Language.RU,
			"Ширина",
			Key = "Width")]
		public double Ширина
		{
			// Get and set forward to the base Width.
			get { return Width; }
			set { Width = value; }
		}

		#endregion

		#region SetScrollBarsVisibility

		[Info(
			Language.RU,
			"Отобразить полосы прокрутки",
			Key = "SetScrollBarsVisibility")]
		public void ОтобразитьПолосыПрокрутки(
			bool вертикальнаяПолосаПрокрутки,
			bool автоотображениеВертикальнойПолосыПрокрутки = true)
		{
			// The auto-show flag defaults to true, as in ДобавитьПанель.
			SetScrollBarsVisibility(вертикальнаяПолосаПрокрутки, автоотображениеВертикальнойПолосыПрокрутки);
		}

		#endregion

		#region SetElementVisibility

		[Info(
			Language.RU,
			"Установить видимость элемента",
			Key = "SetElementVisibility")]
		public void УстановитьВидимостьЭлемента(
			string имя,
			bool значение)
		{
			// A single string name selects this overload; the string[] overload below handles
			// several names in one call.
			SetElementVisibility(имя, значение);
		}

		[Info(
			Language.RU,
			"Установить видимость элементов",
			Key = "SetElementVisibility")]
		public void УстановитьВидимостьЭлемента(
			string[] имена,
			bool значение)
		{
			// The whole array and one flag are forwarded in a single call.
			SetElementVisibility(имена, значение);
		}

		#endregion

		#region SetElementEnabled

		[Info(
			Language.RU,
			"Установить доступность элемента",
			Key = "SetElementEnabled")]
		public void УстановитьДоступностьЭлемента(
			string имя,
			bool значение)
		{
			// Single-name form; the string[] overload follows.
			SetElementEnabled(имя, значение);
		}

		[Info(
			Language.RU,
			"Установить доступность элементов",
			Key = "SetElementEnabled")]
		public void УстановитьДоступностьЭлемента(
			string[] имена,
			bool значение)
		{
			// All names share the one значение.
			SetElementEnabled(имена, значение);
		}

		#endregion

		#region SetElementRequired

		[Info(
			Language.RU,
			"Установить обязательность заполнения элемента",
			Key = "SetElementRequired")]
		public void УстановитьОбязательнымДляЗаполнения(
			string имя,
			bool значение)
		{
			// Single-name form of the required-field setter.
			SetElementRequired(имя, значение);
		}

		[Info(
			Language.RU,
			"Установить обязательность заполнения элементов",
			Key = "SetElementRequired")]
		public void УстановитьОбязательнымДляЗаполнения(
			string[] имена,
			bool значение)
		{
			// All names in the array get the same required setting.
			SetElementRequired(имена, значение);
		}

		#endregion

		#region SetElementFilter

		[Info(
			Language.RU,
			"Установить фильтр элемента",
			Key = "SetElementFilter")]
		public void УстановитьФильтрЭлемента(
			string имя,
			string фильтр)
		{
			// The filter string for one named element passes through unchanged.
			SetElementFilter(имя, фильтр);
		}

		#endregion

		#region Events

		[Info(Language.RU, "Значение изменено", "ЗначениеИзменено += (имя, староеЗначение, новоеЗначение) => { };", Key = "FieldValueChanged")]
		public event FieldValueChangedEventHandler ЗначениеИзменено
		{
			// add and remove forward to the base FieldValueChanged event, so a handler attached
			// under either name can be removed under the other.
			add { FieldValueChanged += value; }
			remove { FieldValueChanged -= value; }
		}

		[Info(Language.RU,
			"Закрытие диалога",
			"ЗакрытиеДиалога += (bool нажатаКнопкаОк, ref bool закрытьДиалог) => { };",
			Key = "Closing")]
		public event ClosingEventHandler ЗакрытиеДиалога
		{
			// add and remove forward to the base Closing event; per the Info example a handler
			// receives the OK flag and a ref bool for whether to close.
			add { Closing += value; }
			remove { Closing -= value; }
		}

		#endregion
	}
}
