using System;
using System.Activities;
using System.ComponentModel;
using SelroLia.DOCs.Common.Plugins;
using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Base;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.DataExchange;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.Plugins;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Resources.Strings;
using MacroContext = SelroLia.DOCs.Model.Macros.MacroContext;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
	/// <summary>
	/// Представляет действие, которое показывает окно сообщения с текстом.
	/// </summary>
	public sealed class ShowMessageActivity : NativeActivity
	{
		/// <summary>
		/// Содержит название действия.
		/// </summary>
		public static readonly string Name = Texts.ShowMessageText;

		/// <summary>
		/// Expected number of child completions still outstanding; set in Execute and counted down
		/// by CheckAllActivityCompleted, so the box is shown only after the last child finishes.
		/// </summary>
		private readonly Variable<int> _countExecute;
		private readonly Variable<string> _captionText;
		private readonly Variable<string> _messageText;

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ShowMessageActivity"/>.
		/// </summary>
		public ShowMessageActivity()
		{
			DisplayName = Name;
			_countExecute = new Variable<int>("CountExecute");
			// Caption starts empty so that, when Caption is not set or evaluates to null, the
			// message box gets an empty caption rather than null.
			_captionText = new Variable<string>("CaptionText", String.Empty);
			// Message starts empty for the same reason: a null Message result leaves the text as
			// an empty string.
			_messageText = new Variable<string>("MessageText", String.Empty);
		}

		/// <summary>
		/// Получает или задает заголовок окна.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		[ActivityExpression]
		public Activity<object> Caption { get; set; }

		/// <summary>
		/// Получает или задает текст сообщения.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		[ActivityExpression]
		public Activity<object> Message { get; set; }

		protected override void CacheMetadata(NativeActivityMetadata metadata)
		{
			// Message is checked here and scheduled unconditionally in Execute, while Caption may
			// be absent.
			metadata.VerifyActivity(Message, Texts.TextMessageText, false);

			// Implementation variables must be declared here, or Get and Set on them fail at run
			// time because the runtime never allocated their storage.
			metadata.AddImplementationVariable(_countExecute);
			metadata.AddImplementationVariable(_captionText);
			metadata.AddImplementationVariable(_messageText);

			base.CacheMetadata(metadata);
		}

		/// <summary>
		/// Caption and Message run as scheduled children, so the dialog can only appear once both
		/// results have arrived. With a caption the counter is 2, without one it is 1.
		/// </summary>
		protected override void Execute(NativeActivityContext context)
		{
			// Определяем количество дочерних действий.
			int countExecute = Caption == null ? 1 : 2;
			// The counter must be stored before anything is scheduled, because each completion
			// callback reads it.
			_countExecute.Set(context, countExecute);

			if (Caption != null)
			{
				// Выполняем дочернее действие для заголовка.
				context.ScheduleActivity(Caption, OnActivityCaptionCompleted);
			}

			// Выполняем дочернее действие для сообщения.
			context.ScheduleActivity(Message, OnActivityMessageCompleted);
		}

		/// <summary>
		/// A null caption result leaves the previous value, initially the empty string, in place.
		/// </summary>
		private void OnActivityCaptionCompleted(NativeActivityContext context, ActivityInstance completedInstance, object result)
		{
			if (result is not null)
			{
				_captionText.Set(context, result.ToString());
			}

			// Проверяем, все ли дочернии действия выполнены.
			context.CheckAllActivityCompleted(_countExecute, OnAllActivityCompleted);
		}

		/// <summary>
		/// Completion order of the two children is not assumed; whichever finishes last triggers
		/// OnAllActivityCompleted.
		/// </summary>
		private void OnActivityMessageCompleted(NativeActivityContext context, ActivityInstance completedInstance, object result)
		{
			if (result is not null)
			{
				_messageText.Set(context, result.ToString());
			}

			// Проверяем, все ли дочернии действия выполнены.
			context.CheckAllActivityCompleted(_countExecute, OnAllActivityCompleted);
		}

		/// <summary>
		/// Runs once, after all expected children have completed, and reads both texts from
		/// workflow variables.
		/// </summary>
		private void OnAllActivityCompleted(NativeActivityContext context)
		{
			// Получаем и используем контекст выполнения макроса.
			// Выводим окно сообщения.
			context.GetMacroContext().ShowMessage(_captionText.Get(context), _messageText.Get(context));
		}
	}

	/// <summary>
	/// Представляет действие, которое показывает диалоговое окно с заголовком «Вопрос», текстом сообщения и кнопками 
	/// «Да» и «Нет».
	/// </summary>
	public sealed class ShowQuestionActivity : NativeActivity<object>
	{
		/// <summary>
		/// Содержит название действия.
		/// </summary>
		public static readonly string Name = Texts.ShowQuestionText;

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ShowQuestionActivity"/>.
		/// </summary>
		public ShowQuestionActivity()
		{
			DisplayName = Name;
		}

		/// <summary>
		/// Получает или задает текст сообщения.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		[ActivityExpression]
		public Activity<object> Message { get; set; }

		protected override void CacheMetadata(NativeActivityMetadata metadata)
		{
			metadata.VerifyActivity(Message, Texts.TextMessageText, false);

			base.CacheMetadata(metadata);
		}

		protected override void Execute(NativeActivityContext context)
		{
			// Выполняем дочернее действие.
			context.ScheduleActivity(Message, OnActivityMessageCompleted);
		}

		private void OnActivityMessageCompleted(NativeActivityContext context, ActivityInstance completedInstance, object result)
		{
			// A null result becomes an empty message, so the question dialog is always given a
			// non-null string.
			string message = result?.ToString() ?? String.Empty;

			// Получаем и используем контекст выполнения макроса.
			// Выводим окно сообщения.
			var isYes = context.GetMacroContext().ShowQuestion(message);

			// The yes/no answer is the activity result, typed as object so it can feed other
			// flowchart expressions.
			Result.Set(context, isYes);
		}
	}

	/// <summary>
	/// Представляет действие, которое присваивает значение переменной фильтра.
	/// </summary>
	public sealed class AssignFilterVariableActivity : NativeActivity
	{
		/// <summary>
		/// Содержит название действия.
		/// </summary>
		public static readonly string Name = Texts.AssignValueToFilterVariableText;

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="AssignFilterVariableActivity"/>.
		/// </summary>
		public AssignFilterVariableActivity()
		{
			DisplayName = Name;
		}

		/// <summary>
		/// Получает или задает переменную фильтра.
		/// </summary>
		[DefaultValue(null)]
		public InArgument<string> Variable { get; set; }

		/// <summary>
		/// Получает или задает значение переменной фильтра.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		[ActivityExpression]
		public Activity<object> Value { get; set; }

		protected override void CacheMetadata(NativeActivityMetadata metadata)
		{
			metadata.VerifyArgument(Variable, Texts.Variable, false);
			metadata.VerifyActivity(Value, Texts.ValueText, false);

			base.CacheMetadata(metadata);
		}

		protected override void Execute(NativeActivityContext context)
		{
			// Выполняем дочернее действие.
			context.ScheduleActivity(Value, OnActivityCompleted);
		}

		/// <summary>
		/// The value expression is evaluated first; the variable name is read only afterwards, in
		/// the completion callback.
		/// </summary>
		private void OnActivityCompleted(NativeActivityContext context, ActivityInstance completedInstance, object result)
		{
			// Any failure, including an unknown or null variable name, is wrapped in
			// ActivityException so the error names this activity.
			try
			{
				string variable = Variable.Get(context);

				// Получаем и используем провайдер данных выполнения.
				// Устанавливаем значение переменной фильтра.
				context.GetMacroProvider().FilterVariable[variable] = result;
			}
			catch (Exception exception)
			{
				throw new ActivityException(this, exception);
			}
		}
	}

	/// <summary>
	/// Предоставляет змененный вручную параметр.
	/// </summary>
	public sealed class ChangedLinkActivity : CodeActivity<object>
	{
		/// <summary>
		/// Содержит название действия.
		/// </summary>
		public static readonly string Name = Texts.ChangedLinkText;

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ChangedLinkActivity"/>.
		/// </summary>
		public ChangedLinkActivity()
		{
			DisplayName = Name;
		}

		/// <summary>
		/// Changed link value from the provider, if any.
		/// </summary>
		protected override object Execute(CodeActivityContext context)
		{
			try
			{
				// Получаем и используем провайдер данных.
				string result = context.GetMacroProvider().ChangedLink;

				// Null, empty and whitespace-only values all become null, so downstream branches
				// test only for null.
				return String.IsNullOrWhiteSpace(result) ? null : result;
			}
			catch (Exception exception)
			{
				throw new ActivityException(this, exception);
			}
		}
	}

	/// <summary>
	/// Предоставляет вручную измененный параметр.
	/// </summary>
	public sealed class ChangedParameterActivity : CodeActivity<object>
	{
		/// <summary>
		/// Содержит название действия.
		/// </summary>
		public static readonly string Name = Texts.ChangedParameterText;

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ChangedParameterActivity"/>.
		/// </summary>
		public ChangedParameterActivity()
		{
			DisplayName = Name;
		}

		/// <summary>
		/// Changed parameter value from the provider, if any.
		/// </summary>
		protected override object Execute(CodeActivityContext context)
		{
			try
			{
				// Получаем и используем провайдер данных.
				string result = context.GetMacroProvider().ChangedParameter;

				// Whitespace-only names are treated the same as no changed parameter: the result
				// is null.
				return String.IsNullOrWhiteSpace(result) ? null : result;
			}
			catch (Exception exception)
			{
				throw new ActivityException(this, exception);
			}
		}
	}

	/// <summary>
	/// Предоставляет связь объекта иерархии.
	/// </summary>
	public sealed class CurrentHierarchyLinkActivity : CodeActivity<object>
	{
		/// <summary>
		/// Содержит название действия.
		/// </summary>
		public static readonly string Name = Texts.CurrentHierarchyLinkText;

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="CurrentHierarchyLinkActivity"/>.
		/// </summary>
		public CurrentHierarchyLinkActivity()
		{
			DisplayName = Name;
		}

		protected override object Execute(CodeActivityContext context)
		{
			try
			{
				// Получаем и используем провайдер данных.
				// Получаем текущую связь иерархии.
				return context.GetMacroProvider().GetCurrentHierarchyLink();
			}
			catch (Exception exception)
			{
				throw new ActivityException(this, exception);
			}
		}
	}

	/// <summary>
	/// Предоставляет текущий объект.
	/// </summary>
	public sealed class CurrentObjectActivity : CodeActivity<object>
	{
		/// <summary>
		/// Содержит название действия.
		/// </summary>
		public static readonly string Name = Texts.CurrentObjectText;

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="CurrentObjectActivity"/>.
		/// </summary>
		public CurrentObjectActivity()
		{
			DisplayName = Name;
		}

		protected override object Execute(CodeActivityContext context)
		{
			try
			{
				// Получаем и используем провайдер данных.
				// Получаем текущий объект.
				return context.GetMacroProvider().GetCurrentObject();
			}
			catch (Exception exception)
			{
				throw new ActivityException(this, exception);
			}
		}
	}

	/// <summary>
	/// Предоставляет текущий объект модели, с которым работает пользователь.
	/// </summary>
	public sealed class CurrentUserActivity : CodeActivity<object>
	{
		/// <summary>
		/// Содержит название действия.
		/// </summary>
		public static readonly string Name = Texts.CurrentUserText;

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="CurrentUserActivity"/>.
		/// </summary>
		public CurrentUserActivity()
		{
			DisplayName = Name;
		}

		protected override object Execute(CodeActivityContext context)
		{
			try
			{
				// Получаем и используем провайдер данных выполнения.
				// Получаем текущего пользователя.
				return context.GetMacroProvider().GetCurrentUser();
			}
			catch (Exception exception)
			{
				throw new ActivityException(this, exception);
			}
		}
	}

	/// <summary>
	/// Предоставляет значение переменной фильтра.
	/// </summary>
	public sealed class FilterVariableActivity : CodeActivity<object>
	{
		/// <summary>
		/// Содержит название действия.
		/// </summary>
		public static readonly string Name = Texts.GetFilterVariableValueText;

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="FilterVariableActivity"/>.
		/// </summary>
		public FilterVariableActivity()
		{
			DisplayName = Name;
		}

		/// <summary>
		/// Получает или задает переменную фильтра.
		/// </summary>
		[DefaultValue(null)]
		public InArgument<string> Variable { get; set; }

		protected override void CacheMetadata(CodeActivityMetadata metadata)
		{
			metadata.VerifyArgument(Variable, Texts.Variable, false);

			base.CacheMetadata(metadata);
		}

		/// <summary>
		/// Reads a filter variable by name. Errors raised by the lookup, such as an unknown name,
		/// are wrapped with this activity as the source.
		/// </summary>
		protected override object Execute(CodeActivityContext context)
		{
			try
			{
				string variable = Variable.Get(context);

				// Получаем и используем провайдер данных.
				// Получаем значение переменной фильтра.
				return context.GetMacroProvider().FilterVariable[variable];
			}
			catch (Exception exception)
			{
				throw new ActivityException(this, exception);
			}
		}
	}

	/// <summary>
	/// Предоставляет контекст выполнения макроса.
	/// </summary>
	public sealed class MacroContextActivity : CodeActivity<object>
	{
		/// <summary>
		/// Содержит название действия.
		/// </summary>
		public static readonly string Name = Texts.ContextText;

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="MacroContextActivity"/>.
		/// </summary>
		public MacroContextActivity()
		{
			DisplayName = Name;
		}

		protected override object Execute(CodeActivityContext context)
		{
			try
			{
				// Получаем и используем контекст выполнения макроса.
				return context.GetMacroContext();
			}
			catch (Exception exception)
			{
				throw new ActivityException(this, exception);
			}
		}
	}

	/// <summary>
	/// Представляет действие, которое сохраняет изменения объекта.
	/// </summary>
	public sealed class SaveAllActivity : CodeActivity
	{
		/// <summary>
		/// Содержит название действия.
		/// </summary>
		public static readonly string Name = Texts.SaveAllText;

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="SaveAllActivity"/>.
		/// </summary>
		public SaveAllActivity()
		{
			DisplayName = Name;
			// Defaults set in the constructor match the DefaultValue attributes, so an unset
			// argument yields false rather than relying on designer serialization.
			CheckIn = new InArgument<bool>(false);
			ExecuteCallback = new InArgument<bool>(false);
		}

		/// <summary>
		/// Получает или задает признак, определяющий, следует ли освободить файл из рабочего каталога.
		/// </summary>
		[DefaultValue(false)]
		public InArgument<bool> CheckIn { get; set; }

		/// <summary>
		/// Получает или задает комментарий.
		/// </summary>
		[DefaultValue(null)]
		public InArgument<string> Comment { get; set; }

		/// <summary>
		/// Получает или задает признак, определяющий, следует ли выполнить обратный вызов.
		/// </summary>
		[DefaultValue(false)]
		public InArgument<bool> ExecuteCallback { get; set; }

		/// <summary>
		/// Comment has no default and may be null; it is passed to SaveAll unchanged.
		/// </summary>
		protected override void Execute(CodeActivityContext context)
		{
			try
			{
				bool checkIn = CheckIn.Get(context);
				string comment = Comment.Get(context);
				bool executeCallback = ExecuteCallback.Get(context);

				// Получаем и юзаем контекст выполнения макроса.
				// Сохраняем все.
				context.GetMacroContext().SaveAll(checkIn, comment, executeCallback);
			}
			catch (Exception exception)
			{
				throw new ActivityException(this, exception);
			}
		}
	}

	/// <summary>
	/// Представляет действие, которое запускает импорт данных.
	/// </summary>
	public sealed class RunDataExchangeActivity : SequenceResultActivityReturnBase
	{
		/// <summary>
		/// Содержит название действия.
		/// </summary>
		public static readonly string Name = Texts.RunDataExchange;

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="RunDataExchangeActivity"/>.
		/// </summary>
		public RunDataExchangeActivity()
		{
			DisplayName = Name;
			// Defaults for the data-exchange flags. AllowProcessingList and ReloadObjects default
			// to true; the other flags default to false.
			AdvancedLogging = new InArgument<bool>(false);
			OnlyChildrenObjects = new InArgument<bool>(false);
			Deleting = new InArgument<bool>(false);
			UsePackage = new InArgument<bool>(false);
			AllowProcessingList = new InArgument<bool>(true);
			ReloadObjects = new InArgument<bool>(true);
		}

		/// <summary>
		/// Получает или задает описание связи между объектом системы и учётной записью пользователя в базах данных с внешних серверов.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<string> MasterDataBinding { get; set; }

		/// <summary>
		/// Получает или задает имя правила заполнения ссылочных параметров.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<string> ReferenceRule { get; set; }

		/// <summary>
		/// Получает или задает признак, определяющий, является ли операция чтением или записью.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<bool> IsImport { get; set; }

		/// <summary>
		/// Получает или задает размер пакета запроса при чтении.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<int?> ReadPacketSize { get; set; }

		/// <summary>
		/// Получает или задает размер пакета запроса при записи.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<int?> WritePacketSize { get; set; }

		/// <summary>
		/// Получает или задает признак, определяющий, следует ли отображать окно подтверждения в случае расхождения параметров.
		/// </summary>
		/// <remarks>Используется только при записи (<see cref="IsImport"/> определяет false).</remarks>
		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<bool> ShowDialog { get; set; }

		/// <summary>
		/// Получает или задает признак, определяющий, нужно ли записывать в лог файл расширенную информацию.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<bool> AdvancedLogging { get; set; }

		/// <summary>
		/// Получает или задает путь до файла с данными, работа с которым ведётся через файловую систему.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<string> FilePath { get; set; }

		/// <summary>
		/// Получает или задает полное имя ссылочного типа.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<string> ReferenceName { get; set; }

		/// <summary>
		/// Получает или задает фильтр для работы со ссылочным типом.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<string> FilterString { get; set; }

		/// <summary>
		/// Получает или задает указатель на корневой объект, который является частью иерархии объектов.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<string> RootObject { get; set; }

		/// <summary>
		/// Получает или задает признак, определяющий, включать ли в выборку объекты, отфильтрованные по иерархии.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<bool> OnlyChildrenObjects { get; set; }

		/// <summary>
		/// Получает или задает количество запрашиваемых объектов.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<int> Count { get; set; }

		/// <summary>
		/// Получает или задает число запрашиваемых объектов, с которого начинается обработка запроса.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<int> Offset { get; set; }

		/// <summary>
		/// Получает или задает функциональный каталог для подключения функциональной роли.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<string> CatalogFolder { get; set; }

		/// <summary>
		/// Получает или задает выбранный объект для присоединения импорта рабочей области.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		[VariableExpression]
		public InArgument<string> AttachToObject { get; set; }

		/// <summary>
		/// Получает или задает признак, определяющий, необходимо ли выполнить процесс удаления.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<bool> Deleting { get; set; }

		/// <summary>
		/// Получает или задает имя сервера.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<string> Server { get; set; }

		/// <summary>
		/// Получает или задает признак, определяющий, будут ли наборы импорта фиксированы в пакете.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<bool> UsePackage { get; set; }

		/// <summary>
		/// Получает или задает признак, определяющий, разрешена ли обработка внешних объектов.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<bool> AllowProcessingList { get; set; }

		/// <summary>
		/// Получает или задает признак, определяющий, следует ли обновить объекты системы в соответствии с измененными 
		/// внешними сущностями после выполнения импорта.
		/// </summary>
		/// <remarks>Эта опция доступна только на импорте.</remarks>
		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<bool> ReloadObjects { get; set; }

		/// <summary>
		/// Получает или задает признак, определяющий, следует ли отображать диалоговое окно.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<bool> ShowWaitingDialog { get; set; }

		/// <summary>
		/// Gets or sets connection string.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<string> ConnectionString { get; set; }


		/// <summary>
		/// Gets or sets flag states need to save structure.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<bool> OnlyStructure { get; set; }

		/// <summary>
		/// Collects every argument into one DataExchangeRunSettings object and runs the exchange.
		/// The accessor it returns becomes the activity result.
		/// </summary>
		protected override void ExecuteActivity(NativeActivityContext context)
		{
			try
			{
				// Получаем контекст выполнения макроса.
				MacroContext macroContext = context.GetMacroContext();
				// The settings receive the runtime type of the provider, not the provider instance
				// itself.
				Type expressionContextType = context.GetMacroProvider().GetType();

				string masterDataBinding = MasterDataBinding.Get(context);
				string referenceRule = ReferenceRule.Get(context);
				bool isImport = IsImport.Get(context);
				int? readPacketSize = ReadPacketSize.Get(context);
				int? writePacketSize = WritePacketSize.Get(context);
				bool showDialog = ShowDialog.Get(context);
				bool advancedLogging = AdvancedLogging.Get(context);
				string filePath = FilePath.Get(context);
				string referenceName = ReferenceName.Get(context);
				string filterString = FilterString.Get(context);
				// RootObject is read as a variable value; anything that is not an ObjectAccessor
				// gives a null root reference.
				var rootObjectAccessor = ActivityDataHelper.GetVariableValue(context, RootObject, false) as ObjectAccessor;
				ReferenceObject reference = rootObjectAccessor?.Object;
				bool onlyChildrenObjects = OnlyChildrenObjects.Get(context);
				int count = Count.Get(context);
				int offset = Offset.Get(context);
				string catalogFolder = CatalogFolder.Get(context);
				var attachToObjectAccessor = ActivityDataHelper.GetVariableValue(context, AttachToObject, false) as ObjectAccessor;
				// At most one attach target is supported; with no accessor the array stays null
				// rather than empty.
				ReferenceObject[] attachToObjects = attachToObjectAccessor != null ? new[] { attachToObjectAccessor.Object } : null;
				bool deleting = Deleting.Get(context);
				string server = Server.Get(context);
				bool usePackage = UsePackage.Get(context);
				bool allowProcessingList = AllowProcessingList.Get(context);
				bool reloadObjects = ReloadObjects.Get(context);
				bool showWaitingDialog = ShowWaitingDialog.Get(context);
				string connectionString = ConnectionString.Get(context);
				bool onlyStructure = OnlyStructure.Get(context);

				// Results of the child activities from the base class are unwrapped: an
				// ObjectAccessor is replaced by its Object, and other values pass through. An
				// accessor whose Object is null keeps the accessor itself.
				var getObjects = new object[ActivitiesResult.Count];
				for (var i = 0; i < getObjects.Length; i++)
				{
					var obj = ActivitiesResult[i];
					getObjects[i] = (obj as ObjectAccessor)?.Object ?? obj;
				}

				// Arguments are positional, so their order must match the DataExchangeRunSettings
				// constructor. The three null slots are passed explicitly as null.
				var settings = new DataExchangeRunSettings(macroContext, expressionContextType, masterDataBinding, referenceRule, isImport,
					showDialog, advancedLogging, filePath, usePackage, referenceName, filterString, reference, onlyChildrenObjects,
					getObjects, catalogFolder, null, attachToObjects, readPacketSize, writePacketSize,
					count, offset, null, deleting, server, allowProcessingList, reloadObjects,
					showWaitingDialog, null, connectionString, onlyStructure);

				// The implementation is created at run time from the DataExchange additional
				// assembly, so this project has no compile-time reference to it.
				var accessor = ObjectCreator.CreateObject<IDataExchangeAccessor>(AdditionalAssemblies.DataExchange).Run(settings);

				Result.Set(context, accessor);
			}
			catch (Exception exception)
			{
				throw new ActivityException(this, exception);
			}
		}
	}

	/// <summary>
	/// Предоставляет связь объекта иерархии.
	/// </summary>
	public sealed class CreateHierarchyLinkActivity : CodeActivity<object>
	{
		/// <summary>
		/// Содержит название действия.
		/// </summary>
		public static readonly string Name = Texts.CreateHierarchyLinkText;

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="CreateHierarchyLinkActivity"/>.
		/// </summary>
		public CreateHierarchyLinkActivity()
		{
			DisplayName = Name;
		}

		/// <summary>
		/// Получает или задает родительский объект связи.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		[VariableExpression]
		public InArgument<string> ParentObject { get; set; }

		/// <summary>
		/// Получает или задает дочерний объект связи.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		[VariableExpression]
		public InArgument<string> ChildObject { get; set; }

		protected override void CacheMetadata(CodeActivityMetadata metadata)
		{
			metadata.VerifyAccessorVariable(ParentObject, Texts.ParentObjectText, false);
			metadata.VerifyAccessorVariable(ChildObject, Texts.ChildObjectText, false);

			base.CacheMetadata(metadata);
		}

		/// <summary>
		/// Creates a parent-to-child link and registers it through the macro context.
		/// </summary>
		protected override object Execute(CodeActivityContext context)
		{
			try
			{
				// Passing true to the helper makes both objects required for the link to be built.
				var parent = ActivityDataHelper.GetReferenceObjectValue(context, ParentObject, true);
				var child = ActivityDataHelper.GetReferenceObjectValue(context, ChildObject, true);

				// The link is built from the parent side; the returned link object is what the
				// macro context registers.
				var result = parent.CreateChildLink(child);

				// The value returned to the flowchart comes from the macro context, not the raw
				// link.
				return context.GetMacroContext().CreateHierarchyLink(result);
			}
			catch (Exception exception)
			{
				throw new ActivityException(this, exception);
			}
		}
	}
}
