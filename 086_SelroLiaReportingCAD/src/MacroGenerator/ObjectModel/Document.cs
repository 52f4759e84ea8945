/*
 * Exposes document-building operations and page descriptions to macros as remotable objects.
 * DocumentAccessor and Документ both forward each call to the same kind of DocumentObject and
 * differ only in member names. DocumentPageAccessor stores a page name and converts the model page
 * type to DocumentPageType by its integer value. СтраницаДокумента also converts it to ТипСтраницы
 * and carries RU Info attributes that Key links to the English members.
 */
using System;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.Reporting.CAD.MacroGenerator.ReportModel;

namespace SelroLia.Reporting.CAD.MacroGenerator.ObjectModel
{
	public class DocumentAccessor : MarshalByRefObject
	{
		private readonly DocumentObject _documentObject;

		internal DocumentAccessor(DocumentObject document)
		{
			_documentObject = document;
		}

		public void CreatePage(string templateName)
			=> _documentObject.CreatePage(templateName);

		/// <summary>
		/// Callers pass width before height, but the call hands them on in the order height, width.
		/// </summary>
		public void InsertFragment(string fragmentFilePath, int pageNumber, int w, int h, int x, int y)
			=> _documentObject.InsertFragment(fragmentFilePath, pageNumber, h, w, x, y);

		/// <summary>
		/// The same ordering applies here: w and h arrive width first and are passed on height
		/// first.
		/// </summary>
		public void InsertFragments(string fragmentFilePath, string pagesToInsert, int[] validPageTypes, string templateName, int w, int h, int x, int y)
			=> _documentObject.InsertFragments(fragmentFilePath, pagesToInsert, validPageTypes, templateName, h, w, x, y);

		public void InsertImage(string path, int x, int y, int height, int width, double angle)
			=> _documentObject.InsertImage(path, x, y, height, width, angle);
	}

	public class Документ : MarshalByRefObject
	{
		private readonly DocumentObject _document;
		internal Документ(DocumentObject document)
		{
			_document = document;
		}

		public void СоздатьСтраницу(string наименованиеШаблонаСтраницы)
			=> _document.CreatePage(наименованиеШаблонаСтраницы);

		/// <summary>
		/// Width and height are passed on as высота, ширина, which matches the English
		/// InsertFragment above.
		/// </summary>
		public void ВставитьФрагмент(string файлФрагмента, int номерСтраницы, int ширина, int высота, int x, int y)
			=> _document.InsertFragment(файлФрагмента, номерСтраницы, высота, ширина, x, y);

		public void ВставитьФрагменты(string файлФрагмента, string номераСтраниц, int[] типыСтраницCad, string templateName, int w, int h, int x, int y)
			=> _document.InsertFragments(файлФрагмента, номераСтраниц, типыСтраницCad, templateName, h, w, x, y);

		public void ВставитьИзображение(string path, int x, int y, int height, int width, double angle)
			=> _document.InsertImage(path, x, y, height, width, angle);
	}

	[TypeInfo(Language.EN, "Document Page")]
	public class DocumentPageAccessor : MarshalByRefObject
	{
		internal DocumentPageAccessor(string name, SelroLia.Model.PageType pageType)
		{
			Name = name;
			// Enum.ToObject maps by numeric value. A PageType value with no matching
			// DocumentPageType member therefore still gives an enum holding that number, and
			// nothing is thrown.
			DocumentPageType = (DocumentPageType)Enum.ToObject(typeof(DocumentPageType), (int)pageType);
		}

		[Info(Language.EN)]
		public string Name { get; }

		[Info(Language.EN, "Document page type")]
		public DocumentPageType DocumentPageType { get; }

		public override object InitializeLifetimeService() => null;

		/// <summary>
		/// Returns the page name, so the page shows as its name wherever it is turned into text.
		/// </summary>
		public override string ToString() => Name;
	}

	[TypeInfo(Language.RU, "Тип страницы", Key = nameof(DocumentPageAccessor))]
	public class СтраницаДокумента : DocumentPageAccessor
	{
		internal СтраницаДокумента(string наименование, SelroLia.Model.PageType pageType) : base(наименование, pageType)
		{
			// Both page-type properties come from the same integer, so the English and Cyrillic
			// views always agree numerically.
			ТипСтраницы = (ТипСтраницы)Enum.ToObject(typeof(ТипСтраницы), (int)pageType);
		}

		/// <summary>
		/// Key ties this Cyrillic description to the English member it mirrors.
		/// </summary>
		[Info(Language.RU, "Наименование", Key = nameof(Name))]
		public string Наименование => Name;

		[Info(Language.RU, "Тип страницы", Key = nameof(DocumentPageType))]
		public ТипСтраницы ТипСтраницы { get; }
	}
}
