/*
 * Copies a set of reference objects under a destination object, together with their hierarchy,
 * links, files and applicability, or links existing equal objects in place of copies. A caller
 * gets a manager for a parameter group through the static creator map, calls one Initialize
 * overload to build Struct, may set link settings, then awaits Execute; Struct is required from
 * then on and is released by Dispose. Execute checks access, counts the work for progress, then
 * walks the source tree level by level on a worker thread. In that walk BorrowObjectImplement
 * handles one object and returns its children as the next level. Virtual hooks let subclasses act
 * before and after the run and take over creation of new objects.
 */
namespace SelroLia.DOCs.Model.References.Borrowing
{
	#region Using directives

	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;

	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Model.Access;
	using SelroLia.DOCs.Model.Classes;
	using SelroLia.DOCs.Model.References;
	using SelroLia.DOCs.Model.References.Files;
	using SelroLia.DOCs.Model.References.Nomenclature;
	using SelroLia.DOCs.Model.References.Revisions;
	using SelroLia.DOCs.Model.References.Links;
	using SelroLia.DOCs.Model.Macros;
	using SelroLia.DOCs.Model.Parameters;
	using SelroLia.DOCs.Model.Search;
	using SelroLia.DOCs.Model.Structure;
	using SelroLia.DOCs.Resources;

	using FolderObject = SelroLia.DOCs.Model.References.Files.FolderObject;
	using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;
	using System.Text.RegularExpressions;
	using Strings = SelroLia.DOCs.Resources.Strings;

	#endregion

	/// <summary>
	/// Класс для заимствования объектов. Не является потокобезопасным.
	/// </summary>
	public class BorrowObjectManager : IDisposable
	{
		#region Поля

		/// <summary>
		/// Maps a parameter group Guid to the factory that builds the manager for that group. It is
		/// static, so all instances share it; RegisterCreator creates it on first use and
		/// CreateInstance reads it.
		/// </summary>
		private static Dictionary<Guid, Func<BorrowObjectManager>> _creatorMap;

		/// <summary>
		/// Backing field of CurrentBorrowingObjectNumber, kept as a field so Interlocked.Increment
		/// can take it by ref. It is reset to zero when the counts are computed and advanced once
		/// per processed object for the progress messages.
		/// </summary>
		private int _currentBorrowingObject;
		/// <summary>
		/// Replaced as a whole by SetLinkSettings and exposed only through the read-only
		/// LinkSettings wrapper.
		/// </summary>
		private List<BorrowLinkSetting> _linkSettings = new List<BorrowLinkSetting>();
		/// <summary>
		/// Maps a source object whose reference is opened through a one-to-many or any-reference
		/// link to the same object, found by Id in a reference created from its ReferenceInfo.
		/// Filled while counting; read after a new object is committed, to attach that object to
		/// the link's master object.
		/// </summary>
		private Dictionary<ReferenceObject, ReferenceObject> _originalReferenceObjects = new Dictionary<ReferenceObject, ReferenceObject>();

		#endregion

		#region Конструкторы

		/// <summary>
		/// Создаёт менеджер заимствования.
		/// </summary>
		protected BorrowObjectManager()
		{
		}

		/// <summary>
		/// Уничтожает данный менеджер заимствования.
		/// </summary>
		~BorrowObjectManager()
		{
			// Runs cleanup with disposing set to false; Dispose() suppresses this call.
			Dispose(false);
		}

		#endregion

		#region Статические методы

		/// <summary>
		/// Создаёт менеджер заимствования соответствующий заданной группе параметров.
		/// </summary>
		/// <param name="parameterGroup">Группа параметров, для которой был создан менеджер.</param>
		/// <returns>Созданный менеджер заимствования.</returns>
		public static BorrowObjectManager CreateInstance(Guid parameterGroup)
		{
			// A group with no registered factory, and any group while nothing has been registered
			// yet, gets a plain BorrowObjectManager.
			Func<BorrowObjectManager> creator;
			return _creatorMap != null && _creatorMap.TryGetValue(parameterGroup, out creator)
				? creator()
				: new BorrowObjectManager();
		}

		/// <summary>
		/// Регистрирует функцию создания менеджера заимствования соответствующего заданной группе параметров.
		/// </summary>
		/// <param name="parameterGroup">Группа параметров, для которой создаётся менеджер.</param>
		/// <param name="factory">Функция создания менеджера.</param>
		public static void RegisterCreator(Guid parameterGroup, Func<BorrowObjectManager> factory)
		{
			// Guid.Empty cannot be registered, so CreateInstance with an empty Guid gets the base
			// class.
			if (parameterGroup == Guid.Empty)
				throw new ArgumentException(@"parameterGroup");

			if (factory == null)
				throw new ArgumentNullException(@"factory");

			if (_creatorMap == null)
				_creatorMap = new Dictionary<Guid, Func<BorrowObjectManager>>();

			// Indexer assignment: registering the same group again replaces the earlier factory
			// instead of throwing.
			_creatorMap[parameterGroup] = factory;
		}

		#endregion

		#region Методы

		/// <summary>
		/// Инициализирует данные заимствования объекта.
		/// </summary>
		/// <param name="objects">Множество заимствуемых объектов.</param>
		public void Initialize(ICollection<ReferenceObject> objects)
		{
			// Each Initialize overload rejects null or empty input, builds a new Struct from it
			// and only then calls AfterInitialized, so subclasses see a ready Struct in that hook.
			// Execute dereferences Struct and needs one of these overloads to run first.
			if (objects.IsNullOrEmpty())
				throw new ArgumentNullException(@"objects");

			Struct = new BorrowObjectStruct(objects);
			AfterInitialized();
		}

		/// <summary>
		/// Инициализирует данные заимствования объекта.
		/// </summary>
		/// <param name="links">Множество иерархических ссылок, к объекта в которых необходимо заимствовать.</param>
		public void Initialize(ICollection<ComplexHierarchyLink> links)
		{
			if (links.IsNullOrEmpty())
				throw new ArgumentNullException(@"links");

			Struct = new BorrowObjectStruct(links);
			AfterInitialized();
		}

		/// <summary>
		/// Инициализирует данные заимствования объекта.
		/// </summary>
		/// <param name="obj">Заимствуемый объекта.</param>
		public void Initialize(ReferenceObject obj)
		{
			if (obj == null)
				throw new ArgumentNullException(@"obj");

			Struct = new BorrowObjectStruct(obj);
			AfterInitialized();
		}

		/// <summary>
		/// Инициализирует данные заимствования объекта.
		/// </summary>
		/// <param name="link">Иерархическая ссылка, в объекта которой необходимо заимствовать.</param>
		public void Initialize(ComplexHierarchyLink link)
		{
			if (link == null)
				throw new ArgumentNullException(@"link");

			Struct = new BorrowObjectStruct(link);
			AfterInitialized();
		}

		/// <summary>
		/// Вызывается после инициализации параметров заимствования.
		/// </summary>
		protected virtual void AfterInitialized()
		{
		}

		/// <summary>
		/// Дополнительные настройки заимствования.
		/// </summary>
		protected IAdditionalSettings AdditionalSettings { get; set; }

		/// <summary>
		/// Настройки заимствования связей.
		/// </summary>
		public IReadOnlyCollection<BorrowLinkSetting> LinkSettings
		{
			get
			{
				// AsReadOnly wraps the current list; a wrapper taken earlier keeps showing the old
				// list once SetLinkSettings swaps in a new one.
				return _linkSettings.AsReadOnly();
			}
		}

		/// <summary>
		/// Устанавливает настройки заимствования связей.
		/// </summary>
		/// <param name="linkSettings">Настройки заимствования связей.</param>
		public void SetLinkSettings(ICollection<BorrowLinkSetting> linkSettings)
		{
			// Null or empty input clears the settings with an empty list instead of keeping the
			// old ones. Otherwise the items are copied into a new list, so later changes to the
			// caller's collection are not seen here.
			if (linkSettings.IsNullOrEmpty())
			{
				_linkSettings = new List<BorrowLinkSetting>(0);
				return;
			}

			_linkSettings = new List<BorrowLinkSetting>(linkSettings);
		}

		/// <summary>
		/// Выполняет заимствование.
		/// </summary>
		/// <param name="progress"> Интерфейс индикатора операции. </param>
		/// <param name="borrowStructureInitializer"> Метод инициализации параметров заимствования. </param>
		/// <param name="cancellationToken"> Токен уведомления о необходимости отмены. </param>
		/// <returns> Returns <b> true </b> если заимствование прошло успешно, иначе <b>false</b>. </returns>
		public async Task<bool> Execute(IProgress progress, Func<BorrowObjectStruct, IAdditionalSettings, CancellationToken, Task<bool>> borrowStructureInitializer, CancellationToken cancellationToken)
		{
			// In prototype mode NewObjectImplement copies through a clone of PrototypeCopyContext,
			// so the context must be set before the run starts.
			if (Struct.BorrowReference.PrototypeMode && Struct.PrototypeCopyContext == null)
				throw new Exception(@"You prototype copying. Need set PrototypeCopyContext property");

            // The optional initializer receives Struct, AdditionalSettings and the token. A false
            // result stops the run before any access check or copying. ConfigureAwait(true)
            // resumes on the captured context after each await.
            if ((borrowStructureInitializer != null) && (!await borrowStructureInitializer(Struct, AdditionalSettings, cancellationToken).ConfigureAwait(true)))
				return false;

			if (cancellationToken.IsCancellationRequested)
				return false;

			// Performs the copy. A false result means a hook, cancellation or a per-object step
			// stopped it, and then the formula is not run.
			if (!await ExecuteImplement(Struct, progress, cancellationToken).ConfigureAwait(true))
				return false;

			// A non-blank formula is evaluated once, after a successful copy, on the thread pool.
			// The macro context holds the source objects, the destination and the created objects.
			// An exception from the macro propagates out of Execute.
			var formula = Struct.Formula;
			if (!string.IsNullOrWhiteSpace(formula))
				await Task.Run(() =>
				{
					var macro = new FormulaMacro(formula);
					var context = new BorrowMacroContext(Struct.SourceObjects.ToList(), Struct.DestinationObject, Struct.ResultObjects);
					macro.Calculate(context);
				}, cancellationToken).ConfigureAwait(true);

			return true;
		}

		/// <summary>
		/// Вызывается перед началом операции заимствовния.
		/// </summary>
		/// <param name="borrowStruct">Параметры заимствования.</param>
		/// <param name="cancellationToken">Токен уведомления о необходимости отмены.</param>
		/// <returns>Если метод возвращает false, заимствование отменяется.</returns>
		protected virtual bool BeforeExecuteImplement(BorrowObjectStruct borrowStruct, CancellationToken cancellationToken)
		{
			// Resets and computes TotalBorrowingObjects and CurrentBorrowingObjectNumber, and
			// fills _originalReferenceObjects. An override that does not call the base leaves the
			// progress totals as they were.
			LoadAndCalculateBorrowingObjects(borrowStruct);
			return true;
		}

		/// <summary>
		/// Вызывается после завершения операции заимствовния.
		/// </summary>
		/// <param name="borrowStruct">Параметры заимствования.</param>
		/// <param name="cancellationToken">Токен уведомления о необходимости отмены.</param>
		protected virtual void AfterExecuteImplement(BorrowObjectStruct borrowStruct, CancellationToken cancellationToken)
		{
		}

		/// <summary>
		/// Вызывается для определения необходимости выполнения пользовательской операции заимствования НЕ существующего объекта.
		/// </summary>
		/// <param name="borrowStruct">Параметры заимствования.</param>
		/// <param name="borrowObject">Структура для создания объекта.</param>
		/// <param name="sourceObject">Объект для заимствования.</param>
		/// <param name="parentObject">Родительский объект, в котором должен обрабатываться заимствуемый объект.</param>
		/// <param name="link">Иерархическая ссылка из родительского объекта в заимствуемый.</param>
		/// <returns>Указывает, нужно ли выполнить пользовательскую операцию заимствования объекта.</returns>
		protected virtual bool CheckNewObjectImplement(BorrowObjectStruct borrowStruct, BorrowObject borrowObject, ReferenceObject sourceObject, ReferenceObject parentObject, ComplexHierarchyLink link)
		{
			// The base returns false, so NewObjectImplement takes its built-in copy path unless a
			// subclass overrides this.
			return false;
		}
		/// <summary>
		/// Вызывается для выполнения пользовательской операции заимствования НЕ существующего объекта.
		/// </summary>
		/// <param name="borrowStruct">Параметры заимствования.</param>
		/// <param name="borrowObject">Структура для создания объекта.</param>
		/// <param name="sourceObject">Объект для заимствования.</param>
		/// <param name="parentObject">Родительский объект, в котором должен обрабатываться заимствуемый объект.</param>
		/// <param name="link">Иерархическая ссылка из родительского объекта в заимствуемый.</param>
		/// <param name="newObject">Созданный в результате заимствования объект.</param>
		/// <param name="useCopyEvent">Указывает, нужно ли указывать функцию обработки события копирования объектов.</param>
		/// <returns>
		/// Результат выполнения пользовательской операции заимствования объекта.
		/// В случае, если операция не ревизии и нужно вызывать событие копирования справочного объектов пользователя, удалить объекты, созданные в результате выполнения операции.
		/// </returns>
		protected virtual bool? ExecuteNewObjectImplement(BorrowObjectStruct borrowStruct, BorrowObject borrowObject, ReferenceObject sourceObject, ReferenceObject parentObject, ComplexHierarchyLink link, ref ReferenceObject newObject, ref bool useCopyEvent)
		{
			// NewObjectImplement ignores the bool? result. It uses only newObject and
			// useCopyEvent, which come back through the ref parameters.
			return false;
		}

		/// <summary>
		/// Nothing changes in any of these cases: the destination is missing or has no Reference,
		/// there are no source objects, or BorrowReference is null.
		/// </summary>
		private void UpdateDestinationObject(BorrowObjectStruct borrowStruct)
		{
			if (borrowStruct.DestinationObject?.Reference == null)
				return;

			if (borrowStruct.SourceObjects.FirstOrDefault() == null)
				return;

			var borrowReference = borrowStruct.BorrowReference;

			if (borrowReference == null)
				return;

			// When the destination was loaded through a different Reference instance, it is
			// replaced by the object with the same Guid found in BorrowReference.
			if (borrowStruct.DestinationObject.Reference != borrowReference)
				borrowStruct.ForceUpdateDestinationObject(borrowReference.Find(borrowStruct.DestinationObject.Guid));
		}

		/// <summary>
		/// Выполняет заимствование указанных объетов под указанный родительский.
		/// </summary>
		/// <param name="borrowStruct"> Параметры заимствования. </param>
		/// <param name="progress"> Индикатор операции. </param>
		/// <param name="cancellationToken"> Токен отмены операции. </param>
		/// <returns>
		/// Если заимствование выполнено успешно, возвращается <b> true </b> и созданные объекты доступны через атрибут ResultObjects.
		/// Если заимствование завершилось с ошибкой, возвращается <b> false </b>.
		/// </returns>
		private async Task<bool> ExecuteImplement(BorrowObjectStruct borrowStruct, IProgress progress, CancellationToken cancellationToken)
		{
			// Runs in this order: access check (throws on denial), BeforeExecuteImplement,
			// destination refresh, recursive copy on a worker thread, collection of results,
			// AfterExecuteImplement.
			if (borrowStruct == null)
				return false;

			await ValidateDestinationAccess(borrowStruct, cancellationToken).ConfigureAwait(true);

			if (!BeforeExecuteImplement(borrowStruct, cancellationToken))
				return false;

			UpdateDestinationObject(borrowStruct);

			// Each top-level borrow object becomes a work item whose new parent is the destination
			// and whose Order is 0. The source hierarchy link travels along for link parameters
			// and applicability.
			var objects = new List<BorrowDataObject>(borrowStruct.BorrowObjects.Select(x => new BorrowDataObject(x, x.ReferenceObject, borrowStruct.DestinationObject, x.ComplexLink)));

			// BorrowObjectsRecursive returns null on failure or cancellation, and otherwise the
			// results of the first level that produced any. Both null and an empty list count as
			// failure here. So if every top item was ignored, locked or only linked to an existing
			// object, the list is empty and the run reports false.
			var result = !(await Task.Run(() => BorrowObjectsRecursive(borrowStruct, objects, progress, true, cancellationToken), cancellationToken).ConfigureAwait(true))
							.IsNullOrEmpty();
			if (!result)
				return false;

			// Only non-null results of the top-level items are added. Objects created at deeper
			// levels are reached through their parents.
			borrowStruct.ResultObjects.AddRange(objects.Where(x => x.ResultObject != null)
							.Select(x => x.ResultObject));

			AfterExecuteImplement(borrowStruct, cancellationToken);
			return result;
		}

		private async Task ValidateDestinationAccess(BorrowObjectStruct borrowStruct, CancellationToken cancellationToken)
		{
			// With an active design context, only the right to change that context is checked, and
			// the structure-type check further down is not reached.
			if (borrowStruct.Reference.ConfigurationSettings?.ActiveDesignContext != null)
			{
				var hasAccess = await Task.Run(
					() => AccessRights.IsCommandAllowed(AccessType.Object.Change, borrowStruct.Reference.ConfigurationSettings.ActiveDesignContext), cancellationToken)
							.ConfigureAwait(true);

				if (!hasAccess)
					throw new InvalidOperationException(string.Format(Strings.Messages.NoAccessForEditDesignContext, borrowStruct.Reference.ConfigurationSettings.ActiveDesignContext));
			}
			else
			{
				// Without a destination the new objects go to the root, which requires the right
				// to create objects in the reference itself.
				if (borrowStruct.DestinationObject == null)
				{
					var hasAccess = await Task.Run(() => AccessRights.IsCommandAllowed(AccessType.Object.CreateChildren, borrowStruct.Reference.ParameterGroup.ReferenceInfo), cancellationToken)
									.ConfigureAwait(true);

					if (!hasAccess)
						throw new InvalidOperationException(Strings.Messages.NoRightsToCreateObject);
				}
				else
				{
					AccessCommand[] commands;
					// In a complex hierarchy items are attached by hierarchy links. Link creation
					// is therefore always required there, and child creation only when at least
					// one item will be created as new. Simple or flat references need only the
					// child-creation right on the destination.
					if (borrowStruct.Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex)
						if (borrowStruct.BorrowObjects.Any(x => x.GetObjectStatus(false) == BorrowObjectStatus.New))
							commands = new[] {AccessType.Object.CreateChildren, AccessType.Object.ObjectCreateHierarchyLink};
						else
							commands = new[] {AccessType.Object.ObjectCreateHierarchyLink};
					else
						commands = new[] {AccessType.Object.CreateChildren};

					var hasAccess = await Task.Run(() => AccessRights.IsCommandAllowed(commands, borrowStruct.DestinationObject), cancellationToken).ConfigureAwait(true);

					if (!hasAccess)
						throw new InvalidOperationException(Strings.Messages.NoRightsToEditObject + @" """ + borrowStruct.DestinationObject + @"""");
				}

				// Checked for both the root case and the destination case, after the per-object
				// rights.
				if (!borrowStruct.Reference.UserHasAccessToEditObjectsInCurrentStructureType())
					throw new InvalidOperationException(Strings.Messages.NoRightsToEditCurrentStructure);
			}
		}

		/// <summary>
		/// Works level by level: each pass handles the current list and collects the children that
		/// the handled items queue for the next pass, until a pass yields none. Returns null for
		/// empty input, for any failed item, or on cancellation during ordering. Otherwise returns
		/// the result objects of the first pass that produced any. Example: a root with two
		/// children gives a one-item pass, then a two-item pass, then an empty list that ends the
		/// loop.
		/// </summary>
		private List<ReferenceObject> BorrowObjectsRecursive(BorrowObjectStruct borrowStruct, List<BorrowDataObject> objects, IProgress progress, Boolean incrementProgressCounter, CancellationToken cancellationToken)
		{
			if (objects.IsNullOrEmpty()) return null;

			var lockObj = new Object();
			var error = false;
			// Ordering support is read from the first item's reference and applied to the items of
			// every pass.
			var hasOrder = objects.First().SourceBorrowObject.Reference.ParameterGroup.SupportsOrder;

			var resultList = new List<ReferenceObject>();
			var nextStepObjects = new List<BorrowDataObject>();

			while (objects.Count > 0)
			{
				nextStepObjects = new List<BorrowDataObject>();

				// A lone item skips linking of existing objects, revision union and reordering,
				// which act only when a pass has several items.
				if (objects.Count == 1)
				{
					if (!BorrowObjectImplement(borrowStruct, objects[0], progress, incrementProgressCounter, cancellationToken, out var tempObjects))
					{
						return null;
					}
					nextStepObjects = tempObjects;
				}
				else
				{
					// Remembered so the ordering message can show the range of object numbers
					// handled in this pass.
					var firstIndex = CurrentBorrowingObjectNumber;

					// Items are grouped by source object, so copies of one source under several
					// parents are handled together. In a complex hierarchy, matches to existing
					// objects are first linked in one batch and removed from groupList, before the
					// per-item loop runs.
					foreach (var group in objects.GroupBy(o => o.SourceObject))
					{
						var groupList = group.ToList();

						if (borrowStruct.Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex)
						{
							TryToLinkObjects(borrowStruct, groupList, progress, incrementProgressCounter, cancellationToken);
						}

						foreach (var obj in groupList)
						{
							if (BorrowObjectImplement(borrowStruct, obj, progress, incrementProgressCounter, cancellationToken, out var tempObjectsList))
							{
								if (tempObjectsList.Count > 0)
								{
									lock (lockObj)
									{
										nextStepObjects.AddRange(tempObjectsList);
									}
								}
							}
							else
							{
								// The break leaves only the current group. The remaining groups
								// still run before the error check returns null.
								error = true;
								break;
							}
						}
					}

					if (error)
					{
						return null;
					}

					// Runs after every item of the pass has its result, because revisions are
					// joined among result objects of the same level.
					UnionRevisionsIfNeed(objects);

					if (hasOrder)
					{
						if (progress != null)
							progress.Report(String.Format(Strings.Messages.BorrowingObjectsOrderMessage, firstIndex, CurrentBorrowingObjectNumber));

						if (cancellationToken.IsCancellationRequested)
							return null;

						// Results are grouped by the Id of their new parent and sorted by Order,
						// the 1-based position assigned when the parent queued them. The first
						// result in each group only supplies the Reference that performs
						// SetObjectsOrder. OrderBy is stable, so items with equal Order keep their
						// list order.
						var parentGroups = objects
							.Where(o => o.ResultObject != null && o.ParentObject != null)
							.GroupBy(o => o.ParentObject.SystemFields.Id);
						foreach (var parentGroup in parentGroups)
						{
							var parentObject = parentGroup.FirstOrDefault(x => x.ResultObject != null)
								?.ResultObject;

							if (parentObject == null)
								continue;

							var parentReference = parentObject.Reference;
							parentReference.SetObjectsOrder(parentGroup.OrderBy(g => g.Order)
								.Select(g => g.ResultObject));
						}
					}
				}

				// Only the first pass with any result fills the list, so the method returns the
				// top results and not every created object.
				if (resultList.Count == 0)
				{
					resultList.AddRange(objects.Where(x => x.ResultObject != null).Select(x => x.ResultObject));
				}

				objects = nextStepObjects;
			}

			return resultList;
		}

		/// <summary>
		/// Acts on items whose borrow object is not ignored, resolves to Exist and names an
		/// existing equal object. For each new parent, links to all those existing objects are
		/// created in one call; each link then gets applicability and parameter values, and the
		/// links still open are committed together. Matched items are removed from both lists, so
		/// BorrowObjectsRecursive does not process them again and they queue no children. Returns
		/// false only on cancellation.
		/// </summary>
		private bool TryToLinkObjects(BorrowObjectStruct borrowStruct, List<BorrowDataObject> borrowData, IProgress progress, Boolean incrementProgressCounter, CancellationToken cancellationToken)
		{
			if (borrowData.All(x => x.SourceBorrowObject.Ignored))
			{
				return true;
			}

			var linkedObjects = borrowData.Where(x => x.SourceBorrowObject.Ignored == false &&
							x.SourceBorrowObject.GetObjectStatus(true) == BorrowObjectStatus.Exist &&
							x.SourceBorrowObject.ExistingUniqueObjectByEqualsParameters != null).ToList();

			if (linkedObjects.IsNullOrEmpty())
			{
				return true;
			}

			foreach (var parentGroup in linkedObjects.GroupBy(x => x.ParentObject))
			{
				var links = new List<ComplexHierarchyLink>();

				// Each created link is matched back to its item by child object and parent; a link
				// with no matching item is skipped.
				foreach (var newLink in Reference.CreateComplexHierarchyLinks(new[] { parentGroup.Key }, parentGroup.Select(x => x.SourceBorrowObject.ExistingUniqueObjectByEqualsParameters), true))
				{
					try
					{
						if (cancellationToken.IsCancellationRequested)
						{
							return false;
						}

						var foundObject = linkedObjects.FirstOrDefault(x => x.SourceBorrowObject.ExistingUniqueObjectByEqualsParameters == newLink.ChildObject && x.ParentObject == parentGroup.Key);
						if (foundObject == null)
						{
							continue;
						}

						linkedObjects.Remove(foundObject);
						borrowData.Remove(foundObject);

						ReferenceObject sourceObject = foundObject.SourceObject;
						ComplexHierarchyLink hierarchyLink = foundObject.HierarchyLink;
						BorrowObject sourceBorrowObject = foundObject.SourceBorrowObject;

						// These items leave the per-item loop, so the progress counter and message
						// advance here instead, keeping the numbering in step with
						// TotalBorrowingObjects.
						if (incrementProgressCounter)
							Interlocked.Increment(ref _currentBorrowingObject);

						if (progress != null)
							progress.Report(String.Format(Strings.Texts.BorrowingObjectText, CurrentBorrowingObjectNumber, TotalBorrowingObjects, sourceObject));

						if (sourceBorrowObject.CopyApplicability && sourceObject.Reference.ParameterGroup.SupportsApplicability && hierarchyLink != null)
						{
							sourceObject.Reference.Connection.References.ProductsApplicability.CopyApplicability(hierarchyLink, newLink);
						}

						// Applies only when the reference has a hierarchy parameter group. Values
						// come from the source hierarchy link first and then from the borrow
						// parameter map, so the map wins where both set a parameter.
						if (newLink.Reference.ParameterGroup.HierarchyGroup != null)
						{
							if (!newLink.Changing)
								newLink.BeginChanges();

							if (hierarchyLink != null)
								newLink.ParameterValues.SetValues(hierarchyLink.ParameterValues);

							newLink.ParameterValues.SetValues(sourceBorrowObject.GetBorrowParametersMap());
						}

						if (newLink.Changing)
						{
							links.Add(newLink);
						}
					}
					catch (Exception)
					{
						// A failing link has its open changes cancelled before the exception
						// propagates.
						if (newLink != null && newLink.Changing)
							newLink.CancelChanges();
						throw;
					}
				}

				if (links.Count > 0)
				{
					// All open links for this parent are committed in one call.
					Reference.EndChanges(links);
				}
			}

			return true;
		}

		private void UnionRevisionsIfNeed(List<BorrowDataObject> objects)
		{
			// Joining is needed only in references with revisions, and only for groups of two or
			// more items that share a logical object Guid. Example: revisions A and B of one
			// object, copied together, produce two independent copies until UnionRevisions makes
			// the copy of B a revision of the copy of A.
			if (objects.IsNullOrEmpty())
				return;

			if (!objects[0].SourceObject.Reference.ParameterGroup.SupportsRevisions)
				return;

			var logicals = objects.GroupBy(o => o.SourceObject.SystemFields.LogicalObjectGuid);
			foreach (var group in logicals)
			{
				if (group.CountMoreThan(1))
					UnionRevisions(group);
			}
		}

		private void UnionRevisions(IEnumerable<BorrowDataObject> objects)
		{
			// Sorted by RevisionName with the default string comparison, then null results are
			// dropped. The first remaining result becomes the base, and each other result is
			// modified to use the base's logical object Guid.
			var oList = objects.OrderBy(o => o.SourceObject.SystemFields.RevisionName)
								.Where(x => x.ResultObject != null)
								.Select(o => o.ResultObject)
								.ToList();

			if (oList.Count == 0) return;

			var firstObject = oList.First();

			oList.Remove(firstObject);
			oList.Where(o => o != firstObject).ToList().ForEach(o => o.Modify(obj => obj.UseAsRevision(firstObject.SystemFields.LogicalObjectGuid)));
		}

		/// <summary>
		/// Three outcomes, all consumed by BorrowObjectImplement. True: no existing equal object,
		/// so the item ends as a success with no result. False: no parent to link under, so the
		/// item fails. Null: continue with newLink from the parent to the existing object, which is
		/// committed later. In every case ResultObject stays null and no children are queued.
		/// </summary>
		private Boolean? ExistObjectImplement(BorrowObject borrowObject, ReferenceObject parentObject, out ComplexHierarchyLink newLink)
		{
			newLink = null;

			if (borrowObject.ExistingUniqueObjectByEqualsParameters == null)
			{
				return true;
			}

			if (parentObject == null)
			{
				return false;
			}

			newLink = parentObject.CreateChildLink(borrowObject.ExistingUniqueObjectByEqualsParameters);
			return null;
		}

		/// <summary>
		/// Returns false when no copy was made, true when no revision was created and the object
		/// is skipped, and null to continue. The custom path always continues with whatever
		/// newObject it set.
		/// </summary>
		private Boolean? NewObjectImplement(BorrowObjectStruct borrowStruct, BorrowObject borrowObject, ReferenceObject sourceObject, ReferenceObject parentObject, ComplexHierarchyLink link, ref ReferenceObject newObject, IProgress progress, CancellationToken cancellationToken, out bool useCopyEvent)
		{
			useCopyEvent = false;

			if (CheckNewObjectImplement(borrowStruct, borrowObject, sourceObject, parentObject, link))
			{
				ExecuteNewObjectImplement(borrowStruct, borrowObject, sourceObject, parentObject, link, ref newObject, ref useCopyEvent);
			}
			else
			{
				// A revision type on the borrow object makes the copy a new revision of the source
				// at that level instead of a separate object. If the source class has no naming
				// rule, or no level with that Guid, the item is skipped as a success.
				if (borrowObject.RevisionTypeGuid != Guid.Empty)
				{
					var type = sourceObject.Class.RevisionNamingRule?.RevisionLevels.AsList.FirstOrDefault(x => x.Guid == borrowObject.RevisionTypeGuid);

					if (type == null)
						return true;

					if (type != null)
					{
						// In a complex hierarchy the revision is created without a parent and then
						// linked under the parent by a committed hierarchy link. In other
						// hierarchies the parent is passed to CreateRevision. The revision is left
						// in edit mode so parameters can be set below.
						var complexLink = borrowObject.ReferenceObject.Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex;

						newObject = sourceObject.CreateRevision(type, complexLink ? null : parentObject, false, borrowObject.CopyApplicability);

						if (complexLink && parentObject != null)
						{
							var createdLink = parentObject.CreateChildLink(newObject);
							if (createdLink.Changing)
								createdLink.EndChanges();
						}

						if (!newObject.Changing)
							newObject.BeginChanges();
					}
				}
				else
				{
					// Prototype mode copies through a clone of PrototypeCopyContext with children
					// included, so ContextCopyObject decides for each copied object. Struct is
					// stored in the context parameters under the key "Struct" for that handler.
					// useCopyEvent tells the caller that this copy already handles children and
					// files.
					if (sourceObject.Reference.PrototypeMode)
					{
						var context = Struct.PrototypeCopyContext.Clone();

						context.ParentObject = parentObject;
						context.CopyChildren = true;
						context.CopyObject += (sender, args) => ContextCopyObject(sender, args, progress, cancellationToken);

						context.Parameters[$"{nameof(Struct)}"] = borrowStruct;

						useCopyEvent = true;

						var result = sourceObject.Reference.CopyReferenceObject(sourceObject, context);

						if (result != null)
						{
							newObject = result.GetNewObject(sourceObject);
						}
					}
					else
					{
						// Otherwise only the source object itself is copied under parentObject;
						// BorrowObjectImplement queues its children afterwards.
						newObject = sourceObject.CreateCopy(null, parentObject);
					}

					if (newObject == null)
					{
						return false;
					}
				}

				// Borrow parameter values are applied to the new object on every built-in path,
				// revisions included.
				newObject.ParameterValues.SetValues(borrowObject.GetBorrowParametersMap());
			}

			return null;
		}

		private Boolean CopyFilesImplement(ReferenceObject newObject, ReferenceObject sourceObject, IProgress progress, CancellationToken cancellationToken)
		{
			var linksToFiles = new List<ParameterGroup>();
			// Collects each to-one and to-many link group of the new object whose slave group is
			// the system files group. CopyFiles then replaces the linked files with copies, and
			// its result is returned unchanged.
			foreach (var group in newObject.Links.ToOne.LinkGroups)
				if (group.SlaveGroup != null &&
					group.SlaveGroup.Guid == SystemParameterGroups.Files)
					linksToFiles.Add(group);

			foreach (var group in newObject.Links.ToMany.LinkGroups)
				if (group.SlaveGroup != null &&
					group.SlaveGroup.Guid == SystemParameterGroups.Files)
					linksToFiles.Add(group);

			if (!CopyFiles(newObject, linksToFiles, sourceObject, progress, cancellationToken))
				return false;

			return true;
		}

		/// <summary>
		/// Handles one work item. It advances progress, resolves the borrow status, creates,
		/// revises or links the object, fills its links, copies files and applicability, and
		/// commits. On success it records ResultObject and returns the source's children as
		/// next-level items in borrowData. Returns false only for a null source, cancellation or a
		/// failed step; ignored and locked items return true with no result and no children. Any
		/// exception cancels the pending edits of newLink and newObject and is rethrown.
		/// </summary>
		private Boolean BorrowObjectImplement(BorrowObjectStruct borrowStruct, BorrowDataObject borrowDataObject, IProgress progress, Boolean incrementProgressCounter, CancellationToken cancellationToken, out List<BorrowDataObject> borrowData)
		{
			var sourceObject = borrowDataObject.SourceObject;
			var parentObject = borrowDataObject.ParentObject;

			var borrowObject = borrowDataObject.SourceBorrowObject;
			var borrowLink = borrowDataObject.HierarchyLink;

			borrowData = new List<BorrowDataObject>();

			if (sourceObject == null) return false;

			// The counter advances before the ignored and status checks, so ignored and locked
			// items are counted too, as LoadAndCalculateBorrowingObjects keeps them in the total.
			// Nested copies of linked objects pass false and are not counted.
			if (incrementProgressCounter)
				Interlocked.Increment(ref _currentBorrowingObject);
			progress?.Report(String.Format(Strings.Texts.BorrowingObjectText, CurrentBorrowingObjectNumber, TotalBorrowingObjects, sourceObject));

			if (cancellationToken.IsCancellationRequested)
				return false;

			var isLink = true;
			var useCopyEvent = false;
			ReferenceObject newObject = null;
			ComplexHierarchyLink newLink = null;

			if (borrowObject.Ignored)
				return true;

			// Children of the borrow object are loaded before its status is read. IsChildrenLoaded
			// below selects whether per-link settings are applied.
			borrowDataObject.SourceBorrowObject.LoadChildrenInternal();

			BorrowObjectStatus borrowStatus;

			try
			{
				borrowStatus = borrowObject.GetObjectStatus();
				switch (borrowStatus)
				{
					case BorrowObjectStatus.Locked:
						return true;
					case BorrowObjectStatus.Exist:
						{
							var result = ExistObjectImplement(borrowObject, parentObject, out newLink);
							if (result.HasValue)
								return result.Value;
							break;
						}

					case BorrowObjectStatus.New:
						{
							var newResult = NewObjectImplement(borrowStruct, borrowObject, sourceObject, parentObject, borrowLink, ref newObject, progress, cancellationToken, out useCopyEvent);
							// A prototype copy brings its children itself, so isLink is false and
							// the children are not queued again at the end.
							isLink = !useCopyEvent;

							if (newResult.HasValue && newResult.HasValue)
								return newResult.Value;

							// For a top-level source the new link is searched among the new
							// object's parent links; otherwise it is searched among the parent's
							// child links. It receives applicability and link parameters later.
							if (parentObject != null && parentObject.Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex)
							{
								if (borrowStruct.SourceObjects.Any(x => x.ReferenceObject == sourceObject))
								{
									newLink = newObject.Parents.GetHierarchyLinks().FirstOrDefault(o => o.ParentObject == parentObject);
								}
								else
								{
									var newro = newObject;
									newLink = parentObject.Children.GetHierarchyLinks().FirstOrDefault(o => o.ChildObject == newro);
								}
							}

							// Each link kind of the new object is handled the same way. If the
							// borrow object has settings for that link group, they are applied and
							// continue skips the hidden-link step. Otherwise, with
							// ClearHiddenLinks set, any value copied from the source is removed.
							if (borrowObject.IsChildrenLoaded)
							{
								foreach (var oneToOneLink in newObject.Links.ToOne)
								{
									if (borrowObject.HasAnyLinkedObject(oneToOneLink.LinkGroup.Guid, false))
									{
										foreach (var linkedObject in borrowObject.GetLinkedObjects(new BorrowLinkKey(oneToOneLink.LinkGroup.Guid, false)))
										{
											if (linkedObject.Ignored)
											{
												ClearToOneLink(oneToOneLink);
												continue;
											}
											// An ignored linked object clears the link. Copy
											// borrows a new linked object through a nested
											// BorrowObjectsRecursive call that does not advance
											// the counter, commits it and links the copy; if that
											// yields no result, the link is cleared. Link keeps
											// the original linked object. Under Copy, a linked
											// object that is not new leaves the link as copied.
											switch (linkedObject.Action)
											{
												case BorrowLinkedObjectAction.Copy: //Если связанный объект новый, его нужно будет включить в список объектов для заимствования
													if (linkedObject.GetObjectStatus(false) != BorrowObjectStatus.New)
														continue;
													var newLinkedObject = linkedObject.GetOriginalObject();
													if (newLinkedObject == null)
														continue;
													ReferenceObject linkedReferenceObject = null;

													var linkedBorrowData = new BorrowDataObject(linkedObject, newLinkedObject, newLinkedObject.Parent);
													var result = BorrowObjectsRecursive(borrowStruct, new List<BorrowDataObject> { linkedBorrowData }, progress, false, cancellationToken);
													if (!result.IsNullOrEmpty() &&
														linkedBorrowData.ResultObject != null)
													{
														linkedReferenceObject = linkedBorrowData.ResultObject;
														if (linkedReferenceObject.Changing)
														{
															if (linkedReferenceObject.SaveSet == null)
																linkedReferenceObject.EndChanges();
															else
																linkedReferenceObject.SaveSet.EndChanges();
														}
													}

													oneToOneLink.SetLinkedObject(linkedReferenceObject);
													break;
												case BorrowLinkedObjectAction.Link:
													oneToOneLink.SetLinkedObject(linkedObject.ReferenceObject);
													break;
											}
										}
										continue;
									}

									if (borrowStruct.ClearHiddenLinks)
									{
										if (!oneToOneLink.IsEmptyLinkedObjects)
										{
											ClearToOneLink(oneToOneLink);
										}
									}
								}

								// Follows the to-one rules, with the swapped direction of the link
								// group in the settings key.
								foreach (var swappedOneToOneLink in newObject.Links.SwappedToOne)
								{
									if (borrowObject.HasAnyLinkedObject(swappedOneToOneLink.LinkGroup.Guid, true))
									{
										foreach (var linkedObject in borrowObject.GetLinkedObjects(new BorrowLinkKey(swappedOneToOneLink.LinkGroup.Guid, true)))
										{
											if (linkedObject.Ignored)
											{
												ClearToOneLink(swappedOneToOneLink);
												continue;
											}
											switch (linkedObject.Action)
											{
												case BorrowLinkedObjectAction.Copy: //Если связанный объект новый, его нужно будет включить в список объектов для заимствования
													if (linkedObject.GetObjectStatus(false) != BorrowObjectStatus.New)
														continue;
													var newLinkedObject = linkedObject.GetOriginalObject();
													if (newLinkedObject == null)
														continue;
													ReferenceObject linkedReferenceObject = null;

													var linkedBorrowData = new BorrowDataObject(linkedObject, newLinkedObject, newLinkedObject.Parent);
													var result = BorrowObjectsRecursive(borrowStruct, new List<BorrowDataObject> { linkedBorrowData }, progress, false, cancellationToken);
													if (!result.IsNullOrEmpty() &&
														linkedBorrowData.ResultObject != null)
													{
														linkedReferenceObject = linkedBorrowData.ResultObject;
														if (linkedReferenceObject.Changing)
														{
															if (linkedReferenceObject.SaveSet == null)
																linkedReferenceObject.EndChanges();
															else
																linkedReferenceObject.SaveSet.EndChanges();
														}
													}

													swappedOneToOneLink.SetLinkedObject(linkedReferenceObject);
													break;
												case BorrowLinkedObjectAction.Link:
													swappedOneToOneLink.SetLinkedObject(linkedObject.ReferenceObject);
													break;
											}
										}
										continue;
									}

									if (borrowStruct.ClearHiddenLinks)
									{
										if (!swappedOneToOneLink.IsEmptyLinkedObjects)
										{
											ClearToOneLink(swappedOneToOneLink);
										}
									}
								}

								// Links to a complex hierarchy act only on Link settings, which
								// set the chosen hierarchy link. Copy leaves the link as copied,
								// and an ignored entry clears it.
								foreach (var oneToOneLinkToComplexHierarchy in newObject.Links.ToOneToComplexHierarchy)
								{
									if (borrowObject.HasAnyLinkedObject(oneToOneLinkToComplexHierarchy.LinkGroup.Guid, false))
									{
										foreach (var linkedObject in borrowObject.GetLinkedObjects(new BorrowLinkKey(oneToOneLinkToComplexHierarchy.LinkGroup.Guid, false)))
										{
											if (linkedObject.Ignored)
											{
												ClearToOneToComplexLink(oneToOneLinkToComplexHierarchy);
												continue;
											}
											switch (linkedObject.Action)
											{
												case BorrowLinkedObjectAction.Copy: //Копируем только связи которые ссылаются на копируемые объекты
													break;
												case BorrowLinkedObjectAction.Link:
													oneToOneLinkToComplexHierarchy.SetLinkedComplexLink(linkedObject.ComplexLink);
													break;
											}
										}
										continue;
									}

									if (borrowStruct.ClearHiddenLinks)
									{
										if (!oneToOneLinkToComplexHierarchy.IsEmptyLinkedObjects)
										{
											ClearToOneToComplexLink(oneToOneLinkToComplexHierarchy);
										}
									}
								}

								// To-many links are emptied first and refilled only from
								// non-ignored settings, so entries not listed are dropped.
								foreach (var oneToManyLink in newObject.Links.ToMany.OfType<OneToManyLink>())
								{
									if (borrowObject.HasAnyLinkedObject(oneToManyLink.LinkGroup.Guid, false))
									{
										ClearToManyLink(oneToManyLink);
										foreach (var linkedObject in borrowObject.GetLinkedObjects(new BorrowLinkKey(oneToManyLink.LinkGroup.Guid, false))
															.Where(x => !x.Ignored))
										{
											switch (linkedObject.Action)
											{
												case BorrowLinkedObjectAction.Copy: //Если связанный объект новый, его нужно будет включить в список объектов для заимствования
													if (linkedObject.GetObjectStatus(false) != BorrowObjectStatus.New)
														continue;
													var newLinkedObject = linkedObject.GetOriginalObject();
													if (newLinkedObject == null)
														continue;

													ReferenceObject linkedReferenceObject = null;
													try
													{
														var linkedBorrowData = new BorrowDataObject(linkedObject, newLinkedObject, newLinkedObject.Parent);
														var result = BorrowObjectsRecursive(borrowStruct, new List<BorrowDataObject> { linkedBorrowData }, progress, false, cancellationToken);
														if (!result.IsNullOrEmpty())
														{
															linkedReferenceObject = linkedBorrowData.ResultObject;

															// If the copied linked object has this link group
															// and it is to-many, the source borrow object is
															// removed from it. The copy is then committed,
															// through its SaveSet when it has one, and added to
															// the link.
															var linkGroup = linkedReferenceObject.FindRelation(oneToManyLink.LinkGroup.Guid);
															if (linkGroup != null && linkGroup.IsLinkToMany)
															{
																if (!linkedReferenceObject.Changing)
																	linkedReferenceObject.BeginChanges(true);
																if (linkGroup.IsLinkToMany)
																	linkedReferenceObject.RemoveLinkedObject(oneToManyLink.LinkGroup.Guid, borrowObject.ReferenceObject);
															}

															if (linkedReferenceObject.SaveSet == null)
															{
																if (linkedReferenceObject.Changing)
																	linkedReferenceObject.EndChanges();
															}
															else if (linkedReferenceObject.SaveSet.Changing)
																linkedReferenceObject.SaveSet.EndChanges();

															oneToManyLink.AddLinkedObject(linkedReferenceObject);
														}
													}
													catch (Exception)
													{
														if (linkedReferenceObject != null && linkedReferenceObject.Changing)
														{
															if (linkedReferenceObject.SaveSet != null)
																linkedReferenceObject.SaveSet.CancelChanges();
															else
																linkedReferenceObject.CancelChanges();
														}
														throw;
													}
													break;
												case BorrowLinkedObjectAction.Link:
													oneToManyLink.AddLinkedObject(linkedObject.ReferenceObject);
													break;
											}
										}
										continue;
									}

									if (borrowStruct.ClearHiddenLinks)
									{
										if (!oneToManyLink.IsEmptyLinkedObjects)
										{
											ClearToManyLink(oneToManyLink);
										}
									}
								}

								// Follows the to-many rules, with the swapped direction of the
								// link group in the settings key.
								foreach (var oneToManyLink in newObject.Links.SwappedToMany.OfType<OneToManyLink>())
								{
									if (borrowObject.HasAnyLinkedObject(oneToManyLink.LinkGroup.Guid, true))
									{
										ClearToManyLink(oneToManyLink);
										foreach (var linkedObject in borrowObject.GetLinkedObjects(new BorrowLinkKey(oneToManyLink.LinkGroup.Guid, true))
															.Where(x => !x.Ignored))
										{
											switch (linkedObject.Action)
											{
												case BorrowLinkedObjectAction.Copy: //Если связанный объект новый, его нужно будет включить в список объектов для заимствования
													if (linkedObject.GetObjectStatus(false) != BorrowObjectStatus.New)
														continue;
													var newLinkedObject = linkedObject.GetOriginalObject();
													if (newLinkedObject == null)
														continue;

													ReferenceObject linkedReferenceObject = null;
													try
													{
														var linkedBorrowData = new BorrowDataObject(linkedObject, newLinkedObject, newLinkedObject.Parent);
														var result = BorrowObjectsRecursive(borrowStruct, new List<BorrowDataObject> { linkedBorrowData }, progress, false, cancellationToken);
														if (!result.IsNullOrEmpty())
														{
															linkedReferenceObject = linkedBorrowData.ResultObject;

															var linkGroup = linkedReferenceObject.FindRelation(oneToManyLink.LinkGroup.Guid);
															if (linkGroup != null && linkGroup.IsLinkToMany)
															{
																if (!linkedReferenceObject.Changing)
																	linkedReferenceObject.BeginChanges(true);
																if (linkGroup.IsLinkToMany)
																	linkedReferenceObject.RemoveLinkedObject(oneToManyLink.LinkGroup.Guid, borrowObject.ReferenceObject);
															}

															if (linkedReferenceObject.SaveSet == null)
															{
																if (linkedReferenceObject.Changing)
																	linkedReferenceObject.EndChanges();
															}
															else if (linkedReferenceObject.SaveSet.Changing)
																linkedReferenceObject.SaveSet.EndChanges();

															oneToManyLink.AddLinkedObject(linkedReferenceObject);
														}
													}
													catch (Exception)
													{
														if (linkedReferenceObject != null && linkedReferenceObject.Changing)
														{
															if (linkedReferenceObject.SaveSet != null)
																linkedReferenceObject.SaveSet.CancelChanges();
															else
																linkedReferenceObject.CancelChanges();
														}
														throw;
													}
													break;
												case BorrowLinkedObjectAction.Link:
													oneToManyLink.AddLinkedObject(linkedObject.ReferenceObject);
													break;
											}
										}
										continue;
									}

									if (borrowStruct.ClearHiddenLinks)
									{
										if (!oneToManyLink.IsEmptyLinkedObjects)
										{
											ClearToManyLink(oneToManyLink);
										}
									}
								}

								// Emptied first and refilled only from Link settings, using their
								// hierarchy links.
								foreach (var oneToManyLinkToComplexHierarchy in newObject.Links.ToManyToComplexHierarchy)
								{
									if (borrowObject.HasAnyLinkedObject(oneToManyLinkToComplexHierarchy.LinkGroup.Guid, false))
									{
										ClearToManyToComplexLinkLink(oneToManyLinkToComplexHierarchy);
										foreach (var linkedObject in borrowObject.GetLinkedObjects(new BorrowLinkKey(oneToManyLinkToComplexHierarchy.LinkGroup.Guid, false))
															.Where(x => !x.Ignored))
										{
											switch (linkedObject.Action)
											{
												case BorrowLinkedObjectAction.Copy: //Копируем только связи которые ссылаются на копируемые объекты
													break;
												case BorrowLinkedObjectAction.Link:
													oneToManyLinkToComplexHierarchy.AddLinkedComplexLink(linkedObject.ComplexLink);
													break;
											}
										}
										continue;
									}

									if (borrowStruct.ClearHiddenLinks)
									{
										if (!oneToManyLinkToComplexHierarchy.IsEmptyLinkedObjects)
										{
											ClearToManyToComplexLinkLink(oneToManyLinkToComplexHierarchy);
										}
									}
								}

								// Any-reference links follow the to-many rules. The source borrow
								// object is removed from the copy whenever the copy has a relation
								// for this link group.
								foreach (var anyReferenceLink in newObject.Links.AnyReference.OfType<AnyReferenceLink>())
								{
									if (borrowObject.HasAnyLinkedObject(anyReferenceLink.LinkGroup.Guid, false))
									{
										ClearAnyReferenceLink(anyReferenceLink);
										foreach (var linkedObject in borrowObject.GetLinkedObjects(new BorrowLinkKey(anyReferenceLink.LinkGroup.Guid, false))
															.Where(x => !x.Ignored))
										{
											switch (linkedObject.Action)
											{
												case BorrowLinkedObjectAction.Copy: //Если связанный объект новый, его нужно будет включить в список объектов для заимствования
													if (linkedObject.GetObjectStatus(false) != BorrowObjectStatus.New)
														continue;
													var newLinkedObject = linkedObject.GetOriginalObject();
													if (newLinkedObject == null)
														continue;

													ReferenceObject linkedReferenceObject = null;
													try
													{
														var linkedBorrowData = new BorrowDataObject(linkedObject, newLinkedObject, newLinkedObject.Parent);
														var result = BorrowObjectsRecursive(borrowStruct, new List<BorrowDataObject> { linkedBorrowData }, progress, false, cancellationToken);
														if (!result.IsNullOrEmpty())
														{
															linkedReferenceObject = linkedBorrowData.ResultObject;

															if (linkedReferenceObject.FindRelation(anyReferenceLink.LinkGroup.Guid) != null)
															{
																linkedReferenceObject.RemoveLinkedObject(anyReferenceLink.LinkGroup.Guid, borrowObject.ReferenceObject);
															}

															if (linkedReferenceObject.Changing)
															{
																if (linkedReferenceObject.SaveSet == null)
																	linkedReferenceObject.EndChanges();
																else
																	linkedReferenceObject.SaveSet.EndChanges();
															}

															anyReferenceLink.AddLinkedObject(linkedReferenceObject);
														}
													}
													catch (Exception)
													{
														if (linkedReferenceObject != null && linkedReferenceObject.Changing)
														{
															if (linkedReferenceObject.SaveSet != null)
																linkedReferenceObject.SaveSet.CancelChanges();
															else
																linkedReferenceObject.CancelChanges();
														}
														throw;
													}
													break;
												case BorrowLinkedObjectAction.Link:
													anyReferenceLink.AddLinkedObject(linkedObject.ReferenceObject);
													break;
											}
										}
										continue;
									}

									if (borrowStruct.ClearHiddenLinks)
									{
										if (!anyReferenceLink.IsEmptyLinkedObjects)
										{
											ClearAnyReferenceLink(anyReferenceLink);
										}
									}
								}
							}
							else if (Struct.LinkActions.IsNullOrEmpty() == false)
							{
								foreach (var linkSetting in Struct.LinkActions)
								{
									if (linkSetting.Action == BorrowLinkedObjectAction.None)
										continue;

									var linkInfo = newObject.FindRelation(linkSetting.Key.LinkId);
									if (linkInfo == null)
										continue;

									ReferenceObject referenceObject;
									if (!newObject.TryGetObject(linkSetting.Key.LinkId, out referenceObject))
									{
										List<ReferenceObject> referenceObjects;
										if (!newObject.TryGetObjects(linkSetting.Key.LinkId, out referenceObjects))
											continue;
									}
								}

								// When the children are not loaded but LinkActions exist and
								// ClearHiddenLinks is set, every direct or swapped relation of the
								// class without an entry in LinkActions is emptied: to-one links
								// are set to null and to-many links are cleared.
								if (Struct.ClearHiddenLinks)
								{
									foreach (var linkInfo in newObject.Class.GetRelations())
									{
										var borrowKey = new BorrowLinkKey(linkInfo.Guid, false);
										if (Struct.LinkActions.Any(x => x.Key == borrowKey))
											continue;

										if (linkInfo.IsLinkToOne)
											newObject.SetLinkedObject(linkInfo, null);
										else if (linkInfo.IsLinkToMany)
											newObject.ClearLinks(linkInfo);
									}

									foreach (var linkInfo in newObject.Class.GetSwappedLinks())
									{
										var borrowKey = new BorrowLinkKey(linkInfo.Guid, true);
										if (Struct.LinkActions.Any(x => x.Key == borrowKey))
											continue;

										if (linkInfo.IsLinkToOne)
											newObject.SetLinkedObject(linkInfo, null);
										else if (linkInfo.IsLinkToMany)
											newObject.ClearLinks(linkInfo);
									}
								}
							}

							// Files are copied here only for plain copies. Revisions are skipped,
							// and prototype copies handle files for the whole copied set further
							// down.
							if (!useCopyEvent &&
								borrowStruct.SupportCopyFiles &&
								borrowObject.RevisionTypeGuid == Guid.Empty &&
								!CopyFilesImplement(newObject, sourceObject, progress, cancellationToken))
								return false;

							break;
						}
				}

				// Applicability is copied while adjusted configuration settings are held for the
				// using block; a design context the reference does not support is removed from
				// them. With a new hierarchy link, the source link's applicability goes to that
				// link. Otherwise a non-revision copy takes the source object's applicability.
				if (borrowObject.CopyApplicability && sourceObject.Reference.ParameterGroup.SupportsApplicability)
				{
					var reference = sourceObject.Reference;
					var settings = new ConfigurationSettings(reference.ConfigurationSettings);

					if (settings.ActiveDesignContext != null && !reference.ParameterGroup.SupportsDesignContexts)
						settings.DesignContext = null;

					var pal = reference.Connection.References.ProductsApplicability;
					using (((Reference) pal).ChangeAndHoldConfigurationSettings(settings))
					{
						if (newLink != null)
						{
							if (borrowLink != null)
								pal.CopyApplicability(borrowLink, newLink);
						}
						else if (borrowObject.RevisionTypeGuid == Guid.Empty)
						{
							if (newObject != null)
								pal.CopyApplicability(sourceObject, newObject);
						}
					}
				}

				// Covers links to existing objects and to new objects in complex hierarchies.
				// Parameters come from the source link and then from the borrow map, which wins on
				// overlap, and the link is committed.
				if (newLink != null)
				{
					if (newLink.Reference.ParameterGroup.HierarchyGroup != null)
					{
						if (!newLink.Changing)
							newLink.BeginChanges();

						if (borrowLink != null)
							newLink.ParameterValues.SetValues(borrowLink.ParameterValues);

						newLink.ParameterValues.SetValues(borrowObject.GetBorrowParametersMap());
					}

					if (newLink.Changing)
						newLink.EndChanges();
				}

				// After a prototype copy the SaveSet holds the copied objects. Each copy in it
				// gets its files copied, with the top source object used for the to-one fallback
				// in CopyFiles.
				if (useCopyEvent && borrowStruct.SupportCopyFiles && newObject != null &&
					newObject.SaveSet != null)
				{
					foreach (var ro in newObject.SaveSet)
					{
						if (ro.IsCopy && !CopyFilesImplement(ro, sourceObject, progress, cancellationToken))
							return false;
					}
				}

				// A source loaded through a link-backed reference marks the new object to attach
				// to the master object. The new object is committed, through its SaveSet when
				// present. Then, if the link is any-reference and its master object is in edit
				// mode, the new object is added to that master's link.
				if (newObject != null)
				{
					LinkInfo linkInfo = null;
					ReferenceObject refObject;
					if (_originalReferenceObjects.TryGetValue(sourceObject, out refObject))
					{
						newObject.AttachToMasterObject = true;
						linkInfo = sourceObject.Reference.LinkInfo;
						sourceObject = refObject;
					}

					if (newObject.Changing)
					{
						if (newObject.SaveSet != null)
							newObject.SaveSet.EndChanges();
						else
							newObject.EndChanges();
					}
					if (linkInfo != null && linkInfo.IsAnyReference && linkInfo.MasterObject.Changing)
						linkInfo.MasterObject.AddLinkedObject(linkInfo.LinkGroup, newObject);
				}
			}
			catch (Exception)
			{
				// Pending edits of the new link and the new object are cancelled, through the
				// SaveSet when present, before the exception propagates to Execute.
				if (newLink != null)
					if (newLink.Changing)
						newLink.CancelChanges();
				if (newObject != null)
					if (newObject.Changing)
					{
						if (newObject.SaveSet != null)
							newObject.SaveSet.CancelChanges();
						else
							newObject.CancelChanges();
					}
				throw;
			}

			// Recorded even when null, and a null result makes ordering, revision union and result
			// collection skip this item.
			borrowDataObject.ResultObject = newObject;

			// Existing objects, missing results and prototype copies queue no children. Otherwise
			// each child of the borrow object becomes a next-level item under the new object with
			// a 1-based Order. Example: children C1, C2 and C3 get 1, 2 and 3 and are ordered that
			// way under the new parent when ordering is supported.
			if (borrowStatus == BorrowObjectStatus.Exist || newObject == null || !isLink)
				return true;

			var newIndex = 1;

			foreach (var children in borrowDataObject.SourceBorrowObject.Children)
				borrowData.Add(new BorrowDataObject(children, children.ReferenceObject, newObject, children.ComplexLink, newIndex++));

			return true;
		}

		private static void ClearToOneLink(OneToOneLink link)
		{
			ClearLink(link, () => link.SetLinkedObject(null));
		}

		private static void ClearToManyLink(OneToManyLink link)
		{
			ClearLink(link, () => link.RemoveAll());
		}

		private static void ClearToOneToComplexLink(OneToOneLinkToComplexHierarchy link)
		{
			ClearLink(link, () => link.SetLinkedComplexLink(null));
		}

		private static void ClearToManyToComplexLinkLink(OneToManyLinkToComplexHierarchy link)
		{
			ClearLink(link, () => link.RemoveAll());
		}

		private static void ClearAnyReferenceLink(AnyReferenceLink link)
		{
			ClearLink(link, () => link.RemoveAll());
		}

		/// <summary>
		/// If the master object is not being edited, the clear runs in its own edit session and is
		/// committed at once. If it is, the clear joins the open session and is committed with the
		/// rest.
		/// </summary>
		private static void ClearLink(LinkInfo link, Action clearAction)
		{
			if (!link.Master.Changing)
			{
				link.Master.BeginChanges();
				clearAction();
				link.Master.EndChanges();
			}
			else
			{
				clearAction();
			}
		}

		/// <summary>
		/// Called by the prototype copy for each object it copies. Progress is reported without
		/// advancing the counter, and cancellation aborts the copy. The borrow object for the
		/// prototype and its hierarchy link decides whether the object is skipped, replaced by an
		/// existing object, or copied with the borrow parameter values. A sender that is not a
		/// context holding Struct leaves the default action.
		/// </summary>
		private void ContextCopyObject(object sender, CopyObjectEventArgs e, IProgress progress, CancellationToken cancellationToken)
		{
			if (progress != null)
				progress.Report(String.Format(Strings.Texts.BorrowingObjectText, CurrentBorrowingObjectNumber, TotalBorrowingObjects, e.Prototype));

			if (cancellationToken.IsCancellationRequested)
			{
				e.Abort = true;
				return;
			}

			if (sender == null)
			{
				return;
			}

			BorrowObjectStruct borrowStruct;

			if (sender is CopyReferenceObjectsContext ctx &&
				ctx.Parameters?.TryGetValue($"{nameof(Struct)}", out var borrowObj) == true &&
				borrowObj is BorrowObjectStruct localStruct)
			{
				borrowStruct = localStruct;
			}
			else
			{
				return;
			}

			var borrowObject = borrowStruct.GetObject(e.Prototype, e.PrototypeHierarchyLink);

			if (borrowObject.Ignored)
			{
				e.Action = CopyObjectEventArgs.CopyAction.Skip;
				return;
			}

			switch (borrowObject.GetObjectStatus())
			{
				case BorrowObjectStatus.Locked:
					e.Action = CopyObjectEventArgs.CopyAction.Skip;
					break;
				case BorrowObjectStatus.Exist:
					if (borrowObject.ExistingUniqueObjectByEqualsParameters == null)
					{
						e.Action = CopyObjectEventArgs.CopyAction.Skip;
					}
					else
					{
						e.Action = CopyObjectEventArgs.CopyAction.UseExisting;
						e.ExistingObject = borrowObject.ExistingUniqueObjectByEqualsParameters;
					}
					break;
				case BorrowObjectStatus.New:
					borrowObject.FillBorrowParametersMap(e.ParameterValues);
					break;
			}
		}

		/// <summary>
		/// For each file link group, the current files are gathered, the link is emptied and copies
		/// are linked in their place. A file whose copy returns null drops out of the link. Returns
		/// false only on cancellation, before any change.
		/// </summary>
		private bool CopyFiles(ReferenceObject referenceObject, List<ParameterGroup> linksToFiles, ReferenceObject sourceObject, IProgress progress, CancellationToken cancellationToken)
		{
			if (referenceObject == null || linksToFiles == null || linksToFiles.Count == 0)
				return true;

			if (progress != null)
				progress.Report(String.Format(Strings.Texts.CopyingObjectFilesText, referenceObject));

			if (cancellationToken.IsCancellationRequested)
				return false;

			FileReference fileReference = null;

			foreach (var linkGroup in linksToFiles)
			{
				var fileList = new List<FileReferenceObject>();
				// A to-one link with no file on the new object falls back to the same link group
				// on the source object, but only for one-to-one links.
				if (linkGroup.IsLinkToOne)
				{
					var file = referenceObject.Links.ToOne[linkGroup].LinkedObject as FileReferenceObject;
					if (file != null)
					{
						fileList.Add(file);
					}
					else if (linkGroup.LinkType == LinkType.OneToOne)
					{
						if (sourceObject.Links.ToOne.Any(g => (DomainObject) g.LinkGroup == linkGroup))
						{
							file = sourceObject.Links.ToOne[linkGroup].LinkedObject as FileReferenceObject;
							if (file != null)
								fileList.Add(file);
						}
					}
				}
				else if (linkGroup.IsLinkToMany)
				{
					// An unloaded to-many collection is loaded first so the enumeration below sees
					// its objects.
					if (referenceObject.Links.ToMany[linkGroup].Objects is ReferenceObjectCollection { State: LoadState.NotLoaded } collection)
							collection.Load();
					var objects = referenceObject.Links.ToMany[linkGroup].Objects;
					if (objects != null)
					{
						foreach (var referencedObject in objects)
						{
							var file = referencedObject as FileReferenceObject;
							if (file != null)
								fileList.Add(file);
						}
					}
				}
				
				if (fileList.Count != 0)
				{
					if (linkGroup.IsLinkToOne)
					{
						referenceObject.SetLinkedObject(linkGroup, null);
					}
					else if (linkGroup.IsLinkToMany)
					{
						referenceObject.ClearLinks(linkGroup);
					}

					// The file reference is created once, on the first group that has files, and
					// reused for the rest.
					if (fileReference == null)
						fileReference = new FileReference(ServerGateway.Connection);

					foreach (var file in fileList)
					{
						var copiedObj = CopyFile(fileReference, file);
						if (copiedObj != null)
						{
							if (linkGroup.IsLinkToOne)
							{
								referenceObject.SetLinkedObject(linkGroup, copiedObj);
							}
							else if (linkGroup.IsLinkToMany)
							{
								referenceObject.AddLinkedObject(linkGroup, copiedObj);
							}
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Without a target folder the copy goes into the source's own folder, under a name from
		/// GetCopyingFileName that is numbered against names already there.
		/// </summary>
		protected FileReferenceObject CopyFile(FileReference fileReference, FileReferenceObject fromObject, FolderObject toFolder = null)
		{
			if (toFolder == null)
				toFolder = fromObject.Parent;

			return CopyFileObjectImplement(fileReference, fromObject, toFolder, GetCopyingFileName(fileReference, fromObject, toFolder));
		}

		/// <summary>
		/// Folders are created as folder objects, and their children are copied recursively under
		/// their own names. Files and file containers are created from the source's local path
		/// after its head revision is fetched. A RequiredParametersException yields null; other
		/// exceptions cancel the open edit and propagate.
		/// </summary>
		private FileReferenceObject CopyFileObjectImplement(FileReference fileReference, FileReferenceObject fromObject, FolderObject toFolder, string changingName = null, bool copyChildren = true)
		{
			FileReferenceObject toObject = null;
			if (fromObject.IsFolder)
			{
				try
				{
					toObject = fileReference.CreateReferenceObject(toFolder, fileReference.Classes.Folder);
					// A folder with no parent takes all parameter values of the source; a nested
					// folder takes only the comment. The name then overrides either one.
					if (toObject.Parent == null)
						toObject.ParameterValues.SetValues(fromObject.ParameterValues);
					else
						toObject.Comment.Value = fromObject.Comment;
					toObject.Name.Value = changingName ?? fromObject.Name;
					toObject.EndChanges();
				}
				catch (RequiredParametersException)
				{
					return null;
				}
				catch
				{
					if (toObject != null)
						toObject.CancelChanges();
					throw;
				}

				if (copyChildren)
				{
					if (fromObject.Children is ReferenceObjectCollection { State: LoadState.NotLoaded } collection)
							collection.Load();
					foreach (var child in fromObject.Children.OfType<FileReferenceObject>())
						CopyFileObjectImplement(fileReference, child, toObject as FolderObject);
				}
			}
			else
			{
				try
				{
					// The target folder is looked up by Id through this file reference. If it is
					// not found, or the source is neither a file nor a container, null is
					// returned.
					var folderObject = fileReference.Find(toFolder.SystemFields.Id) as FolderObject;

					if (folderObject != null)
					{
						fromObject.GetHeadRevision();

						if (fromObject.IsFile)
						{
							toObject = folderObject.CreateFile(fromObject.LocalPath, fromObject.Comment, changingName ?? fromObject.Name, fromObject.Class);
						}
						else if (fromObject.IsFileContainer)
						{
							toObject = folderObject.CreateFileContainer(fromObject.LocalPath, fromObject.Comment, changingName ?? fromObject.Name);
						}
					}
				}
				catch (RequiredParametersException)
				{
					return null;
				}
				catch
				{
					if (toObject != null)
						toObject.CancelChanges();
					throw;
				}
			}

			return toObject;
		}

		/// <summary>
		/// Strips any copy prefix and number from the name, then looks for names in the target
		/// folder that end with the bare name. Example with prefix text T, copying "Report.pdf":
		/// with no matches the result is "Report.pdf"; a folder holding only "Report.pdf" gives "T
		/// Report.pdf"; if "T Report.pdf" is also there it counts as 1, giving "T (2) Report.pdf";
		/// a "T (3) Report.pdf" gives "T (4) Report.pdf".
		/// </summary>
		private String GetCopyingFileName(FileReference fileReference, FileReferenceObject file, FolderObject toFolder)
		{
			var textValue = Strings.Texts.CopyText;
			var text = file.Name.GetString();
			// The prefix must start the name and be followed by whitespace. An optional "(n) " may
			// follow, and the rest is captured as the bare name.
			var pattern = $@"\A{textValue}\s(\((?<count>\d*)\)\s)?(?<text>[\s\S]*)";

			var match = Regex.Match(text, pattern);
			if (match.Success)
				text = match.Groups[@"text"].Value;

			var list = GetObjectsWithEqualName(fileReference, toFolder, file.Name.ParameterInfo, text);
			if (list.Count == 0)
				return text;

			var maxNumber = 0;
			foreach (var otherObject in list)
			{
				var otherObjectName = otherObject.Name.GetString();
				if (String.IsNullOrEmpty(otherObjectName))
					continue;

				var otherObjectMatch = Regex.Match(otherObjectName, pattern);
				if (otherObjectMatch.Success)
				{
					if (!String.IsNullOrEmpty(otherObjectMatch.Groups[@"count"].Value))
					{
						maxNumber = Math.Max(int.Parse(otherObjectMatch.Groups[@"count"].Value), maxNumber);
					}
					else
					{
						maxNumber = Math.Max(1, maxNumber);
					}
				}
			}

			if (maxNumber == 0)
				return $"{textValue} {text}";

			return $"{textValue} ({maxNumber + 1}) {text}";
		}

		/// <summary>
		/// Finds file objects whose name ends with the given name, or whose name is empty when the
		/// given name is empty. The search runs below the folder found by Id, or over the whole
		/// reference when no folder is given.
		/// </summary>
		private List<FileReferenceObject> GetObjectsWithEqualName(FileReference reference, FileReferenceObject rootObject, ParameterInfo defaultParameterInfo, string name)
		{
			using (var filter = new Filter(reference.ParameterGroup))
			{
				filter.Terms.AddTerm(defaultParameterInfo, string.IsNullOrEmpty(name) ? ComparisonOperator.IsEmptyString : ComparisonOperator.EndsWithSubstring, name);
				var loader = reference.CreateLoader(filter, (ReferenceObject) (rootObject == null ? null : reference.Find(rootObject.SystemFields.Id)), null);
				loader.Load();
				return loader.OfType<FileReferenceObject>().ToList();
			}
		}

		/// <summary>
		/// Resets both counters, then sums for each source object the items that will advance the
		/// progress counter. A flat or childless object counts 1; in a simple hierarchy, the root
		/// plus its descendants; in a complex one, the root plus its descendant links. Descendants
		/// below ignored or non-new objects are subtracted, as those are not queued. Also fills
		/// _originalReferenceObjects.
		/// </summary>
		private void LoadAndCalculateBorrowingObjects(BorrowObjectStruct borrowStruct)
		{
			TotalBorrowingObjects = 0;
			CurrentBorrowingObjectNumber = 0;

			foreach (var borrowObject in borrowStruct.SourceObjects)
			{
				var borrowReferenceObject = borrowObject.ReferenceObject;
				var borrowLink = borrowReferenceObject.Reference.LinkInfo;

				if (borrowLink != null)
				{
					// Sources from one-to-many or any-reference links are looked up again by Id in
					// a reference created from their ReferenceInfo, and the pair is kept for
					// attaching copies later.
					if (borrowLink.IsLinkOneToMany || borrowLink.IsAnyReference)
					{
						var linkedObject = borrowReferenceObject.Reference.ParameterGroup.ReferenceInfo.CreateReference().Find(borrowReferenceObject.SystemFields.Id);
						if (linkedObject != null)
						{
							_originalReferenceObjects[borrowReferenceObject] = linkedObject;
						}
					}
				}

				var type = borrowReferenceObject.Reference.ParameterGroup.HierarchyType;

				if ((type == ReferenceHierarchyType.None) || (borrowReferenceObject.HasChildren == false))
				{
					TotalBorrowingObjects++;
					continue;
				}

				if (type == ReferenceHierarchyType.Simple)
				{
					var allChildren = borrowReferenceObject.Children.RecursiveLoad();

					// Holds the Ids of descendants under each ignored or non-new object; the
					// excluded object itself stays in the total. Example: 10 descendants and one
					// excluded object with 3 below it give 10 + 1 - 3 = 8.
					var excluded = new HashSet<int>();
					foreach (var obj in borrowStruct.BorrowObjects.Where(b => (b.Ignored == true) || (b.GetObjectStatus(false) != BorrowObjectStatus.New)))
					{
						if (obj.ReferenceObject == null || excluded.Contains(obj.ReferenceObject.SystemFields.Id))
							continue;

						if (obj.ReferenceObject.HasChildren == true)
							obj.ReferenceObject.Children.RecursiveLoad(false).ForEach(ro => excluded.Add(ro.SystemFields.Id));
					}

					TotalBorrowingObjects = allChildren.Count + 1 - excluded.Count;
				}

				if (type == ReferenceHierarchyType.Complex)
				{
					var allChildren = borrowReferenceObject.Children.RecursiveLoadHierarchyLinks();
					// Subtraction is needed only when some borrow object is ignored or not new;
					// otherwise every link counts. A root without a borrow object counts in full,
					// and an ignored root adds nothing.
					if (borrowStruct.BorrowObjects.Where(b => b.Ignored == true || b.GetObjectStatus(false) != BorrowObjectStatus.New).Any())
					{
						var parent = borrowStruct.GetObject(borrowReferenceObject, borrowObject.Link, false);

						if (parent == null)
						{
							TotalBorrowingObjects += allChildren.Count + 1;
						}
						else if (!parent.Ignored)
						{
							var excluded = 0;
							// GetExcluded stops at the first ignored or non-new object on each
							// path, and every hierarchy link below that object is subtracted.
							foreach (var obj in GetExcluded(parent, borrowStruct))
							{
								if (obj.ReferenceObject == null)
									continue;

								if (obj.ReferenceObject.HasChildren == true)
								{
									var childrenLinks = new List<ComplexHierarchyLink>();
									GetAllChildrenLinks(obj.ReferenceObject, childrenLinks);
									excluded += childrenLinks.Count;
								}
							}

							TotalBorrowingObjects += allChildren.Count + 1 - excluded;
						}
					}
					else
					{
						TotalBorrowingObjects += allChildren.Count + 1;
					}
				}
			}
		}

		/// <summary>
		/// Depth-first walk over hierarchy links that adds every descendant link. A child reached
		/// through two links has its subtree walked once per link.
		/// </summary>
		private void GetAllChildrenLinks(ReferenceObject parent, List<ComplexHierarchyLink> hierarchyLinks)
		{
			if (parent == null)
				return;

			foreach (var link in parent.Children.GetHierarchyLinks())
			{
				if (link == null)
					continue;

				hierarchyLinks.Add(link);

				GetAllChildrenLinks(link.ChildObject, hierarchyLinks);
			}
		}

		/// <summary>
		/// Breadth-first from root. It yields ignored or non-new borrow objects without descending
		/// below them, and descends through new ones. The root itself is yielded when it is
		/// excluded.
		/// </summary>
		private IEnumerable<BorrowObject> GetExcluded(BorrowObject root, BorrowObjectStruct borrowStruct)
		{
			var queue = new Queue<BorrowObject>();
			queue.Enqueue(root);
			while (queue.Count > 0)
			{
				var parent = queue.Dequeue();
				if (parent.Ignored || parent.GetObjectStatus(false) != BorrowObjectStatus.New)
				{
					yield return parent;
					continue;
				}

				foreach (var child in GetChildren(parent, borrowStruct))
				{
					queue.Enqueue(child);
				}
			}
		}

		/// <summary>
		/// Yields the borrow objects for the hierarchy links of the object's children, skipping
		/// links that have no borrow object. Yields nothing for a missing object or one without
		/// children.
		/// </summary>
		private IEnumerable<BorrowObject> GetChildren(BorrowObject parent, BorrowObjectStruct borrowStruct)
		{
			if (parent == null || parent.ReferenceObject == null)
				yield break;
			if (parent.ReferenceObject.HasChildren == false)
				yield break;

			var children = parent.ReferenceObject.Children.GetHierarchyLinks();
			foreach (var link in children)
			{
				var borrowedChild = link == null ? null : borrowStruct.GetObject(link.ChildObject, link, false);
				if (borrowedChild != null)
					yield return borrowedChild;
			}
		}
		#endregion

		#region IDisposable

		/// <summary>
		/// Параметры заимствования.
		/// </summary>
		public BorrowObjectStruct Struct { get; private set; }

		/// <summary>
		/// Общее количество объектов для заимствования.
		/// </summary>
		protected int TotalBorrowingObjects { get; set; }

		/// <summary>
		/// Порядковый номер объекта, который заимствуется в данный момент.
		/// </summary>
		protected int CurrentBorrowingObjectNumber { get => _currentBorrowingObject; set => _currentBorrowingObject = value; }

		/// <summary>
		/// Выполняет определяемые приложением задачи, связанные с удалением, высвобождением или сбросом неуправляемых ресурсов.
		/// </summary>
		public void Dispose()
		{
			// Releases Struct and suppresses the finalizer, which would otherwise call
			// Dispose(false).
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Выполняет определяемые приложением задачи, связанные с удалением, высвобождением или сбросом неуправляемых ресурсов.
		/// </summary>
		/// <param name="disposing">True, чтобы вывызвать Dispose, иначе false.</param>
		protected virtual void Dispose(Boolean disposing)
		{
			// Struct is set to null after disposal, so a second call does nothing, and Execute
			// cannot run again without a new Initialize.
			if (Struct != null)
			{
				Struct.Dispose();
				Struct = null;
			}
		}

		#endregion

		#region Вспомогательные классы

		/// <summary>
		/// Класс информации о связи объектов из заимствования в множестве объектов для заимствования.
		/// </summary>
		class BorrowDataObject
		{
			#region Конструкторы

			/// <summary>
			/// Создаёт информацию о связи объектов из заимствования в множестве объектов для заимствования.
			/// </summary>
			/// <param name="sourceBorrowObject">Структура для создания объекта.</param>
			/// <param name="sourceObject">Объект для заимствования.</param>
			/// <param name="parentObject">Родительский объект, в котором должен обрабатываться заимствуемый объект.</param>
			/// <param name="hierarchyLink">Иерархическая ссылка из родительского объекта в заимствуемый.</param>
			/// <param name="order">Порядок объекта среди родительских объектов.</param>
			public BorrowDataObject(BorrowObject sourceBorrowObject, ReferenceObject sourceObject, ReferenceObject parentObject, ComplexHierarchyLink hierarchyLink = null, int order = 0)
			{
				// Order is 0 for top-level items and nested linked-object copies.
				// BorrowObjectImplement passes 1-based positions for children, and those positions
				// drive SetObjectsOrder.
				SourceBorrowObject = sourceBorrowObject;
				SourceObject = sourceObject;
				ParentObject = parentObject;
				HierarchyLink = hierarchyLink;
				Order = order;
			}

			/// <summary>
			/// Структура для создания объекта.
			/// </summary>
			public BorrowObject SourceBorrowObject { get; private set; }
			/// <summary>
			/// Объект для заимствования.
			/// </summary>
			public ReferenceObject SourceObject { get; private set; }
			/// <summary>
			/// Родительский объект, в котором должен обрабатываться заимствуемый объект.
			/// </summary>
			public ReferenceObject ParentObject { get; private set; }
			/// <summary>
			/// Иерархическая ссылка из родительского объекта в заимствуемый.
			/// </summary>
			public ComplexHierarchyLink HierarchyLink { get; private set; }
			/// <summary>
			/// Объект, полученный в результате заимствуемый объект.
			/// </summary>
			public ReferenceObject ResultObject { get; set; }
			/// <summary>
			/// Порядок объекта среди родительских объектов.
			/// </summary>
			public int Order { get; private set; }

			#endregion
		}

		#endregion
	}
}
