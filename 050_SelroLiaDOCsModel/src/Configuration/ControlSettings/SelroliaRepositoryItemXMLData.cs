namespace SelroLia.DOCs.Model.Configuration.ControlSettings
{
	using System;
	using System.ComponentModel;
	using System.IO;
	using System.Xml;
	using System.Xml.Serialization;
	using System.Text.RegularExpressions;

	using SelroLia.DOCs.Model.Structure;

	/// <summary>
	/// Базовый класс, представляющий данные инициализации для наследников DevEpress.RepositoryItem (а так же других наследников DevExpress.RepositoryItemBase)
	/// </summary>
	public class SelroliaRepositoryItemXMLData
	{
        /// <summary>
        /// Pulls the control name from raw XML text without parsing it. The greedy ".*" reaches the
        /// last closing tag on the line.
        /// </summary>
        private static readonly Regex _controlNamePattern = new Regex("<UserControlName>(?<controlName>.*)</UserControlName>", RegexOptions.Compiled); 
		#region Конструкторы
		/// <summary>
		/// Runs the first time the type is used, so every subclass is known to the serializer
		/// manager before any string is converted.
		/// </summary>
		static SelroliaRepositoryItemXMLData()
        {
            Register();
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public SelroliaRepositoryItemXMLData()
		{
		}
		#endregion

        /// <summary>
        /// Регистрация всех необходимых типов для сериализации их в строку
        /// </summary>
        private static void Register()
        {
            // Every subclass that can appear in stored strings must be listed here. A type left
            // out cannot be found by name on reading.
            XmlSerializerManager.RegisterTypes(new Type[] {typeof(SelroliaRepositoryItemXMLData),
                typeof(SelroliaRepositoryLinkEditComboBoxXMLData), typeof(SelroliaRepositorySelectFromDialogEditData), typeof(SelroliaSelectReferenceTypeGuidControlData), typeof(SelroliaSelectReferenceParameterGuidControlData),
                typeof(TimeSpanRepositoryItemXMLData), typeof(RepositoryItemTimeSpanEditXMLData), typeof(RepositoryGuidEditItemXMLData), typeof(RepositoryIdEditItemXMLData), typeof(IntDefaultRepositoryItemXMLData),
                typeof(FloatDefaultRepositoryItemXMLData), typeof(FilterEditControlData), typeof(SelroliaParameterValueGeneratorData), typeof(AnyValueListComboBoxEditData),
                typeof(SelroliaRepositoryUnitValueEditXMLData), typeof(SelroliaRepositoryAnyReferenceObjectLinkEditXMLData), typeof(ParameterMatchingControlXMLData), typeof(SelectCatalogFolderGuidControlXMLData), typeof(OneToManyMultiSelectorControlData),
                typeof(SelroliaRepositoryMultiTextEditXMLData), typeof(MacroEntryPointSelectorData), typeof(FormulaRepositoryItemXMLData), typeof(ReferenceInfoRepositoryItemXMLData),
                typeof(RepositoryTextWithHintsEditXMLData), typeof(RepositoryBooleanListItemXMLData), typeof(WeekEditRepositoryItemXMLData), typeof(RepositoryRtfEditXMLData),
                typeof(RepositoryHtmlEditXMLData), typeof(RepositoryExtendedRtfEditXMLData), typeof(RepositoryExtendedHtmlEditXMLData), typeof(ProjectDateTimeEditRepositoryItemXMLData),
                typeof(RepositoryItemExpressionEditXMLData), typeof(RepositoryItemListFromLinkEditXMLData), typeof(RepositoryItemUniversalPathEditXMLData)});
        }

        /// <summary>
        /// Внутреннее имя пользовательского элемента редактирования
        /// </summary>
        [DefaultValue("")]
        public string UserControlName { get; set; }

        /// <summary>
        /// Получает или задает значение параметра, к которому относятся данные инициализации
        /// </summary>
        [XmlIgnore]
        public virtual ParameterInfo Parameter { get; set; }

        /// <summary>
        /// Получает или задает значение группы параметров, которой принадлежит данный параметр
        /// </summary>
        [XmlIgnore]
        public ParameterGroup ParameterGroup { get; set; }

        /// <summary>
        /// Сериализует данные инициализации в строку
        /// </summary>
        /// <param name="connection">Соединение с сервером, для которого осуществляется сериализация данных инициализации</param>
        /// <param name="data">Данные инициализации</param>
        /// <returns></returns>
        public static string ConvertToString(ServerConnection connection, SelroliaRepositoryItemXMLData data)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            // A null value serializes to an empty string, which ConvertFromString turns back into
            // null.
            if (data == null)
            {
                return string.Empty;
            }

            return XmlSerializerManager.Serialize(data, data.GetType(), connection, true, false);
        }

        /// <summary>
        /// Десериализация данных инициализации из строки
        /// </summary>
        /// <param name="connection">Соединение с сервером, для которого осуществляется десериализация данных инициализации</param>
        /// <param name="data">Строка с данными инициализации, подлежащими десериализации</param>
        /// <returns>Возвращает созданный экземпляр данных инициализации, который был запакован в строку</returns>
        private static SelroliaRepositoryItemXMLData ConvertFromString(ServerConnection connection, string data)
		{
			if (connection == null)
			{
				throw new ArgumentNullException("connection");
			}

		    // Blank input gives null without any parsing.
		    if (string.IsNullOrWhiteSpace(data))
		    {
		        return null;
		    }
            XmlSerializer serializer = null;
            using (var stringReader = new StringReader(data))
            {
	            using (XmlReader xmlReader = XmlReader.Create(stringReader, new XmlReaderSettings { IgnoreWhitespace = true }))
	            {
		            // Only the root element is read, to decide which serializer to use from the
		            // xsi:type attribute or, failing that, the element name.
		            xmlReader.Read();
		            var type = xmlReader.GetAttribute("type", "http://www.w3.org/2001/XMLSchema-instance");
		            if (string.IsNullOrEmpty(type))
		            {
			            serializer = XmlSerializerManager.GetSerializer(xmlReader.Name);
		            }
		            else
		            {
			            serializer = XmlSerializerManager.GetSerializer(type);
			            if (serializer != null)
			            {
				            // When xsi:type names a registered type, the root name is swapped for
				            // that type name so the type-specific serializer accepts the root.
				            // This replaces every match of that text in the string and not only
				            // the root tag.
				            data = data.Replace(xmlReader.Name, type);
			            }
		            }
	            }
            }

            if (serializer != null)
            {
                return XmlSerializerManager.Deserialize(serializer, data, connection) as SelroliaRepositoryItemXMLData;
            }

            // If no serializer is registered for the name, the string is read as the base type.
            return XmlSerializerManager.Deserialize<SelroliaRepositoryItemXMLData>(data, connection, true);
		}

		/// <summary>
		/// Десериализация данных инициализации из строки
		/// </summary>
		/// <param name="connection">Соединение с сервером, для которого осуществляется десериализация данных инициализации</param>
		/// <param name="data">Строка с данными инициализации, подлежащими десериализации</param>
		/// <param name="controlName">Внутреннее имя пользовательского элемента редактирования</param>
		/// <returns>Возвращает созданный экземпляр данных инициализации, который был запакован в строку</returns>
		public static SelroliaRepositoryItemXMLData ConvertFromString(ServerConnection connection, string data, out string controlName)
		{
			controlName = string.Empty;

			if (string.IsNullOrEmpty(data))
			{
				return null;
			}

			// Text with no "<" is taken to be a bare control name, so it is returned through
			// controlName with no data.
			if (data.IndexOf("<") < 0)
			{
				controlName = data;
				return null;
			}

			// Malformed or mismatched XML comes through the serializer as
			// InvalidOperationException and gives null. Other exceptions are passed on.
			try
			{
				SelroliaRepositoryItemXMLData result = SelroliaRepositoryItemXMLData.ConvertFromString(connection, data);
				if (result != null)
				{
					controlName = result.UserControlName;
				}

				return result;
			}
			catch (InvalidOperationException) { }

			return null;
		}

		/// <summary>
		/// Returns the input as it is when it holds no markup, and an empty string when the tag is
		/// absent. A null input throws.
		/// </summary>
		public static string GetUserControlName(string data)
		{
			if (data.IndexOf("<") < 0)
			{
				return data;
			}
			Match match = _controlNamePattern.Match(data);
			if (match.Success)
			{
				return match.Groups["controlName"].Value;
			}
			return string.Empty;
		}
		#region Методы
		/// <summary>
		/// Выполняет проверку корректности инициализации объекта
		/// </summary>
		/// <param name="throwOnError">Флаг указывающий, генерировать ли исключение при ошибках</param>
		public virtual bool Validate(bool throwOnError = true)
		{
			return true;
		}

		/// <summary>
		/// Возвращает группу, к которой принадлежит редактируемый параметр, если она табличная.
		/// Иначе возвращает её родительскую группу, а при её отсутствии - саму группу
		/// </summary>
		public ParameterGroup GetParameterGroup()
		{
			// Throws if ParameterGroup is null. A non-table group with no master falls back to
			// itself.
			ParameterGroup parameterGroup = this.ParameterGroup.IsTableOneToMany ? this.ParameterGroup : this.ParameterGroup.MasterGroup;
			return parameterGroup != null ? parameterGroup : this.ParameterGroup;
		}

		/// <summary>
		/// Text that does not parse, including null, gives Guid.Empty and does not throw.
		/// </summary>
		public Guid GetGuid(string guid)
		{
			Guid result;
			if (!Guid.TryParse(guid, out result))
			{
				return Guid.Empty;
			}

			return result;
		}
		#endregion
	}
}
