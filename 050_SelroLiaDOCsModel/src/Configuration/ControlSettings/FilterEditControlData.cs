namespace SelroLia.DOCs.Model.Configuration.ControlSettings
{
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;

    using SelroLia.DOCs.Resources.Strings;

    /// <summary>
    /// Класс инициализации данных для описания источника объектов фильтрации
    /// </summary>
    public class FilterEditControlData : SelroliaRepositoryItemXMLData
	{
		/// <summary>
		/// Конструктор
		/// </summary>
		public FilterEditControlData()
		{
			// An empty GUID together with an empty path is the "not configured" state that
			// Validate rejects.
			this.ReferenceGuid = Guid.Empty;
			this.ParameterPath = null;
		}

		#region ReferenceGuid

		private Guid _referenceGuid;

		/// <summary>
		/// Возвращает или задает значение, определяющее идентификатор типа ссылки, объекты которого подлежат выбору
		/// </summary>
		[DefaultValue("")]
		public Guid ReferenceGuid
		{
			get { return this._referenceGuid; }
			set { this._referenceGuid = value; }
		}

		#endregion
		#region ObjectListPath

		private string _objectListPath;

		/// <summary>
		/// Возвращает или задает значение, определяющее вспомогательный путь, по которому загружаются объекты для фильтрации
		/// </summary>
		[XmlAttribute]
		[DefaultValue("")]
		public string ObjectListPath
		{
			get { return this._objectListPath; }
			set { this._objectListPath = value; }
		}

		#endregion

		#region ParameterPath

		private string _parameterPath;

		/// <summary>
		/// Gets or sets a <see cref="System.String"/> value.
		/// </summary>
		[DefaultValue("")]
		public string ParameterPath
		{
			get { return this._parameterPath; }
			set { this._parameterPath = value; }
		}

		#endregion
		#region Методы
		/// <summary>
		/// Выполняет проверку корректности инициализации объекта
		/// </summary>
		/// <param name="throwOnError">Флаг указывающий, генерировать ли исключение при ошибках</param>
		public override bool Validate(bool throwOnError = true)
		{
			// Either a reference type or a parameter path is enough. The check fails only when
			// both are unset.
			if (this.ReferenceGuid == Guid.Empty && string.IsNullOrEmpty(this.ParameterPath))
			{
				if (throwOnError)
				{
					throw new InvalidOperationException(Messages.RepositoryItemSettingsIsNotSet);
				}

				return false;
			}

			return base.Validate(throwOnError);
		}
		#endregion
	}
}
