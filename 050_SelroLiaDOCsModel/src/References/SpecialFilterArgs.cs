using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// Параметры получения данных для специального справочника.
	/// </summary>
	public sealed class SpecialFilterArgs
	{
		internal SpecialFilterArgs(Reference reference, bool isSlave)
		{
			ParameterGroup = reference.ParameterGroup;
			PrototypeMode = reference.PrototypeMode;
			// The slave flag is set if either the reference itself or the caller says so; a false
			// argument never clears it.
			IsSlave = reference.IsSlave | isSlave;
			// Read from the load settings, so those settings must not be null at this point.
			IsSystemCatalog = reference.LoadSettings.IsSystemCatalog;
		}

		/// <summary>
		/// This overload has no reference object, so PrototypeMode and IsSystemCatalog keep their
		/// default false.
		/// </summary>
		internal SpecialFilterArgs(ParameterGroup parameterGroup, bool isSlave)
		{
			ParameterGroup = parameterGroup;
			IsSlave = isSlave;
		}

		/// <summary>
		/// Получает структуру параметров справочника.
		/// </summary>
		public ParameterGroup ParameterGroup { get; }

		/// <summary>
		/// Получает значение, показывающее, является ли режим загрузки объектов справочника прототипичным. Как правило, это свойство определяет, доступен ли на справочнике режим редактирования.
		/// </summary>
		public bool PrototypeMode { get; }

		/// <summary>
		/// Получает значение, определяющее, является ли добавляемый подчиненный справочник динамическим. Если свойство <tt>IsDynamic</tt> для параметра типа "Подчиненный справочник" равно <tt>true</tt>, и в качестве значения для этого параметра вы укажите значение <tt>Guid.Empty</tt> (нулевой идентификатор типа <tt>Guid</tt>), то внутри метода <tt>PluginReference.GetSupportedSlaveReferenceInfo</tt>, вы получите данные для создания динамического подчиненного справочника, и значение свойства, <tt>SpecialFilterArgs.IsSlave</tt> установится в <tt>false</tt>. Если же в качестве значения для параметра типа "Подчиненный справочник" указан идентификатор конкретного динамического категорированного справочника, то методы плагина <tt>GetSupportedSlaveReferenceInfo</tt> и <tt>GetReferenceFilterPartCore</tt> будут вызваны единожды.
		/// </summary>
		public bool IsSlave { get; }

		/// <summary>
		/// Copied from the reference load settings; always false when built from a bare parameter
		/// group.
		/// </summary>
		public bool IsSystemCatalog { get; }

		/// <summary>
		/// Устанавливает значение, которое показывает, нужно ли использовать кэш следующего запроса.
		/// </summary>
		public bool UseCache { get; set; }
	}
}
