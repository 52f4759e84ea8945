using System;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References.Calendar;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.GlobalParameters
{
	/// <summary>
	/// Класс глобального параметра: тип его значения (строка, целое, вещественное, логическое, дата).
	/// </summary>
	public class GlobalParameterType : ClassObject
	{
		internal GlobalParameterType(GlobalParameterTypes owner) : base(owner)
		{
		}

		public new GlobalParameterTypes Classes => (GlobalParameterTypes)base.Classes;

		public bool IsString => IsInherit(GlobalParameterTypes.Keys.String);

		public bool IsInt => IsInherit(GlobalParameterTypes.Keys.Int);

		public bool IsReal => IsInherit(GlobalParameterTypes.Keys.Real);

		public bool IsBoolean => IsInherit(GlobalParameterTypes.Keys.Boolean);

		public bool IsDateTime => IsInherit(GlobalParameterTypes.Keys.DateTime);

		/// <summary>
		/// Поле, в котором объекты класса хранят значение. A class of none of the known kinds
		/// keeps its value as text.
		/// </summary>
		internal Guid ValueField
		{
			get
			{
				if (IsInt)
					return GlobalParameter.Fields.IntValue;
				if (IsReal)
					return GlobalParameter.Fields.RealValue;
				if (IsBoolean)
					return GlobalParameter.Fields.BooleanValue;
				if (IsDateTime)
					return GlobalParameter.Fields.DateTimeValue;

				return GlobalParameter.Fields.StringValue;
			}
		}
	}

	public class GlobalParameterTypes : SpecialClassTree<GlobalParameterType>
	{
		/// <summary>
		/// Keys of this build (no stored structure names a class of this reference): version 5 UUIDs
		/// (URL namespace) of the members' full names.
		/// </summary>
		public static class Keys
		{
			public static readonly Guid String = new Guid("c76fa526-4b86-5ccc-89f9-ae91f02ea009");
			public static readonly Guid Int = new Guid("26c10a38-acd8-5763-a68e-62a446dc232d");
			public static readonly Guid Real = new Guid("6f05fdfa-bc79-5d2a-b90c-34894a222d54");
			public static readonly Guid Boolean = new Guid("d658dafc-a3ca-5ba2-8fc4-d3c564ec7e80");
			public static readonly Guid DateTime = new Guid("1dd74436-fa1b-5bde-9f9c-e948bdeb48b2");
		}

		internal GlobalParameterTypes(ParameterGroup group) : base(group)
		{
		}

		public GlobalParameterType String => Find(Keys.String);

		public GlobalParameterType Int => Find(Keys.Int);

		protected override GlobalParameterType CreateClassObject(Guid classGuid)
		{
			return new GlobalParameterType(this);
		}
	}

	/// <summary>
	/// Глобальный параметр: именованное значение, общее для всех пользователей.
	/// </summary>
	public class GlobalParameter : SpecialReferenceObject<GlobalParameterReference>
	{
		/// <summary>
		/// Поля справочника (the server's global parameters table names them so).
		/// </summary>
		public static class Fields
		{
			public static readonly Guid Name = new Guid("13B49885-87C9-412E-BBC3-E5E76D4F9F25");
			public static readonly Guid StringValue = new Guid("DFDA4A37-D12A-4D18-B2C6-359207F407D0");
			public static readonly Guid IntValue = new Guid("C47B4BE2-0938-4811-A0A0-CC16D3990CB9");
			public static readonly Guid RealValue = new Guid("53063BD5-0D45-4357-8DE5-1C031B491498");
			public static readonly Guid BooleanValue = new Guid("30114FDB-964F-439F-BAD2-893EF406BF38");
			public static readonly Guid DateTimeValue = new Guid("745FA011-9F02-47AF-9394-BBE9400829B5");

			// Fields of this build (no stored structure names their ids): version 5 UUIDs (URL
			// namespace) of the members' full names.
			public static readonly Guid Category = new Guid("7e1abcbb-2b9d-5eaf-aef0-e2a47361ab6e");
			public static readonly Guid Comment = new Guid("39e86bec-2e1d-58aa-89b3-35b41e78326e");
			public static readonly Guid AdministrativeAccessRequired = new Guid("615e6029-8934-594f-aed5-57b0ed6009b5");
		}

		internal GlobalParameter(GlobalParameterReference reference) : base(reference)
		{
		}

		public new GlobalParameterType Class => (GlobalParameterType)base.Class;

		/// <summary>
		/// Имя параметра.
		/// </summary>
		public StringParameter Name => (StringParameter)this[Fields.Name];

		/// <summary>
		/// Значение параметра: поле, которое отвечает типу (классу) параметра.
		/// </summary>
		public Parameter Value => this[Class.ValueField];

		/// <summary>
		/// Категория параметра.
		/// </summary>
		public StringParameter Category => (StringParameter)this[Fields.Category];

		/// <summary>
		/// Комментарий к параметру.
		/// </summary>
		public StringParameter Comment => (StringParameter)this[Fields.Comment];

		/// <summary>
		/// Изменять параметр может только администратор.
		/// </summary>
		public BooleanParameter AdministrativeAccessRequired => (BooleanParameter)this[Fields.AdministrativeAccessRequired];

		/// <summary>
		/// Асинхронно получает значение параметра.
		/// </summary>
		public ValueTask<Parameter> GetValueAsync(CancellationToken token = default)
		{
			return GetAsync(Class.ValueField, token);
		}

		/// <summary>
		/// Изменяет параметр: начинает изменение, выполняет действие и сохраняет параметр.
		/// </summary>
		public void Modify(Action<GlobalParameter> action, bool cancelOnError = true, bool reload = false, bool applyChanges = false)
		{
			ReferenceObjectExtensions.Modify(this, action, cancelOnError, reload, applyChanges);
		}

		protected override string ToStringBase()
		{
			return Name.Value;
		}
	}

	/// <summary>
	/// Системный справочник "Глобальные параметры".
	/// </summary>
	public class GlobalParameterReference : SpecialReference<GlobalParameter>
	{
		/// <summary>
		/// Keys of this build (no stored structure names such a parameter): a version 5 UUID (URL
		/// namespace) of the member's full name.
		/// </summary>
		public static class Keys
		{
			/// <summary>
			/// Параметр с формулой пути к рабочей папке клиента.
			/// </summary>
			public static readonly Guid WorkingFolderPath = new Guid("68abd005-e943-5b50-9645-8d227a0bc4e8");

			/// <summary>
			/// Параметр с идентификатором (GUID) общего календаря.
			/// </summary>
			public static readonly Guid GlobalCalendar = new Guid("78622a97-937e-5a99-b398-e4312c1faca9");

			/// <summary>
			/// Логический параметр: не проверять наличие дочерних объектов при загрузке объектов справочников.
			/// </summary>
			public static readonly Guid OmitHasChildrenCheck = new Guid("27dfcacb-fa4d-5054-8a3b-899d0f98dd3d");

			/// <summary>
			/// Логический параметр: не проверять наличие дочерних объектов при загрузке объектов каталогов.
			/// </summary>
			public static readonly Guid OmitHasChildrenCheckInCatalogs = new Guid("00827d48-469f-5d04-b564-77f74fbc84b4");
		}

		private bool? _omitHasChildrenCheck;
		private bool? _omitHasChildrenCheckInCatalogs;

		internal class Factory : SpecialReferenceFactory<GlobalParameterReference, GlobalParameterTypes>
		{
			public override GlobalParameterReference CreateReference(ParameterGroup masterGroup)
			{
				return new GlobalParameterReference(masterGroup);
			}

			public override GlobalParameterTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new GlobalParameterTypes(masterGroup);
			}
		}

		public GlobalParameterReference(ServerConnection connection) : base(connection, SystemParameterGroups.GlobalParameters)
		{
		}

		private GlobalParameterReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		public new GlobalParameterTypes Classes => (GlobalParameterTypes)base.Classes;

		/// <summary>
		/// Формула пути к рабочей папке клиента, если она задана глобальным параметром.
		/// </summary>
		public FormulaMacro WorkingFolderPath => CreateFormula(Find(Keys.WorkingFolderPath)?.Value);

		/// <summary>
		/// Асинхронно получает формулу пути к рабочей папке клиента, если она задана глобальным параметром.
		/// </summary>
		public async ValueTask<FormulaMacro> GetWorkingFolderPathAsync(CancellationToken token = default)
		{
			GlobalParameter parameter = await FindAsync(Keys.WorkingFolderPath, token).ConfigureAwait(false);

			return parameter is null ? null : CreateFormula(await parameter.GetValueAsync(token).ConfigureAwait(false));
		}

		/// <summary>
		/// Общий календарь: объект справочника календарей, идентификатор которого задан глобальным параметром.
		/// </summary>
		public CalendarReferenceObject GlobalCalendar
		{
			get
			{
				return Guid.TryParse(Find(Keys.GlobalCalendar)?.Value?.Value as string, out Guid calendarGuid)
					? new CalendarReference(Connection).Find(calendarGuid)
					: null;
			}
		}

		/// <summary>
		/// Включено ли глобальным параметром загрузка объектов без проверки наличия дочерних
		/// (для каталогов и для прочих справочников свой параметр). The value is read once.
		/// </summary>
		public bool IsOmitHasChildrenCheckEnabled(bool isCatalog)
		{
			if (isCatalog)
				return _omitHasChildrenCheckInCatalogs ??= IsEnabled(Find(Keys.OmitHasChildrenCheckInCatalogs)?.Value);

			return _omitHasChildrenCheck ??= IsEnabled(Find(Keys.OmitHasChildrenCheck)?.Value);
		}

		/// <summary>
		/// Асинхронно определяет, включена ли глобальным параметром загрузка объектов без проверки
		/// наличия дочерних.
		/// </summary>
		public async ValueTask<bool> IsOmitHasChildrenCheckEnabledAsync(bool isCatalog, CancellationToken token = default)
		{
			bool? value = isCatalog ? _omitHasChildrenCheckInCatalogs : _omitHasChildrenCheck;
			if (value.HasValue)
				return value.Value;

			GlobalParameter parameter = await FindAsync(isCatalog ? Keys.OmitHasChildrenCheckInCatalogs : Keys.OmitHasChildrenCheck, token).ConfigureAwait(false);
			bool enabled = IsEnabled(parameter is null ? null : await parameter.GetValueAsync(token).ConfigureAwait(false));

			if (isCatalog)
				_omitHasChildrenCheckInCatalogs = enabled;
			else
				_omitHasChildrenCheck = enabled;

			return enabled;
		}

		private static bool IsEnabled(Parameter value)
		{
			return value?.Value is bool enabled && enabled;
		}

		private static FormulaMacro CreateFormula(Parameter value)
		{
			string formula = value?.Value as string;

			return string.IsNullOrWhiteSpace(formula) ? null : new FormulaMacro(formula);
		}

		/// <summary>
		/// Находит глобальный параметр по имени.
		/// </summary>
		public override GlobalParameter Find(string name)
		{
			return string.IsNullOrEmpty(name) ? null : FindOne(GlobalParameter.Fields.Name, name);
		}

		/// <summary>
		/// Асинхронно находит глобальный параметр по имени.
		/// </summary>
		public override async ValueTask<GlobalParameter> FindAsync(string name, CancellationToken token = default)
		{
			return string.IsNullOrEmpty(name) ? null : await FindOneAsync(GlobalParameter.Fields.Name, name, token).ConfigureAwait(false);
		}

		protected override GlobalParameter CreateReferenceObjectForClass(ClassObject classObject)
		{
			return classObject is GlobalParameterType ? new GlobalParameter(this) : null;
		}
	}
}
