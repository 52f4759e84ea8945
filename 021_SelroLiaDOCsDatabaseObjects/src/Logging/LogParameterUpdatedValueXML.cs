using System.Diagnostics;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers.XML;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	/// <summary>
	/// Класс описывает XML-узел обновлённого параметра в дополнительных атрибутах.
	/// </summary>
	[DebuggerDisplay("Name={Name}; Value={Value}; Value old: {ValueOld} ; TableName={TableName}; FieldName={FieldName}")]
	public class LogParameterUpdatedValueXML : LogParameterValueXML
	{
		/// <summary>
		/// Holds the old value after cropping and removal of invalid XML characters.
		/// </summary>
		private string _valueOld = string.Empty;

		public LogParameterUpdatedValueXML()
		{
		}

		/// <summary>
		/// The base constructor sets Value with the same cropping rules that ValueOld uses.
		/// </summary>
		public LogParameterUpdatedValueXML(string tableName, string fieldName, int id, System.Guid guid, string name, string value, string valueOld)
			: base (tableName, fieldName, id, guid, name, value)
		{
			this.ValueOld = valueOld;
		}

		/// <summary>
		/// Старое значение. Данный параметр должен быть у всех объектов с обновлёнными параметрами, т.к. некоторые параметры
		/// записываются не в основную таблицу, по-этому в таблице журнала ChangedParams не хранятся данные о типах параметров.
		/// Загрузить описанный тут параметр расширенных атрибутов можно будет только, если подключиться к той системе, с которой данное
		/// событие записалось в журнал регистрации.
		/// </summary>
		[XmlAttribute("ValueOld")]
		public string ValueOld
		{
			get
			{
				return _valueOld;
			}
			set
			{
				// Unless full values are enabled, the old value is cropped to MaxValueLength
				// (1024) by the helper, which adds service info.
				_valueOld = DataLogContext.WriteFullParameterValueToDataLog ? value :
					StringsHelper.CropWithServiceInfo(value, MaxValueLength);

				// Characters that are invalid in XML are stripped after cropping, so the stored
				// text may be shorter than the limit.
				_valueOld = XmlCleaner.RemoveInvalidXMLChars(_valueOld);
			}
		}

		public override string GetDump()
		{
			string baseDump = base.GetDump();

			return "Type: " + this.GetType().Name + ";" +
				"ValueOld: " + this.ValueOld +
				System.Environment.NewLine + "Base dump: " + baseDump;
		}
	}
}
