/*
 * Provides the API that macro code calls, as an abstract base whose members find, create, copy and
 * link objects, show dialogs and messages, refresh views, save or cancel changes, write to the log
 * and stop the running macro, mostly by forwarding to the MacroContext given at construction.
 * Accessors for the current object, user, configuration, hierarchy link, object instance and
 * window are created on first read and cached in private fields, while selections, search results,
 * dialogs and filter variables are fetched again on each call. Almost every English member has a
 * Russian counterpart, tagged with Key = nameof of the English member, which either calls the
 * English member or makes the same Context call with Russian-named wrapper types. A counterpart
 * and its English member can write the same cache field, so the runtime type of the cached
 * accessor decides whether a read reuses it or replaces it. Run is a virtual, empty hook for
 * derived classes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Layout;
using Types = SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros
{
	/// <summary>
	/// Abstract, so only a derived class can be instantiated; the protected constructor makes that
	/// class pass a MacroContext up, and every member below then works against that single context.
	/// </summary>
	public abstract class MacroProvider
	{
		/// <summary>
		/// Lazily created accessors. Each starts null and is filled on the first read of its
		/// property; a factory that returns null leaves the field null, so the next read calls the
		/// factory again instead of caching the null.
		/// </summary>
		private GlobalParameterAccessor _global;
		/// <summary>
		/// The current-configuration, current-object, hierarchy-link, user and object-instance
		/// fields are typed as base accessors because an English property and its Russian twin
		/// store differently typed wrappers in the same field.
		/// </summary>
		private ConfigurationSettingsAccessor _currentConfigurationSettings;
		private ObjectAccessor _currentObject;
		private HierarchyLinkAccessor _currentHierarchyLink;
		private UserObjectAccessor _currentUser;
		private ObjectInstanceAccessor _currentObjectInstance;
		private NomenclatureReferenceAccessor _nomenclature;
		private ProgressIndicatorAccessor _progressIndicator;
		private BusinessProcessesReferenceAccessor _businessProcesses;
		private DataExchangeAccessor _dataExchange;
		private ProjectManagementReferenceAccessor _projectManagement;
		private WaitingDialogAccessor _waitingDialog;
		/// <summary>
		/// Shared by CurrentWindow and ТекущееОкно; each getter checks the runtime type of what is
		/// stored before reusing it.
		/// </summary>
		private WindowAccessor _currentWindow;
		private ChancelleryReferenceAccessor _chancellery;
		private ReportReferenceAccessor _reports;

		/// <summary>
		/// Rejecting a null context here means no member below needs its own null check before
		/// dereferencing Context.
		/// </summary>
		protected MacroProvider(MacroContext context)
		{
			Context = context ?? throw new ArgumentNullException(nameof(context));
		}

		/// <summary>
		/// Set once in the constructor and never replaced, so every accessor cached by this
		/// provider was built from this same context.
		/// </summary>
		public MacroContext Context { get; }

		/// <summary>
		/// Returns the cached accessor when it already is a T; otherwise calls objectCreator,
		/// stores the result in the caller's field through ref and casts it back. A field holding a
		/// base ObjectAccessor that is not a T is overwritten, and a creator returning null leaves
		/// the field null.
		/// </summary>
		protected static T GetOrAddObj<T>(ref ObjectAccessor @object, Func<T> objectCreator) 
			where T : ObjectAccessor
		{
			return (@object as T) ?? (T)(@object = objectCreator());
		}

		/// <summary>
		/// Same get-or-create step for a MailTaskAccessor field; the ref parameter lets one helper
		/// serve any field of that type.
		/// </summary>
		protected static T GetOrAddObj<T>(ref MailTaskAccessor mailTask, Func<T> objectCreator) 
			where T : MailTaskAccessor
		{
			return (mailTask as T) ?? (T)(mailTask = objectCreator());
		}

		/// <summary>
		/// Reuses the cached accessor only if it is a ConfSettings. If the field is null or holds a
		/// wrapper of another type, such as one stored by ТекущаяКонфигурация, a new accessor is
		/// made through Context and overwrites the shared field.
		/// </summary>
		[Types.Info(Types.Language.EN, "Current Configuration")]
		public ConfSettings CurrentConfiguration => _currentConfigurationSettings as ConfSettings ??
													(ConfSettings)(_currentConfigurationSettings =
														Context.CreateConfigurationSettingsAccessor(ConfSettings.CreateInstance));

		/// <summary>
		/// Created through Context with a null first argument and a false flag. Only a cached
		/// RefObj is returned as is; anything else in the shared field is replaced, and
		/// ТекущийОбъект applies the mirror rule to the same field.
		/// </summary>
		[Types.Info(Types.Language.EN, "Current Object")]
		public RefObj CurrentObject => _currentObject as RefObj ??
										(RefObj)(_currentObject = Context.CreateObjectAccessor<RefObj>(null, RefObj.CreateInstance, false));

		/// <summary>
		/// Same reuse rule as CurrentObject, on the field shared with ТекущийЭкземплярОбъекта.
		/// </summary>
		[Types.Info(Types.Language.EN, "Current Object Instance")]
		public RefObjInstance CurrentObjectInstance => _currentObjectInstance as RefObjInstance ??
														(RefObjInstance)(_currentObjectInstance = Context.CreateObjectInstanceAccessor<RefObjInstance>(null, RefObjInstance.CreateInstance));

		/// <summary>
		/// Not cached: each read calls Context.GetSelectedObjects again and returns whatever
		/// Context reports at that moment.
		/// </summary>
		[Types.Info(Types.Language.EN, "Selected Objects")]
		public RefObjList SelectedObjects => Context.GetSelectedObjects<RefObj, RefObjList>();

		/// <summary>
		/// Same reuse rule as CurrentObject, on the field shared with ТекущееПодключение.
		/// </summary>
		[Types.Info(Types.Language.EN, "Current Hierarchy Link")]
		public HierarchyLink CurrentHierarchyLink => _currentHierarchyLink as HierarchyLink ??
														(HierarchyLink)(_currentHierarchyLink = Context.CreateHierarchyLinkAccessor<HierarchyLink>(null, HierarchyLink.CreateInstance, false));

		/// <summary>
		/// Not cached, like SelectedObjects.
		/// </summary>
		[Types.Info(Types.Language.EN, "Selected hierarchy links")]
		public HierarchyLinkList SelectedHierarchyLinks => Context.GetSelectedHierarchyLinks<HierarchyLink, HierarchyLinkList>();

		/// <summary>
		/// Goes through CurrentObject, so the first read of Parameter also creates and caches the
		/// current-object accessor. The third attribute string shows the indexer form a macro uses.
		/// </summary>
		[Types.Info(Types.Language.EN, "Parameter", "Parameter[\"parameterName\"]")]
		public ParameterAccessor Parameter => CurrentObject.Parameter;

		/// <summary>
		/// Also goes through CurrentObject, with the same first-read side effect as Parameter.
		/// </summary>
		[Types.Info(Types.Language.EN)]
		public ClassObjectAccessor Class => CurrentObject.Class;

		/// <summary>
		/// Created once through Context.CreateGlobals and cached; ГлобальныйПараметр returns this
		/// same instance.
		/// </summary>
		[Types.Info(Types.Language.EN, "Global", "Global[\"parameterName\"]")]
		public GlobalParameterAccessor Global => _global ?? (_global = Context.CreateGlobals());

		/// <summary>
		/// Shared by Номенклатура and ЭСИ, which both return this property.
		/// </summary>
		[Types.Info(Types.Language.EN)]
		public NomenclatureReferenceAccessor Nomenclature => _nomenclature ?? (_nomenclature = Context.CreateNomenclatureReference());

		/// <summary>
		/// ProgressIndicator and the reference accessors that follow use the same null-coalescing
		/// cache, so each factory runs once per provider unless it returns null.
		/// </summary>
		[Types.Info(Types.Language.EN)]
		public ProgressIndicatorAccessor ProgressIndicator => _progressIndicator ?? (_progressIndicator = Context.CreateProgressIndicatorAccessor());

		[Types.Info(Types.Language.EN, "Business processes")]
		public BusinessProcessesReferenceAccessor BusinessProcesses => _businessProcesses ?? (_businessProcesses = Context.CreateBusinessProcessesReference());

		/// <summary>
		/// Passes GetType(), the runtime type of the derived macro class rather than MacroProvider,
		/// so Context receives the concrete class.
		/// </summary>
		[Types.Info(Types.Language.EN, "Data exchange")]
		public DataExchangeAccessor DataExchange => _dataExchange ?? (_dataExchange = Context.CreateDataExchangeReference(GetType()));

		[Types.Info(Types.Language.EN, "Project management")]
		public ProjectManagementReferenceAccessor ProjectManagement => _projectManagement ?? (_projectManagement = Context.CreateProjectManagementReference());

		[Types.Info(Types.Language.EN)]
		public ChancelleryReferenceAccessor Chancellery => _chancellery ?? (_chancellery = Context.CreateChancelleryReference());

		[Types.Info(Types.Language.EN, "Report provider")]
		public ReportReferenceAccessor Reports => _reports ?? (_reports = Context.CreateReportReference());

		/// <summary>
		/// Unlike the other cached accessors this one is constructed here directly with Context
		/// rather than through a Context factory, so the field is filled on the first read and
		/// never stays null.
		/// </summary>
		[Types.Info(Types.Language.EN, "Waiting dialog")]
		public WaitingDialogAccessor WaitingDialog => _waitingDialog ?? (_waitingDialog = new WaitingDialogAccessor(Context));

		/// <summary>
		/// Read straight from Context on every access; nothing is cached, so the value follows
		/// whatever Context holds at the time of the read.
		/// </summary>
		[Types.Info(Types.Language.EN, "Changed Parameter")]
		public string ChangedParameter => Context.ChangedParameterName;

		[Types.Info(Types.Language.EN, "Changed Link")]
		public string ChangedLink => Context.ChangedLinkName;

		/// <summary>
		/// Shortcut for an equality search: builds one term with the "=" operator and hands it to
		/// the single-term overload. Example: FindObject("Docs", "Code", 12) searches with the term
		/// ("Code", "=", 12).
		/// </summary>
		[Types.Info(Types.Language.EN, "Find Object (dataset, parameter, value)", EndsWithSemicolon = true)]
		public RefObj FindObject(string referenceName, string parameter, object value)
		{
			return FindObject(referenceName, SearchTerm(parameter, "=", value));
		}

		/// <summary>
		/// A null term is rejected before Context is reached. The term is wrapped in a one-element
		/// array and searched with the last flag false, which is the only difference from the
		/// matching FindLoadedObject overload, where it is true.
		/// </summary>
		[Types.Info(Types.Language.EN, "Find Object (dataset, term)", EndsWithSemicolon = true)]
		public RefObj FindObject(string referenceName, SearchTerm term)
		{
			if (term == null)
				throw new ArgumentNullException(nameof(term));

			SearchTerm[] terms = new[] { term };
			return Context.FindObject<RefObj>(referenceName, terms, RefObj.CreateInstance, false);
		}

		/// <summary>
		/// Passes the SearchTerms collection through unchanged, with the same false flag as the
		/// single-term overload.
		/// </summary>
		[Types.Info(Types.Language.EN, "Find Object (dataset, terms)", EndsWithSemicolon = true)]
		public RefObj FindObject(string referenceName, SearchTerms terms)
		{
			return Context.FindObject<RefObj>(referenceName, terms, RefObj.CreateInstance, false);
		}

		/// <summary>
		/// Asks the filter-based search for one result and takes its first element; IsNullOrEmpty
		/// covers both a null and an empty list, returning null in either case.
		/// </summary>
		[Types.Info(Types.Language.EN, "Find Object (dataset, filter)", EndsWithSemicolon = true)]
		public RefObj FindObject(string referenceName, string filter)
		{
			RefObjList objects = Context.FindObjects<RefObj, RefObjList>(referenceName, filter, 1, false, false);
			return objects.IsNullOrEmpty() ? null : objects[0];
		}

		/// <summary>
		/// Without a comment argument the stage change is sent with string.Empty, not null, as its
		/// comment; ignoreSchemeStage defaults to false and is forwarded unchanged.
		/// </summary>
		[Types.Info(Types.Language.EN, "Change Stage objects")]
		public void ChangeStageObjects(RefObjList objects, string stageName, bool ignoreSchemeStage = false)
		{
			Context.ChangeObjectsStage<RefObj, ObjectAccessorList<RefObj>>(objects, stageName, string.Empty, ignoreSchemeStage);
		}

		/// <summary>
		/// Same Context call with a caller-supplied comment; both overloads pass the list typed as
		/// ObjectAccessorList&lt;RefObj&gt;.
		/// </summary>
		[Types.Info(Types.Language.EN, "Change Stage objects")]
		public void ChangeStageObjects(RefObjList objects, string stageName, string comment, bool ignoreSchemeStage = false)
		{
			Context.ChangeObjectsStage<RefObj, ObjectAccessorList<RefObj>>(objects, stageName, comment, ignoreSchemeStage);
		}

		/// <summary>
		/// Equality shortcut, like FindObject(referenceName, parameter, value), ending in the
		/// loaded-object search.
		/// </summary>
		[Types.Info(Types.Language.EN, "Find object with the given loaded (dataset, parameter, value)", EndsWithSemicolon = true)]
		public RefObj FindLoadedObject(string referenceName, string parameter, object value)
		{
			return FindLoadedObject(referenceName, SearchTerm(parameter, "=", value));
		}

		/// <summary>
		/// Mirrors FindObject(referenceName, term) except that the last argument to
		/// Context.FindObject is true; a null term still throws first.
		/// </summary>
		[Types.Info(Types.Language.EN, "Find object with the given loaded (dataset, term)", EndsWithSemicolon = true)]
		public RefObj FindLoadedObject(string referenceName, SearchTerm term)
		{
			if (term == null)
				throw new ArgumentNullException(nameof(term));

			SearchTerm[] terms = new[] { term };
			return Context.FindObject<RefObj>(referenceName, terms, RefObj.CreateInstance, true);
		}

		/// <summary>
		/// Same as FindObject(referenceName, terms) with the last flag set to true.
		/// </summary>
		[Types.Info(Types.Language.EN, "Find object with the given loaded (dataset, terms)", EndsWithSemicolon = true)]
		public RefObj FindLoadedObject(string referenceName, SearchTerms terms)
		{
			return Context.FindObject<RefObj>(referenceName, terms, RefObj.CreateInstance, true);
		}

		/// <summary>
		/// The filter search asks for one result with the second flag true, where FindObject's
		/// filter variant passes false for both flags; ?. and FirstOrDefault turn a null or empty
		/// list into null.
		/// </summary>
		[Types.Info(Types.Language.EN, "Find object with the given loaded (dataset, filter)", EndsWithSemicolon = true)]
		public RefObj FindLoadedObject(string referenceName, string filter)
		{
			RefObjList refObjAccessor = Context.FindObjects<RefObj, RefObjList>(referenceName, filter, 1, false, true);
			return refObjAccessor?.FirstOrDefault();
		}

		/// <summary>
		/// Equality shortcut that builds one "=" term and returns the full list of matches from the
		/// single-term overload.
		/// </summary>
		[Types.Info(Types.Language.EN, "Find Objects (dataset, parameter, value)", EndsWithSemicolon = true)]
		public RefObjList FindObjects(string referenceName, string parameter, object value)
		{
			return FindObjects(referenceName, SearchTerm(parameter, "=", value));
		}

		/// <summary>
		/// A null term throws; otherwise a one-element array goes to the terms-based FindObjects,
		/// which takes no count or flags.
		/// </summary>
		[Types.Info(Types.Language.EN, "Find Objects (dataset, term)", EndsWithSemicolon = true)]
		public RefObjList FindObjects(string referenceName, SearchTerm term)
		{
			if (term == null)
				throw new ArgumentNullException(nameof(term));

			SearchTerm[] terms = new[] { term };
			return Context.FindObjects<RefObj, RefObjList>(referenceName, terms);
		}

		/// <summary>
		/// Passes -1 as the count where the single-object filter searches pass 1, and false for
		/// both flags.
		/// </summary>
		[Types.Info(Types.Language.EN, "Find Objects (dataset, filter)", EndsWithSemicolon = true)]
		public RefObjList FindObjects(string referenceName, string filter)
		{
			return Context.FindObjects<RefObj, RefObjList>(referenceName, filter, -1, false, false);
		}

		/// <summary>
		/// Hands the SearchTerms collection to Context unchanged.
		/// </summary>
		[Types.Info(Types.Language.EN, "Find Objects (dataset, terms)", EndsWithSemicolon = true)]
		public RefObjList FindObjects(string referenceName, SearchTerms terms)
		{
			return Context.FindObjects<RefObj, RefObjList>(referenceName, terms);
		}

		/// <summary>
		/// Differs from FindObject(referenceName, filter) only in the first flag, which is true
		/// here; like it, it returns the first element, or null for a null or empty list.
		/// </summary>
		[Types.Info(Types.Language.EN, "Find Prototype (dataset, filter)", EndsWithSemicolon = true)]
		public RefObj FindPrototype(string referenceName, string filter)
		{
			RefObjList objects = Context.FindObjects<RefObj, RefObjList>(referenceName, filter, 1, true, false);
			return objects.IsNullOrEmpty() ? null : objects[0];
		}

		/// <summary>
		/// Passes string.Empty as the class name and no parent. The ClassRefObj overloads pass null
		/// instead when the class is null, so an empty and a missing class name reach Context
		/// differently.
		/// </summary>
		[Types.Info(Types.Language.EN, "Create Object (dataset)", EndsWithSemicolon = true)]
		public RefObj CreateObject(string referenceName)
		{
			return CreateObject(referenceName, string.Empty, null);
		}

		/// <summary>
		/// Named class, no parent object.
		/// </summary>
		[Types.Info(Types.Language.EN, "Create Object (dataset, className)", EndsWithSemicolon = true)]
		public RefObj CreateObject(string referenceName, string className)
		{
			return CreateObject(referenceName, className, null);
		}

		/// <summary>
		/// classObject?.Name means a null class yields a null class name rather than an exception.
		/// </summary>
		[Types.Info(Types.Language.EN, "Create Object (dataset, class)", EndsWithSemicolon = true)]
		public RefObj CreateObject(string referenceName, ClassRefObj classObject)
		{
			return CreateObject(referenceName, classObject?.Name, null);
		}

		/// <summary>
		/// The string-based overloads end here; RefObj.CreateInstance is the factory Context is
		/// given for the returned RefObj.
		/// </summary>
		[Types.Info(Types.Language.EN, "Create Object (dataset, className, parent object)", EndsWithSemicolon = true)]
		public RefObj CreateObject(string referenceName, string className, ObjectAccessor parentObject)
		{
			return Context.CreateObject<RefObj>(referenceName, className, parentObject, RefObj.CreateInstance);
		}

		/// <summary>
		/// Same Context call as the string overload, taking the class name from classObject, or
		/// null when classObject is null.
		/// </summary>
		[Types.Info(Types.Language.EN, "Create Object (dataset, class, parent object)", EndsWithSemicolon = true)]
		public RefObj CreateObject(string referenceName, ClassRefObj classObject, ObjectAccessor parentObject)
		{
			return Context.CreateObject<RefObj>(referenceName, classObject?.Name, parentObject, RefObj.CreateInstance);
		}

		/// <summary>
		/// With the defaults the prototype is copied together with its children and linked
		/// prototypes and with no explicit parent; the result is built with
		/// CopiedObjects.CreateInstance.
		/// </summary>
		[Types.Info(Types.Language.EN, "Copy Object", EndsWithSemicolon = true)]
		public CopiedObjects CopyObject(ObjectAccessor prototype, ObjectAccessor parentObject = null, bool copyChildren = true, bool copyLinkedPrototypes = true)
		{
			return Context.CopyObject<CopiedObjects>(prototype, parentObject, copyChildren, copyLinkedPrototypes, CopiedObjects.CreateInstance);
		}

		/// <summary>
		/// Returns a new link wrapper from Context on each call; unlike CurrentHierarchyLink
		/// nothing is cached.
		/// </summary>
		[Types.Info(Types.Language.EN, "Create Hierarchy Link", EndsWithSemicolon = true)]
		public HierarchyLink CreateHierarchyLink(RefObj parentObject, RefObj childObject)
		{
			return Context.CreateHierarchyLink<HierarchyLink>(parentObject, childObject, HierarchyLink.CreateInstance);
		}

		/// <summary>
		/// Same reuse rule as CurrentObject, on the user field shared with ТекущийПользователь.
		/// </summary>
		[Types.Info(Types.Language.EN, "Current User")]
		public UserRefObj CurrentUser => _currentUser as UserRefObj ??
										(UserRefObj)(_currentUser = Context.CreateCurrentUserAccessor<UserRefObj>(UserRefObj.CreateInstance));

		/// <summary>
		/// The method shares its name with the SearchTerm type: calls such as SearchTerm(parameter,
		/// "=", value) above resolve to this method, while new SearchTerm(...) and type positions
		/// refer to the class. Each call builds a new term, and value defaults to null.
		/// </summary>
		[Types.Info(Types.Language.EN, "Create Search Term")]
		public SearchTerm SearchTerm(string parameter, string @operator, object value = null)
		{
			return new SearchTerm(parameter, @operator, value);
		}

		/// <summary>
		/// Forwards the text and format arguments to Context.GenerateError; Ошибка reaches this
		/// same method.
		/// </summary>
		[Types.Info(Types.Language.EN, "Error")]
		public void Error(string text, params object[] args)
		{
			Context.GenerateError(text, args);
		}

		/// <summary>
		/// When both arguments are strings, C# overload resolution prefers this overload over the
		/// object one, passing an empty args array.
		/// </summary>
		[Types.Info(Types.Language.EN, "Message")]
		public void Message(string caption, string text, params object[] args)
		{
			Context.ShowMessage(caption, text, args);
		}

		/// <summary>
		/// Reached for non-string arguments such as numbers; each is turned into text with
		/// ToString, and a null stays null instead of throwing.
		/// </summary>
		[Types.Info(Types.Language.EN)]
		public void Message(object caption, object text)
		{
			Context.ShowMessage(caption?.ToString(), text?.ToString());
		}

		/// <summary>
		/// Returns the bool from Context.ShowQuestion; QuestionWithCancel adds a null outcome.
		/// </summary>
		[Types.Info(Types.Language.EN, "Question")]
		public bool Question(string text)
		{
			return Context.ShowQuestion(text);
		}

		[Types.Info(Types.Language.EN, "Question with cancel")]
		public bool? QuestionWithCancel(string text)
		{
			return Context.ShowQuestionWithCancel(text);
		}

		/// <summary>
		/// Never returns: throws a MacroException built with no arguments, which unwinds through
		/// the macro's calls, and a catch for Exception in macro code would intercept it.
		/// </summary>
		[Types.Info(Types.Language.EN)]
		public void Break()
		{
			throw new MacroException();
		}

		/// <summary>
		/// Same as Cancel(true).
		/// </summary>
		[Types.Info(Types.Language.EN)]
		public void Cancel()
		{
			Cancel(true);
		}

		/// <summary>
		/// Throws a MacroException constructed with true, with its ShowMessage property copied from
		/// the argument.
		/// </summary>
		[Types.Info(Types.Language.EN)]
		public void Cancel(bool showMessage)
		{
			throw new MacroException(true) { ShowMessage = showMessage };
		}

		/// <summary>
		/// Blank or whitespace text throws MacroException(true) with ShowMessage left at its
		/// default. Otherwise the text goes through string.Format, because a call with the text
		/// alone passes an empty array rather than null, so literal braces must be doubled.
		/// Example: Cancel("Missing {0}", "Code") throws with the text "Missing Code".
		/// </summary>
		[Types.Info(Types.Language.EN)]
		public void Cancel(string text, params object[] args)
		{
			if (string.IsNullOrWhiteSpace(text))
				throw new MacroException(true);

			throw new MacroException(args == null ? text : string.Format(text, args), null, true);
		}

		/// <summary>
		/// showConfirmationOnCancel defaults to true; both flags go straight to
		/// Context.CloseDialog.
		/// </summary>
		[Types.Info(Types.Language.EN, "Close dialog")]
		public void CloseDialog(bool saveChanges, bool showConfirmationOnCancel = true)
		{
			Context.CloseDialog(saveChanges, showConfirmationOnCancel);
		}

		/// <summary>
		/// Forwards the event name to Context unchanged; ИнициироватьСобытие calls this method.
		/// </summary>
		[Types.Info(Types.Language.EN, "Raise Event")]
		public void RaiseEvent(string eventName)
		{
			Context.RaiseEvent(eventName);
		}

		/// <summary>
		/// Hands the macro name, optional entry point and parameters to Context and returns its
		/// object result; the wrapper factories passed are the English RefObj and HierarchyLink
		/// ones, whereas ВыполнитьМакрос passes the Russian ones.
		/// </summary>
		[Types.Info(Types.Language.EN, "Run Macro")]
		public object RunMacro(string macro, string entryPoint = null, params object[] parameters)
		{
			return Context.RunMacro<RefObj, RefObjList, HierarchyLink, HierarchyLinkList>(macro, entryPoint, RefObj.CreateInstance, HierarchyLink.CreateInstance, parameters);
		}

		#region FilterVariable

		/// <summary>
		/// Not cached: each read calls Context.CreateFilterVariableAccessor again.
		/// </summary>
		[SuppressMessage("Style", "IDE1006:Стили именования", Justification = "<Ожидание>")]
		[Types.Info(Types.Language.EN, "Filter Variable", "FilterVariable[\"variableName\"]")]
		public VariableAccessor FilterVariable => Context.CreateFilterVariableAccessor();

		#endregion

		#region UserDialog

		/// <summary>
		/// Shorthand for GetUserDialog with emptyDialog false.
		/// </summary>
		[Types.Info(Types.Language.EN, "Get User Dialog", EndsWithSemicolon = true)]
		public UserDialogObjectAccessor GetUserDialog(string userDialogTypeName)
		{
			return GetUserDialog(userDialogTypeName, false);
		}

		/// <summary>
		/// Forwards the type name and the flag, with UserDialogObjectAccessor.CreateInstance as the
		/// factory.
		/// </summary>
		[Types.Info(Types.Language.EN, "Get User Dialog", EndsWithSemicolon = true)]
		public UserDialogObjectAccessor GetUserDialog(string userDialogTypeName, bool emptyDialog)
		{
			return Context.GetUserDialog(userDialogTypeName, UserDialogObjectAccessor.CreateInstance, emptyDialog);
		}

		/// <summary>
		/// Caption defaults to an empty string, while the file and folder dialog factories below
		/// default to null; each call constructs a new dialog bound to Context.
		/// </summary>
		[Types.Info(Types.Language.EN, "Create Input Dialog")]
		public InputDialog CreateInputDialog(string caption = "")
		{
			return new InputDialog(Context, caption);
		}

		[Types.Info(Types.Language.EN, "Create Open File Dialog")]
		public OpenFileDialog CreateOpenFileDialog(string caption = null)
		{
			return new OpenFileDialog(Context, caption);
		}

		[Types.Info(Types.Language.EN, "Create Save File Dialog")]
		public SaveFileDialog CreateSaveFileDialog(string caption = null)
		{
			return new SaveFileDialog(Context, caption);
		}

		[Types.Info(Types.Language.EN, "Create Open Folder Dialog")]
		public OpenFolderDialog CreateOpenFolderDialog(string caption = null)
		{
			return new OpenFolderDialog(Context, caption);
		}

		/// <summary>
		/// Two-step construction: Context.CreateInstance makes the dialog, then Initialize binds it
		/// to Context and the reference name before it is returned. The other selection-dialog
		/// factories follow the same order.
		/// </summary>
		[Types.Info(Types.Language.EN, "Create Select Object Dialog")]
		public SelectObjectsDialog CreateSelectObjectsDialog(string referenceName)
		{
			SelectObjectsDialog attributes = Context.CreateInstance<SelectObjectsDialog>();
			attributes.Initialize(Context, referenceName);
			return attributes;
		}

		/// <summary>
		/// Initialized with Context only, since it takes no reference name.
		/// </summary>
		[Types.Info(Types.Language.EN, "Create Select Objects From References Dialog")]
		public SelectObjectsFromReferencesDialog CreateSelectObjectsFromReferencesDialog()
		{
			SelectObjectsFromReferencesDialog dialog = Context.CreateInstance<SelectObjectsFromReferencesDialog>();
			dialog.Initialize(Context);
			return dialog;
		}

		/// <summary>
		/// Initialized with the list the user is to choose from.
		/// </summary>
		[Types.Info(Types.Language.EN, "Create Select List Objects Dialog")]
		public SelectListObjectsDialog CreateSelectListObjectsDialog(RefObjList refObjList)
		{
			SelectListObjectsDialog dialog = Context.CreateInstance<SelectListObjectsDialog>();
			dialog.Initialize(Context, refObjList);
			return dialog;
		}

		/// <summary>
		/// Same create-then-Initialize order with a reference name.
		/// </summary>
		[Types.Info(Types.Language.EN, "Create Select Class Objects Dialog")]
		public SelectClassObjectsDialog CreateSelectClassObjectsDialog(string referenceName)
		{
			SelectClassObjectsDialog dialog = Context.CreateInstance<SelectClassObjectsDialog>();
			dialog.Initialize(Context, referenceName);
			return dialog;
		}

		#endregion

		/// <summary>
		/// Only referenceName is required; filter, root object, view and catalog folder pass
		/// through as null when omitted.
		/// </summary>
		[Types.Info(Types.Language.EN, "Open Reference Window")]
		public void OpenReferenceWindow(string referenceName, string filter = null, RefObj rootObject = null, string viewName = null, string catalogFolder = null)
		{
			Context.OpenReferenceWindow(referenceName, filter, rootObject, viewName, catalogFolder);
		}

		#region ShowPropertyDialog

		/// <summary>
		/// Passes null as the second argument and returns the bool from Context; showInNewWindow
		/// defaults to false.
		/// </summary>
		[Types.Info(Types.Language.EN, "Show Property Dialog")]
		public bool ShowPropertyDialog(RefObj refObj, bool showInNewWindow = false)
		{
			return Context.ShowObjectPropertyDialog(refObj, null, showInNewWindow);
		}

		/// <summary>
		/// Adds showConfirmationOnCancel, forwarded as a fourth argument.
		/// </summary>
		[Types.Info(Types.Language.EN, "Show Property Dialog")]
		public bool ShowPropertyDialog(RefObj refObj, bool showInNewWindow, bool showConfirmationOnCancel)
		{
			return Context.ShowObjectPropertyDialog(refObj, null, showInNewWindow, showConfirmationOnCancel);
		}

		/// <summary>
		/// Mail tasks and messages use single-argument Context overloads.
		/// </summary>
		[Types.Info(Types.Language.EN, "Show Property Dialog")]
		public bool ShowPropertyDialog(MailTaskObj mailTask)
		{
			return Context.ShowObjectPropertyDialog(mailTask);
		}

		[Types.Info(Types.Language.EN, "Show Property Dialog")]
		public bool ShowPropertyDialog(MailMessageObj mailMessage)
		{
			return Context.ShowObjectPropertyDialog(mailMessage);
		}

		/// <summary>
		/// Wraps whatever Context.ShowClassObjectSelectionDialog returns into a ClassRefObj bound
		/// to Context; caption defaults to an empty string.
		/// </summary>
		[Types.Info(Types.Language.EN, "Show class object selection dialog")]
		public ClassRefObj ShowClassObjectSelectionDialog(string referenceName, string caption = "")
		{
			return ClassRefObj.CreateInstance(Context.ShowClassObjectSelectionDialog(referenceName, caption), Context);
		}

		#endregion

		/// <summary>
		/// Looks the icon up through GetIcon and keeps only its Icon image; if GetIcon returns
		/// null, the pair holds a null image and the text.
		/// </summary>
		[Types.Info(Types.Language.EN, "Icon With Text")]
		public KeyValuePair<Image, string> IconWithText(string icon, string text)
		{
			return new KeyValuePair<Image, string>(GetIcon(icon)?.Icon, text);
		}

		/// <summary>
		/// Keeps the whole IconObj instead of just its image.
		/// </summary>
		[Types.Info(Types.Language.EN, "Universal Icon With Text")]
		public KeyValuePair<IconObj, string> UniversalIconWithText(string icon, string text)
		{
			return new KeyValuePair<IconObj, string>(GetIcon(icon), text);
		}

		/// <summary>
		/// Forwards the name to Context with IconObj.CreateInstance as the factory.
		/// </summary>
		[Types.Info(Types.Language.EN, "Get Icon from Image reference by name")]
		public IconObj GetIcon(string icon)
		{
			return Context.GetIcon(icon, IconObj.CreateInstance);
		}

		/// <summary>
		/// objectList is optional and forwarded as null when omitted.
		/// </summary>
		[Types.Info(Types.Language.EN, "Get Value List")]
		public ValueList GetValueList(string parameterName, string referenceName, string objectList = null)
		{
			return Context.GetParameterValueList<ValueList, ValueListItem>(parameterName, referenceName, objectList, ValueList.CreateInstance);
		}

		/// <summary>
		/// Defaults are no check-in, no comment and executeCallback false; СохранитьВсё calls
		/// Context.SaveAll directly with the same argument positions.
		/// </summary>
		[Types.Info(Types.Language.EN, "Save All")]
		public void SaveAll(bool checkIn = false, string comment = null, bool executeCallback = false)
		{
			Context.SaveAll(checkIn, comment, executeCallback);
		}

		/// <summary>
		/// undoCheckOut defaults to false and is forwarded unchanged.
		/// </summary>
		[Types.Info(Types.Language.EN, "Cancel All")]
		public void CancelAll(bool undoCheckOut = false)
		{
			Context.CancelAll(undoCheckOut);
		}

		/// <summary>
		/// Calls a static MacroContext method, so it does not go through this provider's Context
		/// instance.
		/// </summary>
		[Types.Info(Types.Language.EN, "Check In Objects")]
		public void CheckInObjects(RefObjList objects, string comment = null, bool showDialog = false)
		{
			MacroContext.CheckInObjectsCollection<RefObj, RefObjList>(objects, comment, showDialog);
		}

		/// <summary>
		/// Static call as well, like CheckInObjects.
		/// </summary>
		[Types.Info(Types.Language.EN, "Undo Check Out Objects")]
		public void UndoCheckOutObjects(RefObjList objects)
		{
			MacroContext.UndoCheckOutObjectsCollection<RefObj, RefObjList>(objects);
		}

		/// <summary>
		/// Forwards to Context with no arguments.
		/// </summary>
		[Types.Info(Types.Language.EN, "Refresh Reference Window")]
		public void RefreshReferenceWindow()
		{
			Context.RefreshReferenceWindow();
		}

		/// <summary>
		/// Forwards the list typed as RefObjList.
		/// </summary>
		[Types.Info(Types.Language.EN, "Refresh Reference Objects")]
		public void RefreshReferenceObjects(RefObjList objects)
		{
			Context.RefreshReferenceObjects<RefObj, RefObjList>(objects);
		}

		/// <summary>
		/// Marked obsolete in favour of RefreshControls and forwards to the same
		/// Context.RefreshControls call, whereas its Russian counterpart
		/// ОбновитьКонтролРабочейСтраницы calls Context.RefreshWorkingPageControl.
		/// </summary>
		[Types.Info(Types.Language.EN, "Refresh WorkingPage Control")]
		[Obsolete("Use RefreshControls")]
		public void RefreshWorkingPageControl(params string[] controls)
		{
			Context.RefreshControls(controls);
		}

		/// <summary>
		/// Passes only the listed control names. A call with no arguments binds to the
		/// parameterless overload below, not to this one with an empty array.
		/// </summary>
		[Types.Info(Types.Language.EN, "Refresh Controls")]
		public void RefreshControls(params string[] controls)
		{
			Context.RefreshControls(controls);
		}

		/// <summary>
		/// Calls Context.RefreshControls with no names.
		/// </summary>
		[Types.Info(Types.Language.EN, "Refresh WorkingPage Control")]
		public void RefreshControls()
		{
			Context.RefreshControls();
		}

		/// <summary>
		/// Obsolete; forwards to Context.RefreshPropertiesDialogContent.
		/// </summary>
		[Types.Info(Types.Language.EN, "Refresh PropertiesDialog Content")]
		[Obsolete("Use RefreshControls")]
		public void RefreshPropertiesDialogContent()
		{
			Context.RefreshPropertiesDialogContent();
		}

		/// <summary>
		/// Wraps the single file in a one-element array converted to RefObjList, so it reaches the
		/// same Context call as the list overload.
		/// </summary>
		[Types.Info(Types.Language.EN, "Open file preview (file)", EndsWithSemicolon = true)]
		public void OpenFilePreview(RefObj file)
		{
			Context.OpenFilePreview<RefObj, RefObjList>((RefObjList)new RefObj[] { file });
		}

		[Types.Info(Types.Language.EN, "Open file preview (files)", EndsWithSemicolon = true)]
		public void OpenFilePreview(RefObjList files)
		{
			Context.OpenFilePreview<RefObj, RefObjList>(files);
		}

		/// <summary>
		/// Forwards the page name to Context.
		/// </summary>
		[Types.Info(Types.Language.EN, "Open working page", EndsWithSemicolon = true)]
		public void OpenWorkingPage(string workingPage)
		{
			Context.OpenWorkingPage(workingPage);
		}

		#region Sistem Properties
		/// <summary>
		/// Read from Context.CancellingChanges on every access, never cached.
		/// </summary>
		[SuppressMessage("Style", "IDE1006:Стили именования")]
		[Types.Info(Types.Language.EN, "Cancel When Object End Edit Properties")]
		public bool CancelWhenObjectEndEditProperties => Context.CancellingChanges;

		/// <summary>
		/// Asks Context for the current window only when the shared field does not already hold a
		/// WindowObj. If Context reports no window, null is returned and nothing is cached, so a
		/// later read asks again; once wrapped, the WindowObj is returned even if Context's current
		/// window changes later.
		/// </summary>
		[Types.Info(Types.Language.EN, "Current window")]
		public WindowObj CurrentWindow
		{
			get
			{
				if (!(_currentWindow is WindowObj))
				{
					IWindow window = Context.GetCurrentWindow();
					if (window == null)
						return null;

					_currentWindow = WindowObj.CreateInstance(window, Context);
				}

				return (WindowObj)_currentWindow;
			}
		}
		#endregion
		/// <summary>
		/// Each call returns a new task from Context; nothing is cached.
		/// </summary>
		[Types.Info(Types.Language.EN, "Create mail task")]
		public MailTaskObj CreateMailTask()
		{
			return Context.CreateMailTask<MailTaskObj>(MailTaskObj.CreateInstance);
		}

		/// <summary>
		/// Each call returns a new message from Context.
		/// </summary>
		[Types.Info(Types.Language.EN, "Create mail message")]
		public MailMessageObj CreateMailMessage()
		{
			return Context.CreateMailMessage<MailMessageObj>(MailMessageObj.CreateInstance);
		}

		/// <summary>
		/// Forwards the message and its type to Context.WriteMessageToLogFile.
		/// </summary>
		[Types.Info(Types.Language.EN, "Log message", EndsWithSemicolon = true)]
		public void LogMessage(string message, TypeLogMessageObj typeLogMessage)
		{
			Context.WriteMessageToLogFile(message, typeLogMessage);
		}

		/// <summary>
		/// Forwards plain text to Context.WriteTextToLogFile.
		/// </summary>
		[Types.Info(Types.Language.EN, "Log text", EndsWithSemicolon = true)]
		public void LogText(string text)
		{
			Context.WriteTextToLogFile(text);
		}

		/// <summary>
		/// Wraps each class Context returns into a ClassRefObj bound to this Context and
		/// materializes them into an array; classObjects defaults to null and is forwarded as is.
		/// </summary>
		[Types.Info(Types.Language.EN, "Get class objects")]
		public ClassRefObj[] GetClassObjects(string reference, string[] classObjects = null)
		{
			return Context.GetClassObjects(reference, classObjects).Select(c => ClassRefObj.CreateInstance(c, Context)).ToArray();
		}

		#region Русские имена методов и свойств
		#region Свойства
		/// <summary>
		/// Writes the same field as CurrentConfiguration but reuses it only when it holds a
		/// Конфигурация, so a cached accessor of another type is replaced on each switch between
		/// the two names.
		/// </summary>
		[Types.Info(Types.Language.RU, "Текущая конфигурация", Key = nameof(CurrentConfiguration))]
		public Конфигурация ТекущаяКонфигурация => _currentConfigurationSettings as Конфигурация ??
													(Конфигурация)(_currentConfigurationSettings =
														Context.CreateConfigurationSettingsAccessor(Конфигурация.CreateInstance));

		/// <summary>
		/// Russian twin of CurrentObject, with the same reuse-or-replace rule on the shared field.
		/// </summary>
		[Types.Info(Types.Language.RU, "Текущий объект", Key = nameof(CurrentObject))]
		public Объект ТекущийОбъект => _currentObject as Объект ??
										(Объект)(_currentObject = Context.CreateObjectAccessor<Объект>(null, Объект.CreateInstance, false));

		/// <summary>
		/// Russian twin of CurrentObjectInstance, on the shared field.
		/// </summary>
		[Types.Info(Types.Language.RU, "Текущий экземпляр объекта", Key = nameof(CurrentObjectInstance))]
		public ЭкземплярОбъекта ТекущийЭкземплярОбъекта => _currentObjectInstance as ЭкземплярОбъекта ??
														(ЭкземплярОбъекта)(_currentObjectInstance = Context.CreateObjectInstanceAccessor<ЭкземплярОбъекта>(null, ЭкземплярОбъекта.CreateInstance));

		/// <summary>
		/// Not cached, like SelectedObjects.
		/// </summary>
		[Types.Info(Types.Language.RU, "Выбранные объекты", Key = nameof(SelectedObjects))]
		public Объекты ВыбранныеОбъекты => Context.GetSelectedObjects<Объект, Объекты>();

		/// <summary>
		/// Russian twin of CurrentHierarchyLink, on the shared field.
		/// </summary>
		[Types.Info(Types.Language.RU, "Текущее подключение", Key = nameof(CurrentHierarchyLink))]
		public Подключение ТекущееПодключение => _currentHierarchyLink as Подключение ??
														(Подключение)(_currentHierarchyLink = Context.CreateHierarchyLinkAccessor<Подключение>(null, Подключение.CreateInstance, false));

		/// <summary>
		/// Not cached, like SelectedHierarchyLinks.
		/// </summary>
		[Types.Info(Types.Language.RU, "Выбранные подключения", Key = nameof(SelectedHierarchyLinks))]
		public Подключения ВыбранныеПодключения => Context.GetSelectedHierarchyLinks<Подключение, Подключения>();

		/// <summary>
		/// Goes through ТекущийОбъект, so it creates or reuses the Объект wrapper rather than a
		/// RefObj.
		/// </summary>
		[Types.Info(Types.Language.RU, "Параметр", "Параметр[\"имяПараметра\"]", Key = nameof(Parameter))]
		public ParameterAccessor Параметр => ТекущийОбъект.Параметр;

		/// <summary>
		/// Goes through ТекущийОбъект as well.
		/// </summary>
		[Types.Info(Types.Language.RU, Key = nameof(Class))]
		public ClassObjectAccessor Тип => ТекущийОбъект.Тип;

		/// <summary>
		/// Returns the English Global property, so both names share one cached accessor.
		/// </summary>
		[Types.Info(Types.Language.RU, "Глобальный параметр", "ГлобальныйПараметр[\"имяПараметра\"]", Key = nameof(Global))]
		public GlobalParameterAccessor ГлобальныйПараметр => Global;

		/// <summary>
		/// Obsolete name for the same accessor as ЭСИ; both return Nomenclature.
		/// </summary>
		[Types.Info(Types.Language.RU, Key = nameof(Nomenclature))]
		[Obsolete("Используйте ЭСИ")]
		public NomenclatureReferenceAccessor Номенклатура => Nomenclature;

		/// <summary>
		/// Returns the same cached accessor as Nomenclature.
		/// </summary>
		[Types.Info(Types.Language.RU, Key = nameof(Nomenclature))]
		public NomenclatureReferenceAccessor ЭСИ => Nomenclature;

		/// <summary>
		/// These Russian accessors return the English properties, so each pair shares one cached
		/// instance.
		/// </summary>
		[Types.Info(Types.Language.RU, "Бизнес-процессы", Key = nameof(BusinessProcesses))]
		public BusinessProcessesReferenceAccessor БизнесПроцессы => BusinessProcesses;

		[Types.Info(Types.Language.RU, "Индикатор выполнения", Key = nameof(ProgressIndicator))]
		public ProgressIndicatorAccessor ИндикаторВыполнения => ProgressIndicator;

		[Types.Info(Types.Language.RU, "Обмен данными", Key = nameof(DataExchange))]
		public DataExchangeAccessor ОбменДанными => DataExchange;

		[Types.Info(Types.Language.RU, "Управление проектами", Key = nameof(ProjectManagement))]
		public ProjectManagementReferenceAccessor УправлениеПроектами => ProjectManagement;

		[Types.Info(Types.Language.RU, Key = nameof(Chancellery))]
		public ChancelleryReferenceAccessor Канцелярия => Chancellery;

		[Types.Info(Types.Language.RU, Key = nameof(Reports))]
		public ReportReferenceAccessor Отчёты => Reports;

		[Types.Info(Types.Language.RU, "Диалог ожидания", Key = nameof(WaitingDialog))]
		public WaitingDialogAccessor ДиалогОжидания => WaitingDialog;

		/// <summary>
		/// Read from Context on each access, like ChangedParameter.
		/// </summary>
		[Types.Info(Types.Language.RU, "Измененный параметр", Key = nameof(ChangedParameter))]
		public string ИзмененныйПараметр => Context.ChangedParameterName;

		/// <summary>
		/// Read from Context on each access, like ChangedLink.
		/// </summary>
		[Types.Info(Types.Language.RU, "Измененная связь", Key = nameof(ChangedLink))]
		public string ИзмененнаяСвязь => Context.ChangedLinkName;
		#endregion

		#region Методы

		#region Справочники
		/// <summary>
		/// Находит объект по его параметрам
		/// </summary>
		/// <param name="справочник">Ссылка на справочник, в котором выполняется поиск объекта</param>
		/// <param name="параметр">Имя параметра, по которому выполняется сравнение</param>
		/// <param name="значение">Значение параметра, которое сравнивается со значениями найденных объектов</param>
		/// <returns>Если объект не найден - <value>null</value></returns>
		[Types.Info(Types.Language.RU, "Найти объект (справочник, параметр, значение)", EndsWithSemicolon = true, Key = nameof(FindObject))]
		public Объект НайтиОбъект(string справочник, string параметр, object значение)
		{
			// Builds an "=" term through the Условие method and hands it to the single-term
			// overload.
			return НайтиОбъект(справочник, Условие(параметр, "=", значение));
		}

		/// <summary>
		/// Находит объект по его условиям
		/// </summary>
		/// <param name="справочник">Ссылка на справочник, в котором выполняется поиск объекта</param>
		/// <param name="условие">Условие, по которому выполняется сравнение</param>
		/// <returns>Если объект не найден - <value>null</value></returns>
		[Types.Info(Types.Language.RU, "Найти объект (справочник, условие)", EndsWithSemicolon = true, Key = nameof(FindObject))]
		public Объект НайтиОбъект(string справочник, Условие условие)
		{
			// Rejected before Context is reached, as in the English overload.
			if (условие == null)
				throw new ArgumentNullException(nameof(условие));

			Условие[] terms = new[] { условие };
			// The generic type is inferred from Объект.CreateInstance; the false flag matches
			// FindObject.
			return Context.FindObject(справочник, terms, Объект.CreateInstance, false);
		}

		/// <summary>
		/// Находит объектов по его условиям
		/// </summary>
		/// <param name="справочник">Ссылка на справочник, в котором выполняется поиск объекта</param>
		/// <param name="условия">Условия, по которым выполняется сравнение</param>
		/// <returns>Если объект не найден - <value>null</value></returns>
		[Types.Info(Types.Language.RU, "Найти объект (справочник, условия)", EndsWithSemicolon = true, Key = nameof(FindObject))]
		public Объект НайтиОбъект(string справочник, Условия условия)
		{
			// Same false flag as the single-term overload.
			return Context.FindObject(справочник, условия, Объект.CreateInstance, false);
		}

		/// <summary>
		/// Находит объект по фильтру
		/// </summary>
		/// <param name="справочник">Ссылка на справочник, в котором выполняется поиск объекта</param>
		/// <param name="фильтр">Ссылка на фильтр, по которому выполняется сравнение</param>
		/// <returns>Если объект не найден - <value>null</value></returns>
		[Types.Info(Types.Language.RU, "Найти объект (справочник, фильтр)", EndsWithSemicolon = true, Key = nameof(FindObject))]
		public Объект НайтиОбъект(string справочник, string фильтр)
		{
			// Asks for one result; a null or empty list gives null.
			Объекты objects = Context.FindObjects<Объект, Объекты>(справочник, фильтр, 1, false, false);
			return objects.IsNullOrEmpty() ? null : objects[0];
		}

		/// <summary>
		/// Изменяет стадию объектов
		/// </summary>
		[Types.Info(Types.Language.RU, "Изменить стадию объектов", Key = nameof(ChangeStageObjects))]
		public void ИзменитьСтадиюОбъектов(Объекты объекты, string стадия, bool игнорироватьСхемуПереходов = false)
		{
			// Without a comment, string.Empty is sent, as in ChangeStageObjects.
			Context.ChangeObjectsStage<Объект, ObjectAccessorList<Объект>>(объекты, стадия, string.Empty, игнорироватьСхемуПереходов);
		}

		/// <summary>
		/// Изменяет стадию объектов
		/// </summary>
		[Types.Info(Types.Language.RU, "Изменить стадию объектов", Key = nameof(ChangeStageObjects))]
		public void ИзменитьСтадиюОбъектов(Объекты объекты, string стадия, string комментарий, bool игнорироватьСхемуПереходов = false)
		{
			// Forwards the caller's comment.
			Context.ChangeObjectsStage<Объект, ObjectAccessorList<Объект>>(объекты, стадия, комментарий, игнорироватьСхемуПереходов);
		}

		/// <summary>
		/// Находит объект с учётом загруженных по его параметрам
		/// </summary>
		/// <param name="справочник">Ссылка на справочник, в котором выполняется поиск объекта</param>
		/// <param name="параметр">Имя параметра, по которому выполняется сравнение</param>
		/// <param name="значение">Значение параметра, которое сравнивается со значениями найденных объектов</param>
		/// <returns>Если объект не найден - <value>null</value></returns>
		[Types.Info(Types.Language.RU, "Найти объект с учётом загруженных (справочник, параметр, значение)", EndsWithSemicolon = true, Key = nameof(FindLoadedObject))]
		public Объект НайтиЗагруженныйОбъект(string справочник, string параметр, object значение)
		{
			// Equality shortcut into the loaded-object search.
			return НайтиЗагруженныйОбъект(справочник, Условие(параметр, "=", значение));
		}

		/// <summary>
		/// Находит объект с учётом загруженных по его условиям
		/// </summary>
		/// <param name="справочник">Ссылка на справочник, в котором выполняется поиск объекта</param>
		/// <param name="условие">Условие, по которому выполняется сравнение</param>
		/// <returns>Если объект не найден - <value>null</value></returns>
		[Types.Info(Types.Language.RU, "Найти объект с учётом загруженных (справочник, условие)", EndsWithSemicolon = true, Key = nameof(FindLoadedObject))]
		public Объект НайтиЗагруженныйОбъект(string справочник, Условие условие)
		{
			// A null condition throws before Context is reached.
			if (условие == null)
				throw new ArgumentNullException(nameof(условие));

			Условие[] terms = new[] { условие };
			// The true flag is what separates this from НайтиОбъект.
			return Context.FindObject(справочник, terms, Объект.CreateInstance, true);
		}

		/// <summary>
		/// Находит объекта с учётом загруженных по его условиям
		/// </summary>
		/// <param name="справочник">Ссылка на справочник, в котором выполняется поиск объекта</param>
		/// <param name="условия">Условия, по которым выполняется сравнение</param>
		/// <returns>Если объект не найден - <value>null</value></returns>
		[Types.Info(Types.Language.RU, "Найти объект с учётом загруженных (справочник, условия)", EndsWithSemicolon = true, Key = nameof(FindLoadedObject))]
		public Объект НайтиЗагруженныйОбъект(string справочник, Условия условия)
		{
			// Same true flag for a condition collection.
			return Context.FindObject(справочник, условия, Объект.CreateInstance, true);
		}

		/// <summary>
		/// Находит объект по фильтру с учётом загруженных
		/// </summary>
		/// <param name="справочник">Ссылка на справочник, в котором выполняется поиск объекта</param>
		/// <param name="фильтр">Ссылка на фильтр, по которому выполняется сравнение</param>
		/// <returns>Если объект не найден - <value>null</value></returns>
		[Types.Info(Types.Language.RU, "Найти объект с учётом загруженных (справочник, фильтр)", EndsWithSemicolon = true, Key = nameof(FindLoadedObject))]
		public Объект НайтиЗагруженныйОбъект(string справочник, string фильтр)
		{
			// Объекты? is a nullable annotation; ?. and FirstOrDefault give null for a null or
			// empty result.
			Объекты? objects = Context.FindObjects<Объект, Объекты>(справочник, фильтр, 1, false, true);

			return objects?.FirstOrDefault();
		}

		/// <summary>
		/// Находит объекты по его параметрам
		/// </summary>
		/// <param name="справочник">Ссылка на справочник, в котором выполняется поиск объекта</param>
		/// <param name="параметр">Имя параметра, по которому выполняется сравнение</param>
		/// <param name="значение">Значение параметра, которое сравнивается со значениями найденных объектов</param>
		/// <returns>Если объект не найден - <value>null</value></returns>
		[Types.Info(Types.Language.RU, "Найти объекты (справочник, параметр, значение)", EndsWithSemicolon = true, Key = nameof(FindObjects))]
		public Объекты НайтиОбъекты(string справочник, string параметр, object значение)
		{
			// Equality shortcut returning every match.
			return НайтиОбъекты(справочник, Условие(параметр, "=", значение));
		}

		/// <summary>
		/// Находит объекты по его условиям
		/// </summary>
		/// <param name="справочник">Ссылка на справочник, в котором выполняется поиск объекта</param>
		/// <param name="условие">Условие, по которому выполняется сравнение</param>
		/// <returns>Если объект не найден - <value>null</value></returns>
		[Types.Info(Types.Language.RU, "Найти объекты (справочник, условие)", EndsWithSemicolon = true, Key = nameof(FindObjects))]
		public Объекты НайтиОбъекты(string справочник, Условие условие)
		{
			if (условие == null)
				throw new ArgumentNullException(nameof(условие));

			Условие[] terms = new[] { условие };
			// A one-element array goes to the terms-based search, which takes no count or flags.
			return Context.FindObjects<Объект, Объекты>(справочник, terms);
		}

		/// <summary>
		/// Находит объекты по его условиям
		/// </summary>
		/// <param name="справочник">Ссылка на справочник, в котором выполняется поиск объекта</param>
		/// <param name="условия">Условия, по которым выполняется сравнение</param>
		/// <returns>Если объект не найден - <value>null</value></returns>
		[Types.Info(Types.Language.RU, "Найти объекты (справочник, условия)", EndsWithSemicolon = true, Key = nameof(FindObjects))]
		public Объекты НайтиОбъекты(string справочник, Условия условия)
		{
			// Hands the condition collection to Context unchanged.
			return Context.FindObjects<Объект, Объекты>(справочник, условия);
		}

		/// <summary>
		/// Находит объекты по фильтру
		/// </summary>
		/// <param name="справочник">Ссылка на справочник, в котором выполняется поиск объекта</param>
		/// <param name="фильтр">Ссылка на фильтр, по которому выполняется сравнение</param>
		/// <returns>Если объект не найден - <value>null</value></returns>
		[Types.Info(Types.Language.RU, "Найти объекты (справочник, фильтр)", EndsWithSemicolon = true, Key = nameof(FindObjects))]
		public Объекты НайтиОбъекты(string справочник, string фильтр)
		{
			// Passes -1 as the count, like FindObjects(referenceName, filter).
			return Context.FindObjects<Объект, Объекты>(справочник, фильтр, -1, false, false);
		}
		#endregion

		#region Объекты
		/// <summary>
		/// Создает объект
		/// </summary>
		/// <param name="справочник">Ссылка на справочник, в котором создается объект</param>
		[Types.Info(Types.Language.RU, "Создать объект (справочник)", EndsWithSemicolon = true, Key = nameof(CreateObject))]
		public Объект СоздатьОбъект(string справочник)
		{
			// Sends string.Empty as the type name, whereas the ТипОбъекта overloads send null for
			// a null type.
			return СоздатьОбъект(справочник, string.Empty, null);
		}

		[Types.Info(Types.Language.RU, "Создать объект (справочник, имя типа)", EndsWithSemicolon = true, Key = nameof(CreateObject))]
		public Объект СоздатьОбъект(string справочник, string имяТипа)
		{
			// Named type, no parent.
			return СоздатьОбъект(справочник, имяТипа, null);
		}

		[Types.Info(Types.Language.RU, "Создать объект (справочник, тип)", EndsWithSemicolon = true, Key = nameof(CreateObject))]
		public Объект СоздатьОбъект(string справочник, ТипОбъекта тип)
		{
			// тип?.Имя turns a null type into a null name instead of an exception.
			return СоздатьОбъект(справочник, тип?.Имя, null);
		}

		[Types.Info(Types.Language.RU, "Создать объект (справочник, имя типа, родитель)", EndsWithSemicolon = true, Key = nameof(CreateObject))]
		public Объект СоздатьОбъект(string справочник, string имяТипа, ObjectAccessor родительскийОбъект)
		{
			// The generic type is inferred from Объект.CreateInstance.
			return Context.CreateObject(справочник, имяТипа, родительскийОбъект, Объект.CreateInstance);
		}

		[Types.Info(Types.Language.RU, "Создать объект (справочник, тип, родитель)", EndsWithSemicolon = true, Key = nameof(CreateObject))]
		public Объект СоздатьОбъект(string справочник, ТипОбъекта тип, ObjectAccessor родительскийОбъект)
		{
			// Same Context call with the name taken from тип.
			return Context.CreateObject(справочник, тип?.Имя, родительскийОбъект, Объект.CreateInstance);
		}

		/// <summary>
		/// Создает копию объекта
		/// </summary>
		/// <param name="прототип">Объект, по которому выполняется копирование</param>
		/// <returns>Созданная копия объекта</returns>
		[Types.Info(Types.Language.RU, "Скопировать объект", EndsWithSemicolon = true, Key = nameof(CopyObject))]
		public СкопированныеОбъекты СкопироватьОбъект(ObjectAccessor прототип, ObjectAccessor родитель = null, bool копироватьДочерниеОбъекты = true, bool копироватьСвязанныеПрототипы = true)
		{
			// Defaults copy children and linked prototypes with no explicit parent, as in
			// CopyObject.
			return Context.CopyObject(прототип, родитель, копироватьДочерниеОбъекты, копироватьСвязанныеПрототипы, СкопированныеОбъекты.CreateInstance);
		}

		/// <summary>
		/// Позволяет найти прототип
		/// </summary>
		/// <param name="справочник">Ссылка на справочник, в котором выполняется поиск объекта</param>
		/// <param name="фильтр">Ссылка на фильтр, по которому выполняется поиск объекта</param>
		/// <returns>Если объект не найден - <value>null</value></returns>
		[Types.Info(Types.Language.RU, "Найти прототип (справочник, фильтр)", EndsWithSemicolon = true, Key = nameof(FindPrototype))]
		public Объект НайтиПрототип(string справочник, string фильтр)
		{
			// The first flag is true here, as in FindPrototype.
			Объекты objects = Context.FindObjects<Объект, Объекты>(справочник, фильтр, 1, true, false);
			return objects.IsNullOrEmpty() ? null : objects[0];
		}
		#endregion

		#region Подключения
		/// <summary>
		/// Создает подключение
		/// </summary>
		/// <param name="родительскийОбъект">Родительский объект для подключения</param>
		/// <param name="дочернийОбъект">Дочерний объект для подключения</param>
		[Types.Info(Types.Language.RU, "Создать подключение", EndsWithSemicolon = true, Key = nameof(CreateHierarchyLink))]
		public Подключение СоздатьПодключение(Объект родительскийОбъект, Объект дочернийОбъект)
		{
			// Parameters are typed Объект; the link wrapper type is inferred from
			// Подключение.CreateInstance.
			return Context.CreateHierarchyLink(родительскийОбъект, дочернийОбъект, Подключение.CreateInstance);
		}
		#endregion

		/// <summary>
		/// Возвращает текущего пользователя
		/// </summary>
		[Types.Info(Types.Language.RU, "Текущий пользователь", Key = nameof(CurrentUser))]
		public Пользователь ТекущийПользователь => _currentUser as Пользователь ??
										(Пользователь)(_currentUser = Context.CreateCurrentUserAccessor(Пользователь.CreateInstance));

		/// <summary>
		/// Создает условие
		/// </summary>
		[Types.Info(Types.Language.RU, "Создать условие", Key = nameof(SearchTerm))]
		public Условие Условие(string параметр, string оператор, object значение = null)
		{
			// new Условие resolves to the type even though this method shares its name, while
			// calls such as Условие(параметр, "=", значение) above resolve to this method.
			return new Условие(параметр, оператор, значение);
		}

		/// <summary>
		/// Генерирует ошибку
		/// </summary>
		/// <param name="текст">Текст ошибки</param>
		/// <param name="аргументы">Строковые заполнители</param>
		[Types.Info(Types.Language.RU, "Ошибка", Key = nameof(Error))]
		public void Ошибка(string текст, params object[] аргументы)
		{
			// Delegates to Error.
			Error(текст, аргументы);
		}

		[Types.Info(Types.Language.RU, "Сообщение", Key = nameof(Message))]
		public void Сообщение(string заголовок, string текст, params object[] аргументы)
		{
			// Delegates to the string overload of Message.
			Message(заголовок, текст, аргументы);
		}

		[Types.Info(Types.Language.RU, Key = nameof(Message))]
		public void Сообщение(object заголовок, object текст)
		{
			// Both arguments are typed object, so this binds to the object overload of Message.
			Message(заголовок, текст);
		}

		/// <summary>
		/// Выводит сообщение
		/// </summary>
		/// <param name="текст">Текст сообщения</param>
		/// <returns>
		/// <value>true</value> - Да, если была нажата комбинация клавиш Alt + Y.
		/// <para></para>
		/// <value>false</value> - Нет, если была нажата комбинация клавиш Alt + N.
		/// </returns>
		[Types.Info(Types.Language.RU, "Вопрос", Key = nameof(Question))]
		public bool Вопрос(string текст)
		{
			// Calls Context.ShowQuestion directly rather than Question.
			return Context.ShowQuestion(текст);
		}

		/// <summary>
		/// Выводит сообщение
		/// </summary>
		/// <param name="текст">Текст сообщения</param>
		/// <returns>
		/// <value>true</value> - Да, если была нажата комбинация клавиш Alt + Y.
		/// <para></para>
		/// <value>false</value> - Нет, если была нажата комбинация клавиш Alt + N.
		/// <para></para>
		/// <value>null</value> - Отмена, если была нажата комбинация клавиш Alt + O.
		/// </returns>
		[Types.Info(Types.Language.RU, "Вопрос с отменой", Key = nameof(QuestionWithCancel))]
		public bool? ВопросСОтменой(string текст)
		{
			// Calls Context directly; null is the third outcome.
			return Context.ShowQuestionWithCancel(текст);
		}

		/// <summary>
		/// Прерывает выполнение макроса
		/// </summary>
		[Types.Info(Types.Language.RU, Key = nameof(Break))]
		public void Прервать()
		{
			// Delegates to Break, so it never returns.
			Break();
		}

		/// <summary>
		/// Отменяет выполнение операции
		/// </summary>
		[Types.Info(Types.Language.RU, Key = nameof(Cancel))]
		public void Отменить()
		{
			// Delegates to Cancel(), which throws.
			Cancel();
		}

		[Types.Info(Types.Language.RU, Key = nameof(Cancel))]
		public void Отменить(bool показыватьСообщение)
		{
			// Delegates to Cancel(bool).
			Cancel(показыватьСообщение);
		}

		[Types.Info(Types.Language.RU, Key = nameof(Cancel))]
		public void Отменить(string текст, params object[] аргументы)
		{
			// Delegates to Cancel(string, object[]), including its formatting rule.
			Cancel(текст, аргументы);
		}

		[Types.Info(Types.Language.RU, "Закрыть диалог", Key = nameof(CloseDialog))]
		public void ЗакрытьДиалог(bool сохранитьИзменения, bool показатьПодтверждениеПриОтмене = true)
		{
			// Calls Context.CloseDialog directly.
			Context.CloseDialog(сохранитьИзменения, показатьПодтверждениеПриОтмене);
		}

		[Types.Info(Types.Language.RU, "Отмена при завершении редактирования свойств объекта", Key = nameof(CancelWhenObjectEndEditProperties))]
		public bool ОтменаПриЗавершенииРедактированияСвойств => Context.CancellingChanges;

		[Types.Info(Types.Language.RU, "Инициировать событие", Key = nameof(RaiseEvent))]
		public void ИнициироватьСобытие(string событие)
		{
			// Delegates to RaiseEvent.
			RaiseEvent(событие);
		}

		[Types.Info(Types.Language.RU, "Выполнить макрос", Key = nameof(RunMacro))]
		public object ВыполнитьМакрос(string макрос, string метод = null, params object[] параметры)
		{
			// Same as RunMacro but with the Russian wrapper factories.
			return Context.RunMacro<Объект, Объекты, Подключение, Подключения>(макрос, метод, Объект.CreateInstance, Подключение.CreateInstance, параметры);
		}

		/// <summary>
		/// Returns FilterVariable, which calls Context again on each read.
		/// </summary>
		[Types.Info(Types.Language.RU, "Переменная фильтра", "ПеременнаяФильтра[\"имяПеременной\"]", Key = nameof(FilterVariable))]
		public VariableAccessor ПеременнаяФильтра => FilterVariable;

		[Types.Info(Types.Language.RU, "Получить пользовательский диалог", EndsWithSemicolon = true, Key = nameof(GetUserDialog))]
		public ПользовательскийДиалог ПолучитьПользовательскийДиалог(string наименованиеТипаДиалога)
		{
			// Shorthand with вернутьПустойДиалог false.
			return ПолучитьПользовательскийДиалог(наименованиеТипаДиалога, false);
		}

		[Types.Info(Types.Language.RU, "Получить пользовательский диалог", EndsWithSemicolon = true, Key = nameof(GetUserDialog))]
		public ПользовательскийДиалог ПолучитьПользовательскийДиалог(string наименованиеТипаДиалога, bool вернутьПустойДиалог)
		{
			// Generic argument given explicitly; the Russian dialog factory is passed.
			return Context.GetUserDialog<ПользовательскийДиалог>(наименованиеТипаДиалога, ПользовательскийДиалог.CreateInstance, вернутьПустойДиалог);
		}

		[Types.Info(Types.Language.RU, "Создать диалог ввода", Key = nameof(CreateInputDialog))]
		public ДиалогВвода СоздатьДиалогВвода(string заголовок = "")
		{
			// Target-typed new builds a ДиалогВвода from the return type; the caption defaults to
			// an empty string.
			return new(Context, заголовок);
		}

		[Types.Info(Types.Language.RU, "Создать диалог выбора файла", Key = nameof(CreateOpenFileDialog))]
		public ДиалогВыбораФайла СоздатьДиалогВыбораФайла(string заголовок = null)
		{
			// Target-typed new; the caption defaults to null.
			return new(Context, заголовок);
		}

		[Types.Info(Types.Language.RU, "Создать диалог сохранения файла", Key = nameof(CreateSaveFileDialog))]
		public ДиалогСохраненияФайла СоздатьДиалогСохраненияФайла(string заголовок = null)
		{
			// Target-typed new; the caption defaults to null.
			return new(Context, заголовок);
		}

		[Types.Info(Types.Language.RU, "Создать диалог выбора папки", Key = nameof(CreateOpenFolderDialog))]
		public ДиалогВыбораПапки СоздатьДиалогВыбораПапки(string заголовок = null)
		{
			// Target-typed new; the caption defaults to null.
			return new(Context, заголовок);
		}

		[Types.Info(Types.Language.RU, "Создать диалог выбора объектов", Key = nameof(CreateSelectObjectsDialog))]
		public ДиалогВыбораОбъектов СоздатьДиалогВыбораОбъектов(string справочник)
		{
			// Create, then Initialize with Context and the reference name, as in the English
			// factory.
			ДиалогВыбораОбъектов dialog = Context.CreateInstance<ДиалогВыбораОбъектов>();
			dialog.Initialize(Context, справочник);
			return dialog;
		}

		[Types.Info(Types.Language.RU, "Создать диалог выбора объектов из справочников", Key = nameof(CreateSelectObjectsFromReferencesDialog))]
		public ДиалогВыбораОбъектовИзСправочников СоздатьДиалогВыбораОбъектовИзСправочников()
		{
			// Initialized with Context only.
			ДиалогВыбораОбъектовИзСправочников dialog = Context.CreateInstance<ДиалогВыбораОбъектовИзСправочников>();
			dialog.Initialize(Context);
			return dialog;
		}

		[Types.Info(Types.Language.RU, "Создать диалог выбора объектов из набора", Key = nameof(CreateSelectListObjectsDialog))]
		public ДиалогВыбораОбъектовИзНабора СоздатьДиалогВыбораОбъектовИзНабора(Объекты объектыДляВыбора)
		{
			// Initialized with the list to choose from.
			ДиалогВыбораОбъектовИзНабора dialog = Context.CreateInstance<ДиалогВыбораОбъектовИзНабора>();
			dialog.Initialize(Context, объектыДляВыбора);
			return dialog;
		}

		[Types.Info(Types.Language.RU, "Создать диалог выбора типов", Key = nameof(CreateSelectClassObjectsDialog))]
		public ДиалогВыбораТипов СоздатьДиалогВыбораТипов(string справочник)
		{
			// Same create-then-Initialize order.
			ДиалогВыбораТипов dialog = Context.CreateInstance<ДиалогВыбораТипов>();
			dialog.Initialize(Context, справочник);
			return dialog;
		}

		[Types.Info(Types.Language.RU, "Показать диалог свойств", Key = nameof(ShowPropertyDialog))]
		public bool ПоказатьДиалогСвойств(Объект объект, bool вНовомОкне = false)
		{
			// Passes null as the second argument, like ShowPropertyDialog.
			return Context.ShowObjectPropertyDialog(объект, null, вНовомОкне);
		}

		[Types.Info(Types.Language.RU, "Показать диалог свойств", Key = nameof(ShowPropertyDialog))]
		public bool ПоказатьДиалогСвойств(Объект объект, bool вНовомОкне, bool показыватьПодтверждениеПриОтмене)
		{
			// Adds the confirmation flag as a fourth argument.
			return Context.ShowObjectPropertyDialog(объект, null, вНовомОкне, показыватьПодтверждениеПриОтмене);
		}

		[Types.Info(Types.Language.RU, "Показать диалог свойств", Key = nameof(ShowPropertyDialog))]
		public bool ПоказатьДиалогСвойств(Задание задание)
		{
			// Single-argument Context overload for a task.
			return Context.ShowObjectPropertyDialog(задание);
		}

		[Types.Info(Types.Language.RU, "Показать диалог свойств", Key = nameof(ShowPropertyDialog))]
		public bool ПоказатьДиалогСвойств(Сообщение сообщение)
		{
			// Single-argument Context overload for a message.
			return Context.ShowObjectPropertyDialog(сообщение);
		}

		[Types.Info(Types.Language.RU, "Показать диалог выбора типа", Key = nameof(ShowClassObjectSelectionDialog))]
		public ТипОбъекта ПоказатьДиалогВыбораТипа(string имяСправочника, string заголовок = "")
		{
			// Wraps the dialog result into a ТипОбъекта bound to Context.
			return ТипОбъекта.CreateInstance(Context.ShowClassObjectSelectionDialog(имяСправочника, заголовок), Context);
		}

		[Types.Info(Types.Language.RU, "Открыть окно справочника", Key = nameof(OpenReferenceWindow))]
		public void ОткрытьОкноСправочника(string справочник, string фильтр = null, Объект корневойОбъект = null, string вид = null, string папкаКаталога = null)
		{
			// Optional arguments pass through as null.
			Context.OpenReferenceWindow(справочник, фильтр, корневойОбъект, вид, папкаКаталога);
		}

		[Types.Info(Types.Language.RU, "Иконка с текстом", Key = nameof(IconWithText))]
		public KeyValuePair<Image, string> ИконкаСТекстом(string иконка, string текст)
		{
			// Delegates to IconWithText, so the pair holds an Image, or null when no icon is
			// found.
			return IconWithText(иконка, текст);
		}

		[Types.Info(Types.Language.RU, "Универсальная иконка с текстом", Key = nameof(UniversalIconWithText))]
		public KeyValuePair<Иконка, string> УниверсальнаяИконкаСТекстом(string иконка, string текст)
		{
			// Calls the Иконка method below, keeping the whole icon wrapper.
			return new KeyValuePair<Иконка, string>(Иконка(иконка), текст);
		}

		[Types.Info(Types.Language.RU, "Получить иконку из справочника Изображения по имени или глобальному идентификатору", Key = nameof(GetIcon))]
		public Иконка Иконка(string иконка)
		{
			// ObjectModel.Иконка is spelled out because inside this class the simple name Иконка
			// refers to this method, not the type.
			return Context.GetIcon(иконка, ObjectModel.Иконка.CreateInstance);
		}

		[Types.Info(Types.Language.RU, "Получить список значений", Key = nameof(GetValueList))]
		public СписокЗначений ПолучитьСписокЗначений(string параметр, string справочник, string списокОбъектов = null)
		{
			// Value list wrapper and item types are given explicitly; списокОбъектов defaults to
			// null.
			return Context.GetParameterValueList<СписокЗначений, ЗначениеСписка>(параметр, справочник, списокОбъектов, СписокЗначений.CreateInstance);
		}

		[Types.Info(Types.Language.RU, "Сохранить всё", Key = nameof(SaveAll))]
		public void СохранитьВсё(bool применитьИзменения = false, string комментарий = null, bool показыватьДиалогПодтверждения = false)
		{
			// Calls Context.SaveAll directly with the same argument positions as SaveAll.
			Context.SaveAll(применитьИзменения, комментарий, показыватьДиалогПодтверждения);
		}

		[Types.Info(Types.Language.RU, "Отменить всё", Key = nameof(CancelAll))]
		public void ОтменитьВсё(bool отменитьИзмененияНаРабочемСтоле = false)
		{
			// Delegates to CancelAll.
			CancelAll(отменитьИзмененияНаРабочемСтоле);
		}

		[Types.Info(Types.Language.RU, "Применить изменения на рабочем столе", Key = nameof(CheckInObjects))]
		public void ПрименитьИзмененияНаРабочемСтоле(Объекты объекты, string комментарий = null, bool показыватьДиалогПодтверждения = false)
		{
			// Static MacroContext call, as in CheckInObjects.
			MacroContext.CheckInObjectsCollection<Объект, Объекты>(объекты, комментарий, показыватьДиалогПодтверждения);
		}

		[Types.Info(Types.Language.RU, "Отменить изменения на рабочем столе", Key = nameof(UndoCheckOutObjects))]
		public void ОтменитьИзмененияНаРабочемСтоле(Объекты объекты)
		{
			// Static MacroContext call, as in UndoCheckOutObjects.
			MacroContext.UndoCheckOutObjectsCollection<Объект, Объекты>(объекты);
		}

		[Types.Info(Types.Language.RU, "Открыть окно просмотра (файлы)", EndsWithSemicolon = true, Key = nameof(OpenFilePreview))]
		public void ОткрытьОкноПросмотра(Объекты файлы)
		{
			// Forwards the file list typed as Объекты.
			Context.OpenFilePreview<Объект, Объекты>(файлы);
		}

		[Types.Info(Types.Language.RU, "Открыть окно просмотра (файл)", EndsWithSemicolon = true, Key = nameof(OpenFilePreview))]
		public void ОткрытьОкноПросмотра(Объект файл)
		{
			// Wraps one file into a one-element list so it reaches the same Context call.
			Context.OpenFilePreview<Объект, Объекты>((Объекты)new Объект[] { файл });
		}

		[Types.Info(Types.Language.RU, "Открыть рабочую страницу", EndsWithSemicolon = true, Key = nameof(OpenWorkingPage))]
		public void ОткрытьРабочуюСтраницу(string рабочаяСтраница)
		{
			// Forwards the page name to Context.
			Context.OpenWorkingPage(рабочаяСтраница);
		}

		[Types.Info(Types.Language.RU, "Обновить окно справочника", Key = nameof(RefreshReferenceWindow))]
		public void ОбновитьОкноСправочника()
		{
			// Forwards to Context with no arguments.
			Context.RefreshReferenceWindow();
		}

		[Types.Info(Types.Language.RU, "Обновить ЭУ рабочей страницы", Key = nameof(RefreshWorkingPageControl))]
		[Obsolete("Используйте ОбновитьЭлементыУправления")]
		public void ОбновитьКонтролРабочейСтраницы(params string[] именаЭлементовУправления)
		{
			// Obsolete; calls Context.RefreshWorkingPageControl, whereas the English
			// RefreshWorkingPageControl calls Context.RefreshControls.
			Context.RefreshWorkingPageControl(именаЭлементовУправления);
		}

		[Types.Info(Types.Language.RU, "Обновить диалог свойств", Key = nameof(RefreshPropertiesDialogContent))]
		[Obsolete("Используйте ОбновитьЭлементыУправления")]
		public void ОбновитьКонтентДиалогаСвойств()
		{
			// Obsolete; forwards to Context.RefreshPropertiesDialogContent.
			Context.RefreshPropertiesDialogContent();
		}

		[Types.Info(Types.Language.RU, "Обновить элементы управления", Key = nameof(RefreshControls))]
		public void ОбновитьЭлементыУправления(params string[] именаЭлементовУправления)
		{
			// With names, only the listed controls are passed on.
			Context.RefreshControls(именаЭлементовУправления);
		}

		[Types.Info(Types.Language.RU, "Обновить элементы управления", Key = nameof(RefreshControls))]
		public void ОбновитьЭлементыУправления()
		{
			// A call with no arguments binds here, not to the params overload.
			Context.RefreshControls();
		}

		[Types.Info(Types.Language.RU, "Обновить объекты справочника", Key = nameof(RefreshReferenceObjects))]
		public void ОбновитьОбъектыСправочника(Объекты объекты)
		{
			// Uses ObjectAccessorList<Объект> as the list type argument, where the English version
			// uses RefObjList.
			Context.RefreshReferenceObjects<Объект, ObjectAccessorList<Объект>>(объекты);
		}

		#region Русские имена для параметров системы
		/// <summary>
		/// Same logic as CurrentWindow but checks for and creates an Окно, on the shared field; a
		/// null window from Context is returned without caching.
		/// </summary>
		[Types.Info(Types.Language.RU, "Текущее окно", Key = nameof(CurrentWindow))]
		public Окно ТекущееОкно
		{
			get
			{
				if (!(_currentWindow is Окно))
				{
					IWindow window = Context.GetCurrentWindow();
					if (window == null)
						return null;

					_currentWindow = Окно.CreateInstance(window, Context);
				}

				return (Окно)_currentWindow;
			}
		}
		#endregion
		[Types.Info(Types.Language.RU, "Создать задание", Key = nameof(CreateMailTask))]
		public Задание СоздатьЗадание()
		{
			// A new task from Context on each call.
			return Context.CreateMailTask(Задание.CreateInstance);
		}

		[Types.Info(Types.Language.RU, "Создать сообщение", Key = nameof(CreateMailMessage))]
		public Сообщение СоздатьСообщение()
		{
			// ObjectModel.Сообщение is qualified because Сообщение is also a method name in this
			// class.
			return Context.CreateMailMessage(ObjectModel.Сообщение.CreateInstance);
		}

		[Types.Info(Types.Language.RU, "Записать в лог сообщение", EndsWithSemicolon = true, Key = nameof(LogMessage))]
		public void ЗаписатьВЛогСообщение(string message, ТипЗаписиЖурнала typeLogMessage)
		{
			// Forwards to Context.WriteMessageToLogFile.
			Context.WriteMessageToLogFile(message, typeLogMessage);
		}

		[Types.Info(Types.Language.RU, "Записать в лог текст", EndsWithSemicolon = true, Key = nameof(LogText))]
		public void ЗаписатьВЛогТекст(string text)
		{
			// Forwards to Context.WriteTextToLogFile.
			Context.WriteTextToLogFile(text);
		}

		[Types.Info(Types.Language.RU, "Получить типы объектов", Key = nameof(GetClassObjects))]
		public ТипОбъекта[] ПолучитьТипыОбъектов(string справочник, string[] типы = null)
		{
			// Wraps each class into a ТипОбъекта bound to Context and materializes them into an
			// array.
			return Context.GetClassObjects(справочник, типы).Select(c => ТипОбъекта.CreateInstance(c, Context)).ToArray();
		}
		#endregion

		#endregion

		/// <summary>
		/// Holds two flags, Enable and Visible, which both start true, so a new instance stays
		/// enabled and visible until a caller clears one.
		/// </summary>
		public class ButtonValidator
		{
			public bool Enable { get; set; } = true;

			public bool Visible { get; set; } = true;
		}


		/// <summary>
		/// Virtual hook with an empty body; calling it on a derived class that doesn't override it
		/// does nothing.
		/// </summary>
		public virtual void Run()
		{
		}
	}
}
