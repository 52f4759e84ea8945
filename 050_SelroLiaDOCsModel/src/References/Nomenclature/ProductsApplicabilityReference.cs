/*
 * Keeps and queries the applicability records of nomenclature objects: intervals, conditions, and
 * the base and modified applicability kinds, each tied to a nomenclature object by its guid. Every
 * query builds a filter on that guid and, where needed, on a class. With no active design context
 * it returns what the search finds. With an active context it ranks that context and its parents,
 * searches across all of them with the reference's own design-context handling switched off, and
 * keeps per object only the records of the highest-ranked context found. New, unsaved records live
 * in a shared pending list: every query appends the pending entries for the asked guids, the
 * delete methods cancel and drop them, and the save methods stamp them with the nomenclature
 * object's numeric id, save them, and drop what got saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.References.Nomenclature.ProductsApplicability;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using ApplicabilityInterval = SelroLia.DOCs.Model.References.Nomenclature.ApplicabilityInterval;
using ApplicabilityConditions = SelroLia.DOCs.Model.References.Nomenclature.ApplicabilityConditions;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	using Search = SelroLia.DOCs.Model.Search;
    /// <summary>
    ///     Справочник о применяемости объекта Номенклатуры (в изделиях).
    /// </summary>
    public class ProductsApplicabilityReference : SpecialReference<IntervalReferenceObject>
    {
        /// <summary>
        /// Stands for the default design context in rankings and filters.
        /// GetRankedDesignContextHierarchy maps the default context's guid to it, and
        /// FindMaxRankContext starts from it, so a ranking without this key makes
        /// FindMaxRankContext throw KeyNotFoundException.
        /// </summary>
        private const int _emptyDesignContextId = 0;

        /// <summary>
        /// Сохраняет в базу несохраненные объекты применяемости
        /// </summary>
        internal void SaveAddedApplicability(IEnumerable<KeyValuePair<Guid, int>> objectKeys)
        {
            // PrepareApplicabilityToSave stamps the pending objects of each given guid with the
            // paired numeric id and returns them. Only those objects go to the save set, so
            // pending objects of guids not listed in objectKeys are neither saved nor removed.
            if (ReferenceObjectStaticSaveSet.EndChanges(PrepareApplicabilityToSave(objectKeys)))
            {
                // Entries are dropped only after EndChanges reports success, and only those whose
                // IsAdded has turned false; any object still marked as added stays pending for a
                // later save.
                _addedApplicability.RemoveByCondition(obj => !obj.IsAdded);
            }
        }

        /// <summary>
        /// Сохраняет в базу несохраненные объекты применяемости (асинхронно).
        /// </summary>
        /// <exception cref="OperationCanceledException"></exception>
        internal async ValueTask SaveAddedApplicabilityAsync(IEnumerable<KeyValuePair<Guid, int>> objectKeys, CancellationToken token)
        {
            // Same flow as SaveAddedApplicability, with records modified asynchronously and the
            // token passed to both preparation and saving; the pending list is touched only after
            // EndChangesAsync succeeds.
            if (await ReferenceObjectStaticSaveSet.EndChangesAsync(await PrepareApplicabilityToSaveAsync(objectKeys, token).ConfigureAwait(false), token).ConfigureAwait(false))
            {
                _addedApplicability.RemoveByCondition(obj => !obj.IsAdded);
            }
        }

        /// <summary>
        /// Удаляет из ожидающих сохранения объекты применяемости по идентификаторам объектов номенклатуры
        /// </summary>
        internal void RemoveAddedApplicability(IEnumerable<Guid> objectGuids)
        {
            // Entries only leave the pending list; their changes are not cancelled here, unlike in
            // the delete methods, which call CancelChanges first.
            _addedApplicability.RemoveByCondition(a => objectGuids.Contains(a.ObjectGuid));
        }

        /// <summary>
        /// Создает объект интервала применяемости.
        /// </summary>
        /// <returns>
        /// Объект интервала применяемости.
        /// </returns>
        public ApplicabilityInterval CreateInterval() =>
            CreateReferenceObject(Classes.Interval) as ApplicabilityInterval;

        /// <summary>
        ///     Создает объект условий применяемости.
        /// </summary>
        /// <returns>
        ///     Объект условий применяемости.
        /// </returns>
        public ApplicabilityConditions CreateConditions() =>
            CreateReferenceObject(Classes.Conditions) as ApplicabilityConditions;

        /// <summary>
        ///     Возвращает коллекцию объектов интервалов применяемости для объекта справочника по его <see cref="DomainObject.Guid" />.
        ///     Выполняет однократную загрузку объекта <see cref="ProductsApplicabilityReference" /> с фильтром для поиска объектов, которые удовлетворяют всем переданным идентификаторам.
        /// </summary>
        /// <param name="objectGuid">Уникальный идентификатор объекта справочника номенклатуры.</param>
        public IEnumerable<ApplicabilityInterval> GetIntervals(Guid objectGuid) =>
            GetIntervals(new List<Guid> { objectGuid });

        /// <summary>
        ///     Загружает объекты применяемости по указанным идентификаторам объектов справочника номенклатуры.
        /// </summary>
        /// <param name="objectGuids">Идентификаторы объектов справочника.</param>
        /// <returns>Список объектов применяемости.</returns>
        public List<ApplicabilityInterval> GetIntervals(List<Guid> objectGuids)
        {
            var result = new List<ApplicabilityInterval>();

            // The local CreateFilter below takes precedence over the static one here, so the
            // search is limited to the Interval class.
            using (var filter = CreateFilter(objectGuids, this))
            {
                // With no active design context the search runs once with the current settings.
                // The DeletedInDesignContext = false term is added only when the reference is not
                // set to apply design contexts itself.
                if (ConfigurationSettings.ActiveDesignContext is null)
                {
                    if (!ConfigurationSettings.ApplyDesignContext)
                    {
                        filter.Terms.AddTerm(ParameterGroup.SystemParameters.Find(SystemParameterType.DeletedInDesignContext), ComparisonOperator.Equal, false);
                    }

                    // Grouping only gathers the intervals by object guid; every found interval is
                    // kept.
                    foreach (var group in Find(filter).OfType<ApplicabilityInterval>().GroupBy(a => a.ObjectGuid.Value))
                    {
                        // нам нужно найти все интервалы, которые относятся к одному объекту, но нет гарантии, что это отсортировано
                        result.AddRange(group);
                    }
                }
                else
                {
                    // The ranking maps each id of the active context and of its parents to a rank;
                    // the appended term limits the search to exactly those ids.
                    var ranks = GetRankedDesignContextHierarchy(ConfigurationSettings.ActiveDesignContext);
                    AppendDesignContextTerm(filter, ParameterGroup, ranks.Select(c => c.Key));

                    // A copy of the current settings with ApplyDesignContext off is held only for
                    // the using block below. While it is held, the choice between contexts is left
                    // to the rank selection that follows.
                    var configurationSettings = new ConfigurationSettings(ConfigurationSettings)
                    {
                        ApplyDesignContext = false,
                    };

                    using (this.ChangeAndHoldConfigurationSettings(configurationSettings))
                    {
                        foreach (var group in Find(filter).OfType<ApplicabilityInterval>().GroupBy(a => a.ObjectGuid.Value))
                        {
                            // нам нужно найти все интервалы, которые относятся к одному объекту, но нет гарантии, что это отсортировано
                            var path = FindMaxRankContext(Enumerable.AsEnumerable(group), ranks);
                            // Per object, only intervals of the highest-ranked context present are
                            // kept, and those flagged DeletedInDesignContext are dropped. Example:
                            // ranks {0:0, 15:1, 42:2} and intervals in contexts 0 and 15 give path
                            // 15, so the context-0 intervals of that object are left out.
                            result.AddRange(group.Where(o => o.SystemFields.DesignContextId == path && !o.SystemFields.DeletedInDesignContext));
                        }
                    }
                }

                // Pending intervals of the asked guids are appended after the stored ones, in the
                // order they were added, and bypass the design-context selection.
                result.AddRange(_addedApplicability.OfType<ApplicabilityInterval>().Where(i => objectGuids.Contains(i.ObjectGuid)));
                return result;
            }

            // Builds this method's filter: the object guid is one of the given guids and the class
            // equals Interval. The caller's using block disposes it.
            Filter CreateFilter(IReadOnlyCollection<Guid> objects, ProductsApplicabilityReference reference)
            {
                var productsApplicabilityParameters = reference.ParameterGroup;
                var productsApplicabilityTypes = reference.Classes;

                var intervalFilter = new Filter(productsApplicabilityParameters);

                intervalFilter.Terms.AddTerm(productsApplicabilityParameters.Parameters.Find(IntervalReferenceObject.FieldKeys.ObjectGuid),
                    ComparisonOperator.IsOneOf, objects);
                intervalFilter.Terms.AddTerm(productsApplicabilityParameters.SystemParameters.Find(SystemParameterType.Class), ComparisonOperator.Equal,
                    productsApplicabilityTypes.Interval);

                return intervalFilter;
            }
        }

        /// <summary>
        /// Загружает объекты применяемости по указанному идентификатора объекта номенклатуры.
        /// А также сохранённые и ожидающие сохранения
        /// </summary>
        /// <param name="objectGuids">Идентификаторы объектов номенклатуры</param>
        public List<IntervalReferenceObject> GetApplicabilityObjects(List<Guid> objectGuids)
        {
            // Follows GetIntervals step by step, but CreateFilter here is the static one, which
            // matches the base and modified applicability classes instead of intervals.
            var result = new List<IntervalReferenceObject>();

            using (var filter = CreateFilter(objectGuids, this))
            {
                if (ConfigurationSettings.ActiveDesignContext is null)
                {
                    if (!ConfigurationSettings.ApplyDesignContext)
                        filter.Terms.AddTerm(ParameterGroup.SystemParameters.Find(SystemParameterType.DeletedInDesignContext), ComparisonOperator.Equal, false);

                    foreach (var group in Find(filter).OfType<IntervalReferenceObject>().GroupBy(a => a.ObjectGuid.Value))
                    {
                        // нам нужно найти все интервалы, которые относятся к одному объекту, но нет гарантии, что это отсортировано
                        result.AddRange(group);
                    }
                }
                else
                {
                    var ranks = GetRankedDesignContextHierarchy(ConfigurationSettings.ActiveDesignContext);
                    AppendDesignContextTerm(filter, ParameterGroup, ranks.Select(c => c.Key));

                    var configurationSettings = new ConfigurationSettings(ConfigurationSettings)
                    {
                        ApplyDesignContext = false,
                    };

                    using (this.ChangeAndHoldConfigurationSettings(configurationSettings))
                    {
                        foreach (var group in Find(filter).OfType<IntervalReferenceObject>().GroupBy(a => a.ObjectGuid.Value))
                        {
                            // нам нужно найти все интервалы, которые относятся к одному объекту, но нет гарантии, что это отсортировано
                            var path = FindMaxRankContext(Enumerable.AsEnumerable(group), ranks);
                            result.AddRange(group.Where(o => o.SystemFields.DesignContextId == path && !o.SystemFields.DeletedInDesignContext));
                        }
                    }
                }

                // Pending entries of any class are appended here, not only base and modified ones,
                // as long as their guid was asked for.
                result.AddRange(_addedApplicability.Where(i => objectGuids.Contains(i.ObjectGuid)));
                return result;
            }
        }
        
        /// <summary>
        /// Асинхронно загружает объекты применяемости по указанному идентификатора объекта номенклатуры.
        /// А также сохранённые и ожидающие сохранения.
        /// </summary>
        /// <param name="objectGuids">Идентификаторы объектов номенклатуры</param>
        /// <param name="cancellationToken">Токен отмены операции.</param>
        /// <exception cref="OperationCanceledException"></exception>
        public async Task<List<IntervalReferenceObject>> GetApplicabilityObjectsAsync(List<Guid> objectGuids, CancellationToken cancellationToken)
        {
            // Same steps as GetApplicabilityObjects, with the ranking load and both searches
            // awaited; the token goes to each of them.
            var result = new List<IntervalReferenceObject>();

            using (var filter = CreateFilter(objectGuids, this))
            {
                if (ConfigurationSettings.ActiveDesignContext is null)
                {
                    if (!ConfigurationSettings.ApplyDesignContext)
                        filter.Terms.AddTerm(ParameterGroup.SystemParameters.Find(SystemParameterType.DeletedInDesignContext), ComparisonOperator.Equal, false);

                    foreach (var group in (await FindAsync(filter, null, cancellationToken).ConfigureAwait(false)).OfType<IntervalReferenceObject>().GroupBy(a => a.ObjectGuid.Value))
                    {
                        // нам нужно найти все интервалы, которые относятся к одному объекту, но нет гарантии, что это отсортировано
                        result.AddRange(group);
                    }
                }
                else
                {
                    var ranks = await GetRankedDesignContextHierarchyAsync(ConfigurationSettings.ActiveDesignContext, cancellationToken).ConfigureAwait(false);
                    AppendDesignContextTerm(filter, ParameterGroup, ranks.Select(c => c.Key));

                    var configurationSettings = new ConfigurationSettings(ConfigurationSettings)
                    {
                        ApplyDesignContext = false,
                    };

                    using (this.ChangeAndHoldConfigurationSettings(configurationSettings))
                    {
                        foreach (var group in (await FindAsync(filter, null, cancellationToken).ConfigureAwait(false)).OfType<IntervalReferenceObject>().GroupBy(a => a.ObjectGuid.Value))
                        {
                            // нам нужно найти все интервалы, которые относятся к одному объекту, но нет гарантии, что это отсортировано
                            var path = FindMaxRankContext(Enumerable.AsEnumerable(group), ranks);
                            result.AddRange(group.Where(o => o.SystemFields.DesignContextId == path && !o.SystemFields.DeletedInDesignContext));
                        }
                    }
                }

                result.AddRange(_addedApplicability.Where(i => objectGuids.Contains(i.ObjectGuid)));
                return result;
            }
        }

        /// <summary>
        /// Копирует объекты применяемости.
        /// </summary>
        /// <param name="fromObject">Исходный объект справочника номенклатуры.</param>
        /// <param name="toObject">Объект справочника номенклатуры копирования.</param>
        /// <remarks>Применяемость объекта копируется целиком без условий отображения по сотояниям и версиям.</remarks>
        public void CopyApplicability(DesktopObject fromObject, DesktopObject toObject)
        {
            // A null target makes the call a no-op. fromObject must not be null, since its Guid is
            // read.
            if (toObject is null) return;

            // Loads every stored and pending applicability object of the source, of any class,
            // with the design-context selection of GetApplicability.
            var applicabilityObjects = GetApplicability(new[] { fromObject.Guid });
            foreach (var applicabilityObject in applicabilityObjects)
            {
                // Each copy is pointed at the target by both guid and numeric id, and then
                // receives the source's records.
                var copy = applicabilityObject.CreateCopy() as IntervalReferenceObject;
                copy.ObjectGuid.Value = toObject.Guid;
                copy.LinkedObjectID.Value = toObject.Id;

                copy.CopyRecordsFrom(applicabilityObject);

                // Copies are not saved here. AddUnsavedApplicability puts each one in the pending
                // list if it is new, and SaveAddedApplicability stores it later.
                AddUnsavedApplicability(copy);
            }
        }

        /// <summary>
        /// Копирует объекты интервалов применяемости.
        /// </summary>
        /// <param name="fromObject">Исходный объект справочника номенклатуры.</param>
        /// <param name="toObject">Объект справочника номенклатуры копирования.</param>
        /// <remarks>Применяемость объекта копируется целиком без условий отображения по сотояниям и версиям.</remarks>
        [Obsolete("Use CopyApplicability")]
        public IEnumerable<ApplicabilityInterval> CopyIntervals(Guid fromObject, Guid toObject)
        {
            // Unlike CopyApplicability, only intervals are copied, and the copies are saved at
            // once through this save set instead of going to the pending list.
            using (var saveSet = new ReferenceObjectSaveSet())
            {
                foreach (var applicability in GetIntervals(fromObject))
                {
                    var copy = (ApplicabilityInterval)applicability.CreateCopy();
                    copy.ObjectGuid.Value = toObject;

                    saveSet.Add(copy);
                }

                saveSet.EndChanges();
                return saveSet.OfType<ApplicabilityInterval>();
            }
        }

        /// <summary>
        ///     Копирует объект с <see cref="ApplicabilityConditions" /> из исходного объекта в требуемый объект.
        /// </summary>
        /// <param name="fromObject">Идентификатор исходного объекта.</param>
        /// <param name="toObject">Идентификатор требуемого объекта.</param>
        /// <returns>Объект с <see cref="ApplicabilityConditions" />, если он существует. В противном случае <see langword="null" />.</returns>
        /// <remarks>Применяемость объекта копируется целиком без условий отображения по сотояниям и версиям.</remarks>
        [Obsolete("Use CopyApplicability")]
        public ApplicabilityConditions CopyConditions(Guid fromObject, Guid toObject)
        {
            // Only the first conditions object found for the source is copied, and EndChanges
            // saves the copy at once; a missing source yields null.
            var conditions = GetApplicabilityConditions(fromObject);

            if (conditions is null)
            {
                return null;
            }

            var conditionsCopy = (ApplicabilityConditions)conditions.CreateCopy();

            conditionsCopy.ObjectGuid.Value = toObject;
            conditionsCopy.EndChanges();

            return conditionsCopy;
        }

        /// <summary>
        /// Stored intervals of the object are deleted in one call through ReferenceObjectDeleteSet.
        /// Pending ones have their changes cancelled and leave the pending list, with nothing sent
        /// to the database for them.
        /// </summary>
        public void DeleteIntervals(Guid objectGuid)
        {
            var intervals = GetIntervals(objectGuid);

            var loadedIntervals = intervals.Where(i => !i.IsAdded);

            ReferenceObjectDeleteSet.Delete(loadedIntervals);

            var addedIntervals = intervals.Where(i => i.IsAdded);
            foreach (var i in addedIntervals)
            {
                i.CancelChanges();
                _addedApplicability.Remove(i);
            }
        }

        /// <summary>
        ///     Возвращает объект с условиями применяемости для объекта справочника по его <see cref="DomainObject.Guid" />.
        ///     Выполняет однократную загрузку объекта <see cref="ProductsApplicabilityReference" /> с фильтром для поиска объектов, которые удовлетворяют переданному идентификатору.
        /// </summary>
        /// <param name="objectGuid">Уникальный идентификатор объекта справочника <see cref="ProductsApplicabilityReference" />.</param>
        public ApplicabilityConditions GetApplicabilityConditions(Guid objectGuid) =>
            GetApplicabilityConditions(new[] { objectGuid }).FirstOrDefault();

        /// <summary>
        ///     Загружает список объектов условий применяемости по указанным идентификаторам.
        ///     Выполняет однократную загрузку объекта <see cref="ProductsApplicabilityReference" /> с фильтром для поиска объектов, которые удовлетворяют всем переданным идентификаторам.
        /// </summary>
        /// <param name="objectGuids">Коллекция идентификаторов объекта номенклатуры.</param>
        /// <remarks>
        ///     <para>Список может быть пустым.</para>
        /// </remarks>
        /// <exception cref="T:System.ArgumentNullException">
        ///     <paramref name="objectGuids" /> is <see langword="null" />.
        /// </exception>
        public List<ApplicabilityConditions> GetApplicabilityConditions(IReadOnlyCollection<Guid> objectGuids)
        {
            if (objectGuids is null)
                throw new ArgumentNullException(nameof(objectGuids));

            var result = new List<ApplicabilityConditions>();

            // An empty collection returns at once, without ranking design contexts or running a
            // search.
            if (objectGuids.Count == 0)
                return result;

            // Ranking is done once for all segments. With no active context it is the single entry
            // {0:0}, which GetConditions then does not use.
            var ranks = GetRankedDesignContextHierarchy(ConfigurationSettings.ActiveDesignContext);

            // Each segment from SplitBySegments with size 10000 gets its own filter and search,
            // and all segments share the one ranking.
            foreach (var segment in objectGuids.SplitBySegments(10000))
            {
                result.AddRange(GetConditions(segment, ranks, this));
            }

            // Pending conditions are appended once, after all segments, so they appear even when
            // no stored conditions match.
            result.AddRange(_addedApplicability.OfType<ApplicabilityConditions>().Where(i => objectGuids.Contains(i.ObjectGuid)));

            #region Helpers

            // Runs the search for one segment the same way GetIntervals does. It groups by object
            // guid and runtime type, so within an object each conditions subclass picks its own
            // highest-ranked context.
            List<ApplicabilityConditions> GetConditions(IReadOnlyList<Guid> objects, Dictionary<int, int> contexts, ProductsApplicabilityReference reference)
            {
                var results = new List<ApplicabilityConditions>();
                var rc      = reference.ConfigurationSettings;
                var rg      = reference.ParameterGroup;

                using (var filter = CreateFilter(objects, reference))
                {
                    if (rc.ActiveDesignContext is null)
                    {
                        if (!rc.ApplyDesignContext)
                        {
                            filter.Terms.AddTerm(rg.SystemParameters.Find(SystemParameterType.DeletedInDesignContext), ComparisonOperator.Equal, false);
                        }

                        // Without an active context, grouping only orders the results; every found
                        // conditions object is kept.
                        foreach (var conditionGroup in reference.Find(filter).OfType<ApplicabilityConditions>().GroupBy(a => new { Guid = a.ObjectGuid.Value, Type = a.GetType() }))
                        {
                            results.AddRange(conditionGroup);
                        }

                    }
                    else
                    {
                        // The ranked ids become an IsOneOf term on the design context id, so
                        // records of contexts outside the hierarchy are not loaded.
                        AppendDesignContextTerm(filter, rg, contexts.Select(q => q.Key));

                        var configurationSettings = new ConfigurationSettings(rc)
                        {
                            ApplyDesignContext = false
                        };

                        using (reference.ChangeAndHoldConfigurationSettings(configurationSettings))
                        {
                            foreach (var conditionGroup in reference.Find(filter).OfType<ApplicabilityConditions>().GroupBy(a => new { Guid = a.ObjectGuid.Value, Type = a.GetType() }))
                            {
                                // The group is passed to FindMaxRankContext as
                                // IEnumerable<IntervalReferenceObject> through interface
                                // covariance; path is the winning context id for this
                                // guid-and-type pair.
                                var path = FindMaxRankContext(conditionGroup, contexts);
                                results.AddRange(conditionGroup.Where(o => o.SystemFields.DesignContextId == path && !o.SystemFields.DeletedInDesignContext));
                            }
                        }
                    }

                    return results;
                }
            }

            // This local version takes precedence over the static CreateFilter inside this method
            // and limits the search to the Conditions class.
            Filter CreateFilter(IReadOnlyCollection<Guid> objects, ProductsApplicabilityReference reference)
            {
                var productsApplicabilityParameters = reference.ParameterGroup;
                var productsApplicabilityTypes = reference.Classes;

                var intervalFilter = new Filter(productsApplicabilityParameters);

                intervalFilter.Terms.AddTerm(productsApplicabilityParameters.Parameters.Find(IntervalReferenceObject.FieldKeys.ObjectGuid),
                    ComparisonOperator.IsOneOf, objects);
                intervalFilter.Terms.AddTerm(productsApplicabilityParameters.SystemParameters.Find(SystemParameterType.Class), ComparisonOperator.Equal,
                    productsApplicabilityTypes.Conditions);

                return intervalFilter;
            }

            #endregion

            return result;

        }

        /// <summary>
        ///     Загружает объекты применяемости по указанным идентификаторам объектов справочника номенклатуры.
        /// </summary>
        /// <param name="objectGuids">Идентификаторы объектов справочника.</param>
        /// <returns>Список объектов применяемости.</returns>
        public List<IntervalReferenceObject> GetApplicability(IEnumerable<Guid> objectGuids)
        {
            // No class term is added, so objects of every applicability class are returned,
            // grouped by object guid and runtime type.
            var result = new List<IntervalReferenceObject>();

            using (var filter = new Filter(ParameterGroup))
            {
                filter.Terms.AddTerm(ParameterGroup.Parameters.Find(IntervalReferenceObject.FieldKeys.ObjectGuid),
                    ComparisonOperator.IsOneOf, objectGuids);

                if (ConfigurationSettings.ActiveDesignContext is null)
                {
                    foreach (var group in Find(filter).OfType<IntervalReferenceObject>().GroupBy(a => new { Guid = a.ObjectGuid.Value, Type = a.GetType() }))
                    {
                        // нам нужно найти все интервалы, которые относятся к одному объекту, но нет гарантии, что это отсортировано
                        result.AddRange(group);
                    }
                }
                else
                {
                    var ranks = GetRankedDesignContextHierarchy(ConfigurationSettings.ActiveDesignContext);
                    AppendDesignContextTerm(filter, ParameterGroup, ranks.Select(c => c.Key));
                    
                    var configurationSettings = new ConfigurationSettings(ConfigurationSettings)
                    {
                        ApplyDesignContext = false
                    };

                    using (this.ChangeAndHoldConfigurationSettings(configurationSettings))
                    {
                        foreach (var group in Find(filter).OfType<IntervalReferenceObject>().GroupBy(a => new { Guid = a.ObjectGuid.Value, Type = a.GetType() }))
                        {
                            // нам нужно найти все интервалы, которые относятся к одному объекту, но нет гарантии, что это отсортировано
                            var path = FindMaxRankContext(group, ranks);
                            // For each guid-and-type group, only objects whose design context id
                            // equals the winning one are kept.
                            result.AddRange(group.Where(o => o.SystemFields.DesignContextId == path));
                        }
                    }
                }
                
                // Pending entries are matched against objectGuids by a second enumeration of the
                // same sequence, after the search has used it.
                result.AddRange(_addedApplicability.Where(i => objectGuids.Contains(i.ObjectGuid)));
                return result;
            }
        }

        /// <inheritdoc cref="GetApplicability(System.Collections.Generic.IEnumerable{System.Guid})"/>
        /// <param name="token">Токен отмены операции.</param>
        /// <exception cref="OperationCanceledException"></exception>
        public async Task<List<IntervalReferenceObject>> GetApplicabilityAsync(IEnumerable<Guid> objectGuids, CancellationToken token = default)
        {
            // Same steps as GetApplicability, with the ranking load and the searches awaited with
            // the token.
            var result = new List<IntervalReferenceObject>();
            using (var filter = new Filter(ParameterGroup))
            {
                filter.Terms.AddTerm(ParameterGroup.Parameters.Find(IntervalReferenceObject.FieldKeys.ObjectGuid), ComparisonOperator.IsOneOf, objectGuids);

                if (ConfigurationSettings.ActiveDesignContext is null)
                {
                    foreach (var group in (await FindAsync(filter, null, token).ConfigureAwait(false)).OfType<IntervalReferenceObject>().GroupBy(a => new { Guid = a.ObjectGuid.Value, Type = a.GetType() }))
                    {
                        // нам нужно найти все интервалы, которые относятся к одному объекту, но нет гарантии, что это отсортировано
                        result.AddRange(group);
                    }
                }
                else
                {
                    var ranks = await GetRankedDesignContextHierarchyAsync(ConfigurationSettings.ActiveDesignContext, token).ConfigureAwait(false);
                    AppendDesignContextTerm(filter, ParameterGroup, ranks.Select(c => c.Key));
                    
                    var configurationSettings = new ConfigurationSettings(ConfigurationSettings)
                    {
                        ApplyDesignContext = false
                    };

                    using (this.ChangeAndHoldConfigurationSettings(configurationSettings))
                    {
                        foreach (var group in (await FindAsync(filter, null, token).ConfigureAwait(false)).OfType<IntervalReferenceObject>().GroupBy(a => new { Guid = a.ObjectGuid.Value, Type = a.GetType() }))
                        {
                            // нам нужно найти все интервалы, которые относятся к одному объекту, но нет гарантии, что это отсортировано
                            var path = FindMaxRankContext(group, ranks);
                            result.AddRange(group.Where(o => o.SystemFields.DesignContextId == path));
                        }
                    }
                }
            }
            // Pending entries are appended after the filter's using block ends, so the result
            // matches the synchronous version.
            result.AddRange(_addedApplicability.Where(i => objectGuids.Contains(i.ObjectGuid)));
            return result;
        }

        /// <summary>
        ///     Удаляет объект с условиями применяемости для объекта справочника по его <see cref="DomainObject.Guid" />.
        ///     Выполняет однократную загрузку объекта <see cref="ProductsApplicabilityReference" /> с фильтром для поиска объектов, которые удовлетворяют переданному идентификатору.
        /// </summary>
        /// <param name="objectGuid">Идентификатор удаляемого условия.</param>
        public void DeleteApplicabilityConditions(Guid objectGuid)
        {
            // Only the first conditions object, stored or pending, is handled. A stored one is
            // removed directly with Delete.
            var conditions = GetApplicabilityConditions(objectGuid);

            if (conditions is null)
            {
                return;
            }

            // A pending condition is cancelled and dropped from the pending list.
            if (conditions.IsAdded)
            {
                conditions.CancelChanges();
                _addedApplicability.Remove(conditions);
            }
            else
            {
                conditions.Delete();
            }
        }

        public void DeleteApplicability(IEnumerable<Guid> objectGuids)
        {
            // The result includes pending objects, which the loop below separates from stored ones
            // by IsAdded.
            var objectsApplicability = GetApplicability(objectGuids);

            if (objectsApplicability is null || objectsApplicability.Count == 0)
            {
                return;
            }

            // Saved records are deleted in one call before the pending ones are cancelled and
            // dropped from the pending list.
            Reference.Delete(objectsApplicability.Where(o => !o.IsAdded));
            foreach (var o in objectsApplicability.Where(o => o.IsAdded))
            {
                o.CancelChanges();
                _addedApplicability.Remove(o);
            }
        }

        /// <summary>
        /// Удаляет объекты применяемости по идентификаторам объектов номенклатуры.
        /// </summary>
        /// <param name="objectGuids">Идентификаторы объектов номенклатуры</param>
        public async ValueTask DeleteApplicabilityAsync(IEnumerable<Guid> objectGuids, CancellationToken token)
        {

            // Stored records are deleted first in one awaited call, then each pending object is
            // cancelled and dropped in turn. A cancellation inside the loop stops it and leaves
            // the remaining pending objects in the list.
            var objectsApplicability = await GetApplicabilityAsync(objectGuids, token).ConfigureAwait(false);

            if (objectsApplicability is null || objectsApplicability.Count == 0)
            {
                return;
            }

            await Reference.DeleteAsync(objectsApplicability.Where(o => !o.IsAdded), token).ConfigureAwait(false);
            foreach (var o in objectsApplicability.Where(o => o.IsAdded))
            {
                await o.CancelChangesAsync(token).ConfigureAwait(false);
                _addedApplicability.Remove(o);
            }
        }

        /// <summary>
        /// Добавляет объект в список объектов применяемости, ожидающих сохранения.
        /// </summary>
        /// <param name="obj">Объект применяемости.</param>
        public void AddUnsavedApplicability(IntervalReferenceObject obj)
        {
            // Null and objects that are not new are ignored. The list does not check for an entry
            // already present, so adding one object twice stores it twice and queries return it
            // twice.
            if (obj is null || !obj.IsNew)
                return;
            _addedApplicability.Add(obj);
        }

        /// <summary>
        /// Удаляет объект в список объектов применяемости, ожидающих сохранения.
        /// </summary>
        /// <param name="obj">Объект применяемости.</param>
        public void RemoveUnsavedApplicability(IntervalReferenceObject obj)
        {
            if (obj is null)
                return;
            // List.Remove drops only the first matching entry and ignores an object that is not in
            // the list.
            _addedApplicability.Remove(obj);
        }

        /// <summary>
        /// Shared pending list of new, unsaved objects. Every query appends its matching entries;
        /// save, delete and the remove methods take entries out.
        /// </summary>
        private readonly List<IntervalReferenceObject> _addedApplicability = new List<IntervalReferenceObject>();

        /// <summary>
        /// Binds to the applicability reference through ReferenceId.
        /// </summary>
        public ProductsApplicabilityReference(ServerConnection connection) : base(connection, ReferenceId) { }

        /// <summary>
        /// Used only by Factory.CreateReference, which builds the reference from a master parameter
        /// group.
        /// </summary>
        private ProductsApplicabilityReference(ParameterGroup masterGroup) : base(masterGroup) { }

        /// <summary>
        /// Casts the base class tree; the cast throws InvalidCastException if the tree is not a
        /// ProductsApplicabilityTypes.
        /// </summary>
        public ProductsApplicabilityTypes Classes => (ProductsApplicabilityTypes)base.Classes;

        /// <summary>
        /// Flags are checked in order (interval, conditions, base, modified), and the first one set
        /// decides the object type. A class object of another type yields null.
        /// </summary>
        protected override IntervalReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            if (!(classObject is ProductsApplicabilityType productsApplicabilityType))
                return null;

            if (productsApplicabilityType.IsInterval)
                return new ApplicabilityInterval(this);

            if (productsApplicabilityType.IsConditions)
                return new ApplicabilityConditions(this);

            if (productsApplicabilityType.IsBaseApplicability)
                return new BaseApplicabilityReferenceObject(this);

            if (productsApplicabilityType.IsModifiedApplicability)
                return new ModifiedApplicabilityReferenceObject(this);

            // Reached when a ProductsApplicabilityType has none of the four flags. The exception
            // message is the parameter name.
            throw new ArgumentException(nameof(classObject));
        }

        private static Dictionary<int, int> GetRankedDesignContextHierarchy(DesignContextObject designContext)
        {
            // With no active context, only the default id 0 is ranked, at rank 0.
            if (designContext is null)
                return new Dictionary<int, int> { { _emptyDesignContextId, 0 } };

            // Parents are loaded recursively and the active context is appended last, so it always
            // gets the highest rank. Each parent's rank is its position in the loaded list.
            var designContextParents = designContext.Reference.RecursiveLoad(new[] { designContext }, RelationLoadSettings.RecursiveLoadDirection.Parents);
            designContextParents.Add(designContext);

            // The default context is stored under id 0 instead of its own id. Ids must be
            // distinct, because ToDictionary throws ArgumentException on a duplicate key. Example:
            // a loaded list [default, 15] plus active context 42 gives {0:0, 15:1, 42:2}.
            return designContextParents
                .Select(p => p.Guid == DesignContextsReference.DefaultContextGuid ? _emptyDesignContextId : p.Id)
                .Select((c, i) => new { c, i })
                .ToDictionary(t => t.c, t => t.i);
        }

        /// <summary>
        /// Async form of GetRankedDesignContextHierarchy with the same ranking rules; only the
        /// parent load is awaited.
        /// </summary>
        private static async Task<Dictionary<int, int>> GetRankedDesignContextHierarchyAsync(DesignContextObject designContext, CancellationToken token)
        {
            if (designContext is null)
                return new Dictionary<int, int> { { _emptyDesignContextId, 0 } };

            var designContextParents = await designContext.Reference.RecursiveLoadAsync(new[] { designContext }, RelationLoadSettings.RecursiveLoadDirection.Parents, token: token).ConfigureAwait(false);
            designContextParents.Add(designContext);

            return designContextParents
                .Select(p => p.Guid == DesignContextsReference.DefaultContextGuid ? _emptyDesignContextId : p.Id)
                .Select((c, i) => new { c, i })
                .ToDictionary(t => t.c, t => t.i);
        }

        /// <summary>
        /// Returns the id of the highest-ranked design context among the objects, or 0 when none
        /// outranks the default. Ids missing from the ranking are skipped, and on equal rank the
        /// earlier object wins. Example: ranks {0:0, 15:1, 42:2} and objects in contexts 15, 99 and
        /// 42 give 42.
        /// </summary>
        private static int FindMaxRankContext(IEnumerable<IntervalReferenceObject> intervals, Dictionary<int, int> rankedContexts)
        {
            var maxDesignContextId = _emptyDesignContextId; // Базовый состав, отвечающий 0 в hierarchy
            // The indexer throws KeyNotFoundException when the ranking holds no id 0, that is,
            // when the default context is not among the loaded parents.
            var maxRank = rankedContexts[maxDesignContextId];

            foreach (var interval in intervals)
            {
                // The strict less-than keeps the first context reached at a given rank.
                if (rankedContexts.TryGetValue(interval.SystemFields.DesignContextId, out var rank) && maxRank < rank)
                {
                    maxRank = rank;
                    maxDesignContextId = interval.SystemFields.DesignContextId;
                }
            }

            return maxDesignContextId;
        }

        private static void AppendDesignContextTerm(Filter filter, ParameterGroup parameterGroup, IEnumerable<int> contexts)
        {
            // The path points at the DesignContextId system parameter, so the IsOneOf term
            // compares each record's context id with the given ids.
            Search.Path.ReferencePath searchPath = new Search.Path.ReferencePath(parameterGroup);
            searchPath.AddParameter(parameterGroup.SystemParameters.Find(SystemParameterType.DesignContextId));
            
            filter.Terms.AddTerm(searchPath, ComparisonOperator.IsOneOf, contexts);
        }

        private List<IntervalReferenceObject> PrepareApplicabilityToSave(IEnumerable<KeyValuePair<Guid, int>> objectKeys)
        {
            var toSave = new List<IntervalReferenceObject>();

            foreach (var objectKey in objectKeys)
            {
                // Lazy query over the pending list. It is evaluated once by IsEmpty and again by
                // the loop.
                var applicabilities = _addedApplicability.Where(a => a.ObjectGuid == objectKey.Key);
                if (applicabilities.IsEmpty())
                    continue;

                foreach (var obj in applicabilities)
                {
                    // The object and each of its applicability and option records get the numeric
                    // id paired with the guid, so the saved records point at the nomenclature
                    // object.
                    obj.LinkedObjectID.Value = objectKey.Value;

                    foreach (var record in obj.ApplicabilityRecords)
                    {
                        record.Modify(r => r.LinkedObjectID.Value = objectKey.Value);
                    }

                    foreach (var record in obj.OptionRecords)
                    {
                        record.Modify(r => r.LinkedObjectID.Value = objectKey.Value);
                    }

                    toSave.Add(obj);
                }
            }

            return toSave;
        }

        /// <summary>
        /// Async form of PrepareApplicabilityToSave. Each record modification is awaited in turn
        /// with the token, so a cancellation can leave some records of an object already stamped.
        /// </summary>
        private async Task<List<IntervalReferenceObject>> PrepareApplicabilityToSaveAsync(IEnumerable<KeyValuePair<Guid, int>> objectKeys, CancellationToken cancellationToken)
        {
            var toSave = new List<IntervalReferenceObject>();

            foreach (var objectKey in objectKeys)
            {
                var applicabilities = _addedApplicability.Where(a => a.ObjectGuid == objectKey.Key);
                if (applicabilities.IsEmpty())
                    continue;

                foreach (var obj in applicabilities)
                {
                    obj.LinkedObjectID.Value = objectKey.Value;

                    foreach (var record in obj.ApplicabilityRecords)
                    {
                        await record.ModifyAsync(r => r.LinkedObjectID.Value = objectKey.Value, token: cancellationToken).ConfigureAwait(false);
                    }

                    foreach (var record in obj.OptionRecords)
                    {
                        await record.ModifyAsync(r => r.LinkedObjectID.Value = objectKey.Value, token: cancellationToken).ConfigureAwait(false);
                    }

                    toSave.Add(obj);
                }
            }

            return toSave;
        }

        /// <summary>
        /// Used by GetApplicabilityObjects and its async form. It matches the base and modified
        /// applicability classes, while GetIntervals and GetApplicabilityConditions use their own
        /// local versions.
        /// </summary>
        private static Filter CreateFilter(IReadOnlyCollection<Guid> objects, ProductsApplicabilityReference reference)
        {
            var productsApplicabilityParameters = reference.ParameterGroup;
            var productsApplicabilityTypes = reference.Classes;

            var applicabilityFilter = new Filter(productsApplicabilityParameters);

                applicabilityFilter.Terms.AddTerm(productsApplicabilityParameters.Parameters.Find(IntervalReferenceObject.FieldKeys.ObjectGuid),
                    ComparisonOperator.IsOneOf, objects);
                applicabilityFilter.Terms.AddTerm(productsApplicabilityParameters.SystemParameters.Find(SystemParameterType.Class), ComparisonOperator.IsOneOf,
                    new[] { productsApplicabilityTypes.BaseApplicability, productsApplicabilityTypes.ModifiedApplicability });

            return applicabilityFilter;
        }

        #region Factory

        /// <summary>
        /// Supplies the reference and its class tree from a master parameter group; the private
        /// constructor is reached only through CreateReference.
        /// </summary>
        public class Factory : SpecialReferenceFactory<ProductsApplicabilityReference, ProductsApplicabilityTypes>
        {
            internal Factory() { }

            public override ProductsApplicabilityReference CreateReference(ParameterGroup masterGroup) =>
                new ProductsApplicabilityReference(masterGroup);

            public override ProductsApplicabilityTypes CreateClassTree(ParameterGroup masterGroup) =>
                new ProductsApplicabilityTypes(masterGroup);
        }
        #endregion
        /// <summary>
        ///     Уникальный идентификатор справочника <see cref="ProductsApplicabilityReference" /> в системе.
        /// </summary>
        public static readonly Guid ReferenceId = SystemParameterGroups.ApplicabilityInProducts;
    }
}
