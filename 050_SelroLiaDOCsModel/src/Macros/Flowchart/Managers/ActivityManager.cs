/*
 * Turns workflow XAML text into activity objects and back. Load rejects blank input, may pass the
 * text through CodeVersionConverter first, parses it, and can unwrap a DynamicActivity root.
 * Serialize writes an activity as XAML and prefixes a comment carrying a CodeInfo header.
 */
using System;
using System.Activities;
using System.Activities.XamlIntegration;
using System.IO;
using System.Text;
using System.Xaml;
using System.Xml;
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Managers
{
	public static class ActivityManager
	{
		public static T Load<T>(string code, bool ignoreDynamicRootActivity = true, bool tryConvertCode = true)
			where T : Activity
		{
			if (String.IsNullOrWhiteSpace(code))
			{
				return null;
			}

			if (tryConvertCode)
			{
				code = CodeVersionConverter.TryConvert(code);
			}

			try
			{
				// Only XamlObjectWriterException becomes a null result below; any other parse
				// error reaches the caller.
				var activity = ActivityXamlServices.Load(new StringReader(code));

				if (!ignoreDynamicRootActivity && activity is DynamicActivity dynamicActivity)
				{
					// Implementation is a factory; a null factory, or a result that is not
					// assignable to T, yields null.
					return dynamicActivity.Implementation?.Invoke() as T;
				}

				return activity as T;
			}
			catch (XamlObjectWriterException)
			{
				return null;
			}
		}

		public static Activity Load(string code, bool ignoreDynamicRootActivity = true, bool tryConvertCode = true)
		{
			return Load<Activity>(code, ignoreDynamicRootActivity, tryConvertCode);
		}

		public static string Serialize(Activity activity)
		{
			if (activity == null)
			{
				return null;
			}

			var stringBuilder = new StringBuilder();

			var xmlWriterSettings = new XmlWriterSettings
			{
				Indent = true,
				OmitXmlDeclaration = true
			};

			using (var xmlWriter = XmlWriter.Create(stringBuilder, xmlWriterSettings))
			using (var xamlXmlWriter = new XamlXmlWriter(xmlWriter, new XamlSchemaContext()))
			using (var xamlWriter = ActivityXamlServices.CreateBuilderWriter(xamlXmlWriter))
			{
				XamlServices.Save(xamlWriter, activity);
			}

			// Reparsing keeps only the root element, so the output is the header comment, a
			// newline, then the element's markup.
			var xDocument = XDocument.Parse(stringBuilder.ToString());
			var codeInfo = new CodeInfo(CodeType.Flowchart, ProgrammingLanguage.VisualBasic, 10);

			return $"<!--{codeInfo}-->{Environment.NewLine}{xDocument.Root}";
		}
	}
}
