using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Internal.Structure;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;
using ParameterInfoCollection = SelroLia.DOCs.Model.Structure.ParameterInfoCollection;
using ParameterEditType = SelroLia.DOCs.Model.Structure.ParameterEditType;

namespace SelroLia.DOCs.Model.Parameters
{
    public abstract class ParameterCollection : IEnumerable<Parameter>
    {
        internal ParameterCollection(DesktopObject owner)
        {
            Owner = owner ?? throw new ArgumentNullException(nameof(owner));
        }

        /// <summary>
        /// Walks the owner's slots by position and fetches each through GetParameterByIndex, so
        /// enumerating can load values that were not loaded yet. The count is read again on every
        /// step.
        /// </summary>
        private class Enumerator : IEnumerator<Parameter>
        {
            public Enumerator(ParameterCollection owner)
            {
                _owner = owner;
            }

            private ParameterCollection Owner
            {
                get
                {
                    if (_owner != null)
                    {
                        return _owner;
                    }
                    throw new ObjectDisposedException(nameof(Enumerator));
                }
            }

            public Parameter Current => _owner.GetParameterByIndex(_index);

            public void Dispose()
            {
                // After this, Owner throws ObjectDisposedException, so MoveNext can no longer run.
                _owner = null;
                _index = -1;
            }

            object IEnumerator.Current => Current;

            public bool MoveNext()
            {
                int count = Owner.AvailableParameters.Count;
                // When the last item has been passed, _index stays equal to count and later calls
                // keep returning false. For example, with 3 items, the index goes 0, 1, 2 and then
                // 3, where it stays.
                return _index != count && ++_index < count;
            }

            public void Reset()
            {
                _index = -1;
            }

            private ParameterCollection _owner;
            private int _index = -1;
        }

        internal abstract Parameter LoadParameter(ParameterInfo info);
        internal abstract ValueTask<Parameter> LoadParameterAsync(ParameterInfo info, CancellationToken token);
        internal abstract List<Parameter> LoadParameters(ICollection<ParameterInfo> parameters);
        internal abstract ValueTask<List<Parameter>> LoadParametersAsync(ICollection<ParameterInfo> parameters, CancellationToken token);
        internal abstract ParameterInfoCollection AvailableParameters { get; }
        internal abstract void ValidateChanging();
        internal abstract bool CanAddParameter { get; }
        internal abstract ReferenceObject GetReferenceObject();

        /// <summary>
        /// Владелец
        /// </summary>
        public DesktopObject Owner { get; }

        internal IParametersContainer Container { get; private set; }

        /// <inheritdoc cref="GetParameter(ParameterInfo)" />
        public Parameter this[ParameterInfo info]
        {
            get
            {
                if (info is null)
                {
                    throw new ArgumentNullException(nameof(info));
                }
                // Unlike GetParameter, a parameter that is missing raises
                // ParameterNotFoundException instead of returning null.
                return GetParameter(info.Id) ?? throw new ParameterNotFoundException(info.Name, Owner);
            }
        }

        /// <inheritdoc cref="GetParameter(ParameterInfo)" />
        public async ValueTask<Parameter> GetAsync(ParameterInfo info, CancellationToken token = default)
        {
            if (info is null)
            {
                throw new ArgumentNullException(nameof(info));
            }
            return await GetParameterAsync(info.Id, token).ConfigureAwait(false) ?? throw new ParameterNotFoundException(info.Name, Owner);
        }

        /// <inheritdoc cref="GetParameter(ParameterInfo)" />
        public async ValueTask<T> GetAsync<T>(ParameterInfo info, CancellationToken token = default) where T : Parameter
        {
            if (info is null)
            {
                throw new ArgumentNullException(nameof(info));
            }
            // A parameter that exists but is not of type T is reported as not found.
            return ((await GetParameterAsync(info.Id, token).ConfigureAwait(false)) as T) ?? throw new ParameterNotFoundException(info.Name, Owner);
        }

        /// <summary>
        /// Возвращает параметр по идентификатору
        /// </summary>
        /// <param name="parameterId">Id параметра</param>
        /// <returns>Параметр</returns>
        public Parameter this[int parameterId] =>
            GetParameter(parameterId) ?? throw new ParameterNotFoundException(parameterId.ToString(), Owner);

        /// <inheritdoc cref="GetParameter(int)" />
        public async ValueTask<Parameter> GetAsync(int parameterId, CancellationToken token = default) =>
            await GetParameterAsync(parameterId, token).ConfigureAwait(false) ?? throw new ParameterNotFoundException(parameterId.ToString(), Owner);

        /// <inheritdoc cref="GetParameter(int)" />
        public async ValueTask<T> GetAsync<T>(int parameterId, CancellationToken token = default) where T : Parameter =>
            ((await GetParameterAsync(parameterId, token).ConfigureAwait(false)) as T) ?? throw new ParameterNotFoundException(parameterId.ToString(), Owner);

        /// <summary>
        /// Возвращает параметр по глобальному идентификатору
        /// </summary>
        /// <param name="parameterGuid">Guid параметра</param>
        /// <returns>Параметр</returns>
        public Parameter this[Guid parameterGuid] =>
            GetParameter(parameterGuid) ?? throw new ParameterNotFoundException(parameterGuid.ToString(), Owner);

        /// <inheritdoc cref="GetParameter(Guid)" />
        public async ValueTask<Parameter> GetAsync(Guid parameterGuid, CancellationToken token = default) =>
            await GetParameterAsync(parameterGuid, token).ConfigureAwait(false) ?? throw new ParameterNotFoundException(parameterGuid.ToString(), Owner);

        /// <inheritdoc cref="GetParameter(Guid)" />
        public async ValueTask<T> GetAsync<T>(Guid parameterGuid, CancellationToken token = default) where T : Parameter =>
            ((await GetParameterAsync(parameterGuid, token).ConfigureAwait(false)) as T) ?? throw new ParameterNotFoundException(parameterGuid.ToString(), Owner);

        /// <summary>
        /// Возвращает параметр по соответствующей структуре <paramref name="parameter"/>
        /// </summary>
        /// <param name="parameter">Структура параметра</param>
        /// <returns>Параметр или <see langword="null"/>,
        /// если у объекта ссылки указанный параметр не определён</returns>
        public Parameter GetParameter(ParameterInfo parameter) => parameter is null ? null : this.GetParameter(parameter.Id);

        /// <summary>
        /// Возвращает параметр по соответствующей структуре <paramref name="parameter"/> асинхронно
        /// </summary>
        /// <param name="parameter">Структура параметра</param>
        /// <param name="token">Токен отмены</param>
        /// <returns>Параметр или <see langword="null"/>,
        /// если у объекта ссылки указанный параметр не определён</returns>
        public ValueTask<Parameter> GetParameterAsync(ParameterInfo parameter, CancellationToken token = default) =>
            parameter is null ? default : GetParameterAsync(parameter.Id, token);

        /// <summary>
        /// Загружает параметры с указанными идентификаторам
        /// </summary>
        /// <param name="parameterGuids">Глобальные идентификаторы параметоров</param>
        public void LoadParameters(params Guid[] parameterGuids)
        {
            // Empty slots that can be built locally are filled immediately. Only the rest reach
            // the server load.
            Dictionary<ParameterInfo, int> toLoad = GetParametersToLoad(parameterGuids);
            LoadParametersByIndex(toLoad);
        }

        /// <summary>
        /// Загружает параметры с указанными идентификаторам
        /// </summary>
        /// <param name="parameterGuids">Глобальные идентификаторы параметоров</param>
        public void LoadParameters(IReadOnlyCollection<Guid> parameterGuids)
        {
            Dictionary<ParameterInfo, int> toLoad = GetParametersToLoad(parameterGuids);
            LoadParametersByIndex(toLoad);
        }

        /// <summary>
        /// Загружает параметры с указанными идентификаторам
        /// </summary>
        /// <param name="parameterGuids">Глобальные идентификаторы параметоров</param>
        public async ValueTask LoadParametersAsync(IReadOnlyCollection<Guid> parameterGuids, CancellationToken token = default)
        {
            Dictionary<ParameterInfo, int> toLoad = GetParametersToLoad(parameterGuids);
            await LoadParametersByIndexAsync(toLoad, token).ConfigureAwait(false);
        }

        internal void LoadParameters(IReadOnlyCollection<int> parameterIds)
        {
            Dictionary<ParameterInfo, int> toLoad = GetParametersToLoad(parameterIds);
            LoadParametersByIndex(toLoad);
        }

        internal async ValueTask LoadParametersAsync(IReadOnlyCollection<int> parameterIds, CancellationToken token)
        {
            Dictionary<ParameterInfo, int> toLoad = GetParametersToLoad(parameterIds);
            await LoadParametersByIndexAsync(toLoad, token).ConfigureAwait(false);
        }

        internal Dictionary<ParameterInfo, int> GetParametersToLoad(IReadOnlyCollection<int> parameterIds)
        {
            // Unknown ids are dropped before loading, so they cause no error.
            var indexes = new List<int>(parameterIds.Count);
            foreach (int parameterId in parameterIds)
            {
                int index = GetParameterIndex(parameterId);
                if (index >= 0)
                {
                    indexes.Add(index);
                }
            }
            return GetParametersToLoadFromIndexes(indexes);
        }

        internal Dictionary<ParameterInfo, int> GetParametersToLoad(IReadOnlyCollection<Guid> parameterGuids)
        {
            var indexes = new List<int>(parameterGuids.Count);
            foreach (Guid parameterGuid in parameterGuids)
            {
                int index = GetParameterIndex(parameterGuid);
                if (index >= 0)
                {
                    indexes.Add(index);
                }
            }
            return GetParametersToLoadFromIndexes(indexes);
        }

        /// <summary>
        /// Splits the requested slots into two groups. Slots that can be built locally, because
        /// parameters may be added or the parameter is system, are filled at once with an empty
        /// parameter and no server call. Every other slot that is not yet loaded is returned for a
        /// server load, keyed by its info. Positions that are negative, out of range or already
        /// filled are skipped.
        /// </summary>
        private Dictionary<ParameterInfo, int> GetParametersToLoadFromIndexes(List<int> indexes)
        {
            var toLoad = new Dictionary<ParameterInfo, int>(indexes.Count);
            foreach (int index in indexes)
            {
                // A repeated index finds the slot already filled by the first pass, or still
                // queued. It could only reach toLoad.Add twice if the same info were queued again,
                // so callers rely on slots being distinct.
                if (index >= 0 && Container.CheckIndex(index) && !Container.Contains(index))
                {
                    ParameterInfo iinfo = this.AvailableParameters[index];
                    if (CanAddParameter || iinfo.IsSystem)
                    {
                        Container.Set(index, CreateParameter(iinfo, value: null, updateValue: false));
                    }
                    else
                    {
                        toLoad.Add(iinfo, index);
                    }
                }
            }
            return toLoad;
        }

        /// <summary>
        /// A single missing value goes through LoadParameter and several go through one batch
        /// LoadParameters call. Results are placed back by their info. Null results and an empty or
        /// null batch leave those slots unloaded.
        /// </summary>
        private void LoadParametersByIndex(Dictionary<ParameterInfo, int> toLoad)
        {
            if (toLoad.Count == 0)
            {
                return;
            }
            if (toLoad.Count == 1)
            {
                // For a single item, the only entry gives both the info to load and the slot to
                // fill.
                int index = toLoad.First().Value;

                Parameter p = LoadParameter(toLoad.First().Key);
                if (p != null)
                {
                    Container.Set(index, p);
                }
            }
            else
            {
                List<Parameter> parameters = LoadParameters(toLoad.Keys);
                if (parameters.IsNullOrEmpty())
                {
                    return;
                }

                foreach (Parameter lp in parameters.Where(lp => lp != null))
                {
                    // Each loaded parameter's ParameterInfo must be one of the requested keys, or
                    // the dictionary lookup throws.
                    int index = toLoad[lp.ParameterInfo];
                    Container.Set(index, lp);
                }
            }
        }

        /// <summary>
        /// The async twin of LoadParametersByIndex, with the same single and batch split and the
        /// same rules for null results.
        /// </summary>
        private async ValueTask LoadParametersByIndexAsync(Dictionary<ParameterInfo, int> toLoad, CancellationToken token)
        {
            if (toLoad.Count == 0)
            {
                return;
            }

            if (toLoad.Count == 1)
            {
                int index = toLoad.First().Value;

                Parameter p = await LoadParameterAsync(toLoad.First().Key, token).ConfigureAwait(false);
                if (p != null)
                {
                    Container.Set(index, p);
                }
            }
            else
            {
                List<Parameter> parameters = await LoadParametersAsync(toLoad.Keys, token).ConfigureAwait(false);
                if (parameters.IsNullOrEmpty())
                {
                    return;
                }

                foreach (Parameter lp in parameters.Where(lp => lp != null))
                {
                    int index = toLoad[lp.ParameterInfo];
                    Container.Set(index, lp);
                }
            }
        }

        /// <summary>
        /// Возвращает параметр по идентификатору.
        /// </summary>
        /// <param name="id">Идентификатор.</param>
        /// <returns>Параметр. Если параметр не определён возвращает пусто.</returns>
        public Parameter GetParameter(int id)
        {
            int index = this.GetParameterIndex(id);
            return index < 0 ? null : this.GetParameterByIndex(index);
        }

        /// <summary>
        /// Возвращает параметр по идентификатору асинхронно.
        /// </summary>
        /// <param name="id">Идентификатор.</param>
        /// <param name="token">Токен отмены</param>              
        /// <returns>Параметр. Если параметр не определён возвращает пусто.</returns>
        public ValueTask<Parameter> GetParameterAsync(int id, CancellationToken token = default)
        {
            int index = this.GetParameterIndex(id);
            // A negative index gives a default ValueTask, which completes with null.
            return index < 0 ? default : GetParameterByIndexAsync(index, token);
        }

        /// <summary>
        /// Возвращает параметр по глобальному идентификатору
        /// </summary>
        /// <param name="guid">Идентификатор параметра</param>
        /// <returns>Параметр. Если параметр не определён возвращает пусто.</returns>
        public Parameter GetParameter(Guid guid)
        {
            int index = this.GetParameterIndex(guid);
            return index < 0 ? null : this.GetParameterByIndex(index);
        }

        /// <summary>
        /// Возвращает параметр по глобальному идентификатору асинхронно
        /// </summary>
        /// <param name="guid">Идентификатор параметра</param>
        /// <param name="token">Токен отмены</param>
        /// <returns>Параметр. Если параметр не определён возвращает пусто.</returns>
        public ValueTask<Parameter> GetParameterAsync(Guid guid, CancellationToken token = default)
        {
            int index = this.GetParameterIndex(guid);
            return index < 0 ? default : GetParameterByIndexAsync(index, token);
        }

        /// <summary>
        /// Returns the slot's parameter, filling an empty slot first. System parameters, and
        /// collections that allow adding, get an empty local parameter. Other slots are loaded from
        /// the server one at a time. A null result is not cached, so the next access tries again.
        /// </summary>
        private Parameter GetParameterByIndex(int index)
        {
            if (index < 0 || !Container.CheckIndex(index))
            {
                return null;
            }
            Parameter p = Container.Get(index);
            if (p is null)
            {
                ParameterInfo info = AvailableParameters[index];
                p = CanAddParameter || info.IsSystem ? CreateParameter(info, null, false) : LoadParameter(info);
                if (p != null)
                {
                    Container.Set(index, p);
                }
            }
            return p;
        }

        /// <summary>
        /// The async twin of GetParameterByIndex. A filled slot returns without awaiting anything.
        /// </summary>
        private async ValueTask<Parameter> GetParameterByIndexAsync(int index, CancellationToken token = default)
        {
            if (index < 0 || !Container.CheckIndex(index))
            {
                return null;
            }
            Parameter p = Container.Get(index);
            if (p != null)
            {
                return p;
            }

            ParameterInfo info = this.AvailableParameters[index];
            p = CanAddParameter || info.IsSystem ? CreateParameter(info, null, false) : await this.LoadParameterAsync(info, token).ConfigureAwait(false);
            if (p != null)
            {
                Container.Set(index, p);
            }
            return p;
        }

        /// <summary>
        /// Возвращает параметр по соответствующему глобальному идентификатору <paramref name="guid"/> в виде строки
        /// </summary>
        /// <param name="guid">Идентификатор параметра</param>
        /// <param name="value">Значение параметра в виде строки</param>
        /// <returns><see langword="true"/>, если параметр существует,
        /// <see langword="false"/> — в противном случае</returns>
        public bool TryGetValue<T>(Guid guid, out T value)
        {
            Parameter p = GetParameter(guid);
            if (p is null)
            {
                value = default;
                return false;
            }
            // The conversion is done by the parameter's ToType and may throw when the value cannot
            // become T. A missing parameter returns false instead.
            value = (T)p.ToType(typeof(T), null);
            return true;
        }

        /// <summary>
        /// Возвращает параметр по соответствующему глобальному идентификатору <paramref name="id"/> в виде строки
        /// </summary>
        /// <param name="id">Идентификатор параметра</param>
        /// <param name="value">Значение параметра в виде строки</param>
        /// <returns><see langword="true"/>, если параметр существует,
        /// <see langword="false"/> — в противном случае</returns>
        public bool TryGetValue(int id, out object value)
        {
            Parameter p = GetParameter(id);
            value = p?.Value;
            return p != null;
        }

        /// <summary>
        /// Возвращает параметр по соответствующему глобальному идентификатору <paramref name="parameterInfo"/> в виде строки
        /// </summary>
        /// <param name="parameterInfo">Информация о характеристике</param>
        /// <param name="value">Значение параметра в виде строки</param>
        /// <returns><see langword="true"/>, если параметр существует,
        /// <see langword="false"/> — в противном случае</returns>
        public bool TryGetValue(ParameterInfo parameterInfo, out object value)
        {
            Parameter p = GetParameter(parameterInfo);
            value = p?.Value;
            return p != null;
        }

        /// <summary>
        /// Задает значение параметра по соответствующему глобальному идентификатору <paramref name="guid"/>
        /// </summary>
        /// <param name="guid">Идентификатор параметра</param>
        /// <param name="value">Значение параметра</param>
        /// <returns><see langword="true"/>, если параметр существует,
        /// <see langword="false"/> — в противном случае</returns>
        public bool TrySetValue(Guid guid, object value)
        {
            // GetParameter loads a missing value before it is set. This setter does not check
            // read-only status, unlike SetValues.
            Parameter p = GetParameter(guid);
            if (p is null)
            {
                return false;
            }
            p.Value = value;
            return true;
        }

        /// <summary>
        /// Проверяет что параметр загружен.
        /// </summary>
        /// <param name="parameterId">Id параметра.</param>
        /// <returns>Истина - параметр загружен. Ложь - параметр не загружен.</returns>
        public bool IsLoaded(int parameterId)
        {
            int index = GetParameterIndex(parameterId);
            // This is true only when the slot is filled. Known but unloaded parameters give false,
            // and no load is made.
            return index >= 0 && Container.Contains(index);
        }

        /// <summary>
        /// Проверяет что параметр загружен
        /// </summary>
        /// <param name="parameterGuid">Глобальный идентификатор параметра</param>
        /// <returns>Истина - параметр загружен. Ложь - параметр не загружен.</returns>
        public bool IsLoaded(Guid parameterGuid)
        {
            int index = this.GetParameterIndex(parameterGuid);
            return index >= 0 && Container.Contains(index);
        }

        /// <summary>
        /// Проверяет что параметр загружен
        /// </summary>
        /// <param name="info">Соответствующая структура <see cref="ParameterInfo"/></param>
        /// <returns>Истина - параметр загружен. Ложь - параметр не загружен.</returns>
        public bool IsLoaded(ParameterInfo info) => info is not null ?
            IsLoaded(info.Id)
            : throw new ArgumentNullException(nameof(info));

        /// <summary>
        /// Проверяет наличие параметра с указанным идентификатором
        /// </summary>
        /// <param name="parameterId">Id параметра</param>
        /// <returns><see langword="true"/> — если параметр существует,
        /// <see langword="false"/> — в ином случае</returns>
        public bool Contains(int parameterId)
        {
            // This checks whether the parameter is defined for the collection, not whether it is
            // loaded.
            return GetParameterIndex(parameterId) > -1;
        }


        /// <summary>
        /// Проверяет наличие параметра с указанным идентификатором
        /// </summary>
        /// <param name="parameterGuid">Глобальный идентификатор параметра</param>
        /// <returns><see langword="true"/> — если параметр существует,
        /// <see langword="false"/> — в ином случае</returns>
        public bool Contains(Guid parameterGuid)
        {
            return GetParameterIndex(parameterGuid) > -1;
        }

        /// <summary>
        /// Проверяет наличие параметра с указанным идентификатором
        /// </summary>
        /// <param name="info">Соответствующая структура <see cref="ParameterInfo"/></param>
        /// <returns><see langword="true"/> — если параметр существует,
        /// <see langword="false"/> — в ином случае</returns>
        public bool Contains(ParameterInfo info) => info is not null ?
            Contains(info.Id)
            : throw new ArgumentNullException(nameof(info));

        /// <summary>
        /// Попытка получить явки параметра, если он не был загружен
        /// </summary>
        /// <param name="parameterId">Id параметра</param>
        /// <returns>Явка параметра, если он не загружен, <see langword="null"/> - в ином случае</returns>
        internal ParameterInfo TryGetParameterInfoIfIsNotLoaded(int parameterId)
        {
            int index = this.GetParameterIndex(parameterId);
            // A known id with an empty slot returns its info. An unknown id, or a slot that is
            // already filled, returns null.
            if (index != -1 && !Container.Contains(index))
            {
                return this.AvailableParameters[index];
            }
            return null;
        }

        /// <summary>
        /// Попытка получить явки параметра, если он не был загружен
        /// </summary>
        /// <param name="parameterGuid">Глобальный идентификатор параметра</param>
        /// <returns>Явка параметра, если он не загружен, <see langword="null"/> - в ином случае</returns>
        internal ParameterInfo TryGetParameterInfoIfIsNotLoaded(Guid parameterGuid)
        {
            int index = this.GetParameterIndex(parameterGuid);
            if (index != -1 && !Container.Contains(index))
            {
                return this.AvailableParameters[index];
            }
            return null;
        }

        /// <summary>
        /// Попытка получить параметр, если он был загружен
        /// </summary>
        /// <param name="info">Явка параметра</param>
        /// <returns>Параметр, если он загружен, <see langword="null"/> - в ином случае</returns>
        public Parameter TryGetParameterIfIsLoaded(ParameterInfo info)
        {
            if (info is null)
            {
                throw new ArgumentNullException(nameof(info));
            }
            int index = this.GetParameterIndex(info.Id);
            // Reads the slot directly and never loads it.
            return index < 0 ? null : this.Container.Get(index);
        }

        /// <summary>
        /// Принудительная установка состояния изменённости в параметрах
        /// </summary>
        public bool IsModified
        {
            // With no container yet, the collection reports itself as unmodified. Only loaded
            // parameters are checked.
            get => Container?.GetLoaded().Any(p => p.IsModified) ?? false;
            // Sets the flag on loaded parameters only. This assumes Initialize or CopyTo has
            // created the container.
            internal set
            {
                // Parameters not yet loaded are untouched and will start with their own state.
                foreach (Parameter p in Container.GetLoaded())
                {
                    p.SetModified(value);
                }
            }
        }

        /// <summary>
        /// Устанавливает значения из другого набора параметров
        /// </summary>
        /// <param name="sourceCollection">Набор параметров-источник</param>
        public void SetValues(ParameterCollection sourceCollection)
        {
            if (sourceCollection == null)
            {
                return;
            }

            // Runs before any value is copied, so a failed check leaves every target value
            // unchanged.
            ValidateChanging();
            // Enumerating the source loads its missing values. Target parameters that are absent
            // or read-only are skipped.
            foreach (Parameter sourceParameter in sourceCollection)
            {
                Parameter targetParameter = GetParameter(sourceParameter.ParameterInfo.Id);
                if (CanUpdateParameter(targetParameter))
                {
                    targetParameter.Value = sourceParameter.Value;
                }
            }
        }

        /// <summary>
        /// Устанавливает значения из другого набора параметров при копировании объекта ссылки кроме параметров, заданных контекстом
        /// </summary>
        /// <param name="sourceCollection">Набор параметров-источник</param>
        /// <param name="copyContext">Контекст для копирования объекта ссылки</param>
        public void SetValues(ParameterCollection sourceCollection, CopyReferenceObjectsContext copyContext)
        {
            if (sourceCollection == null)
            {
                return;
            }

            ValidateChanging();
            foreach (Parameter sourceParameter in sourceCollection)
            {
                // A null context copies everything. Only an explicit true from SkipCopy skips a
                // parameter.
                var skipCopy = copyContext?.SkipCopy(sourceParameter.ParameterInfo);
                if (skipCopy == true)
                {
                    continue;
                }

                Parameter targetParameter = GetParameter(sourceParameter.ParameterInfo.Id);
                if (CanUpdateParameter(targetParameter))
                {
                    targetParameter.Value = sourceParameter.Value;
                }
            }
        }

        /// <summary>
        /// Устанавливает значения из объекта типа "словарь"
        /// </summary>
        /// <param name="values">Объект типа "словарь"</param>
        public void SetValues(IDictionary<int, object> values)
        {
            // A null map does nothing. Unknown ids and read-only parameters are skipped.
            if (values == null)
            {
                return;
            }
            ValidateChanging();

            foreach (KeyValuePair<int, object> value in values)
            {
                Parameter targetParameter = this.GetParameter(value.Key);
                if (CanUpdateParameter(targetParameter))
                {
                    targetParameter.Value = value.Value;
                }
            }
        }

        /// <summary>
        /// Устанавливает значения из объекта типа "словарь"
        /// </summary>
        /// <param name="values">Объект типа "словарь"</param>
        public void SetValues(IDictionary<Guid, object> values)
        {
            // Unlike the id-keyed overload, a null map throws here.
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }
            ValidateChanging();

            foreach (KeyValuePair<Guid, object> value in values)
            {
                Parameter targetParameter = this.GetParameter(value.Key);
                if (CanUpdateParameter(targetParameter))
                {
                    targetParameter.Value = value.Value;
                }
            }
        }

        /// <summary>
        /// Вызывается перед обновлением значения параметра.
        /// Не вызывается при обновлении параметров внутренними методами (в том числе при инициализации и получении обновлений с сервера).
        /// </summary>
        /// <param name="p">Параметр</param>
        protected virtual bool CanUpdateParameter(Parameter p) => p is not null && !p.IsReadOnly;

        /// <summary>
        /// Возвращает значения параметров в виде объекта типа "словарь"
        /// </summary>
        /// <returns>Объект типа "словарь"</returns>
        public Dictionary<int, object> ToValueMap() => this.ToDictionary(p => p.ParameterInfo.Id, p => p.Value);

        /// <summary>
        /// Инициализирует параметры значениями по умолчанию
        /// </summary>
        internal void Initialize(bool systemOnly = false)
        {
            // The setting is read from the owner's reference storage.
            if (Owner.Reference.Storage?.Settings.InitAllParametersWhenCreate == false)
            {
                Container = new DictionaryParametersContainer(Owner.Reference.LoadSettings._parameters.Count);
                return;
            }
            Container = new ArrayParametersContainer(AvailableParameters.Count);

            // With systemOnly set, the array stays empty and values are created on first access.
            if (systemOnly)
                return;

            for (int i = 0; i < AvailableParameters.Count; i++)
            {
                ParameterInfo p = AvailableParameters[i];
                // System parameters are skipped here. Their parameters are created on demand
                // through CreateParameter.
                if (!p.IsSystem)
                {
                    this.Add(p, p.DefaultValue, i);
                }
            }
        }

        /// <summary>
        /// Добавляет параметр в коллекцию
        /// </summary>
        /// <param name="parameterInfo">Информация о параметре</param>
        /// <param name="value">Значение</param>
        /// <param name="index">Позиция в коллекции параметров</param>
        internal void Add(ParameterInfo parameterInfo, object value, int index)
        {
            // A date offset default becomes an actual time, taken from NowWithOffset when the slot
            // is filled.
            if (value is DateTimeParameterOffset offset)
            {
                value = offset.NowWithOffset;
            }
            Container.Set(index, CreateParameter(parameterInfo, value, updateValue: true));
        }

        /// <summary>
        /// Обновляет информацию о параметрах
        /// </summary>
        /// <param name="dataParameters">Информация о параметрах</param>
        internal void UpdateParameters(List<Data.Parameter> dataParameters)
        {
            if (dataParameters is null)
            {
                return;
            }

            foreach (Data.Parameter p in dataParameters)
            {
                UpdateParameter(p.ParameterId, p.DataValue);
            }
        }

        /// <summary>
        /// Обновляет параметр
        /// </summary>
        /// <param name="id">Идентификатор параметра</param>
        /// <param name="serverValue">Информация о параметре</param>
        internal void UpdateParameter(int id, DynamicData serverValue)
        {
            int index = GetParameterIndex(id);
            if (index < 0)
            {
                return;
            }

            Parameter p = Container.Get(index);
            if (p is null)
            {
                ParameterInfo info = AvailableParameters[index];
                // A parameter that allows null still gets a slot even when the server value is
                // null.
                if (serverValue != null || info.Nullable)
                {
                    Container.Set(index, CreateParameter(info, serverValue, true));
                }
            }
            else if (serverValue is null && !p.ParameterInfo.Nullable)
            {
                Container.Clear(index);
            }
            else
            {
                p.UpdateValue(serverValue);
            }
        }

        /// <summary>
        /// Column-based variant of UpdateParameter, reading the value at the given row. A null cell
        /// for a non-nullable parameter leaves an empty slot as it is. The loaded slot is cleared
        /// whenever UpdateValueIfNotNull returns true.
        /// </summary>
        internal void UpdateParameter(int id, FrozenDynamicDataColumn dataColumn, int row)
        {
            int index = GetParameterIndex(id);
            if (index < 0)
            {
                return;
            }
            Parameter p = Container.Get(index);

            if (p is null)
            {
                ParameterInfo info = AvailableParameters[index];
                if (!info.Nullable && dataColumn.IsNull(ref row))
                {
                    return;
                }
                p = this.CreateParameter(info);
                p.UpdateValue(dataColumn, row);
                Container.Set(index, p);
            }
            else
            {
                if (p.UpdateValueIfNotNull(dataColumn, row))
                {
                    Container.Clear(index);
                }
            }
        }

        /// <summary>
        /// Обновление значения параметра
        /// </summary>
        internal Parameter UpdateParameter(Parameter source)
        {
            int index = GetParameterIndex(source.ParameterInfo.Guid);
            if (index >= 0)
            {
                Parameter result = Container.Get(index);
                if (result is null)
                {
                    result = source.Clone(this);
                    Container.Set(index, result);
                }
                else
                {
                    result.UpdateValue(source);
                }
                return result;
            }

            return null;
        }

        /// <summary>
        /// Очищает данные об изменённости параметров
        /// </summary>
        internal void ClearStates()
        {
            this.IsModified = false;
        }

        /// <summary>
        /// Копирует состояние параметров и загруженные параметры из текущего набора в целевой
        /// </summary>
        /// <param name="other">Целевой набор параметров</param>
        internal void CopyTo(ParameterCollection other)
        {
            // The target gets its own container cloned for it, so the two collections stop sharing
            // slots.
            other.Container = Container.Clone(other);
        }

        /// <summary>
        /// Возвращает строковое представление объекта
        /// </summary>
        /// <returns>Строка, отображающая описание объекта</returns>
        public override string ToString()
        {
            // Lists only loaded, non-system parameters, so reading this never loads values.
            IEnumerable<string> aliasesValues = Container.GetLoaded()
                .Where(p => p != null && !p.ParameterInfo.IsSystem)
                .Select(p => $"{p.ParameterInfo.Name}: {p}");
            return string.Join(", " + Environment.NewLine, aliasesValues);
        }

        /// <summary>
        /// Проверяет доступность изменения параметра
        /// </summary>
        /// <param name="info">Информация о параметре</param>
        /// <returns><see langword="true"/> — если параметр <paramref name="info"/> доступен для редактирования,
        /// <see langword="false"/> — в ином случае</returns>
        public virtual bool IsReadOnly(ParameterInfo info) =>
            info is not null && info.EditType == ParameterEditType.AnyChangeDenied;

        /// <summary>
        /// System parameters always become a SystemParameter and ignore the value. For other
        /// parameters, the value is applied only when updateValue is true, so an empty parameter
        /// can be built without it.
        /// </summary>
        internal Parameter CreateParameter(ParameterInfo info, object value, bool updateValue)
        {
            if (info.IsSystem)
            {
                return new SystemParameter(this, info);
            }
            Parameter p = this.CreateParameter(info);
            if (updateValue)
            {
                p.UpdateValue(value);
            }

            return p;
        }

        internal Parameter CreateParameter(ParameterInfo info, DynamicData value, bool updateValue)
        {
            if (info.IsSystem)
            {
                return new SystemParameter(this, info);
            }
            Parameter p = CreateParameter(info);

            if (updateValue)
            {
                p.UpdateValue(value);
            }

            return p;
        }

        /// <summary>
        /// Создаёт структуру параметра
        /// </summary>
        /// <param name="info">Информация о характеристике</param>
        /// <returns>Созданная структура параметра</returns>
        protected virtual Parameter CreateParameter(ParameterInfo info) => info is not null ?
            info.Type.CreateParameter(this, info)
            : throw new ArgumentNullException(nameof(info));

        /// <summary>
        /// Returns null when there is no data for a non-nullable parameter, so callers treat that
        /// parameter as not loaded.
        /// </summary>
        protected Parameter CreateParameter(ParameterInfo info, DynamicData data)
        {
            if (data is null && !info.Nullable)
            {
                return null;
            }

            Parameter p = CreateParameter(info);
            p.UpdateValue(data);
            return p;
        }

        /// <summary>
        /// Builds parameters only for infos that have an entry in the values map, and drops those
        /// that CreateParameter rejected. Returns null when the map is null or empty, which the
        /// load paths treat as "nothing loaded".
        /// </summary>
        protected List<Parameter> CreateParameters(ICollection<ParameterInfo> parameters, Dictionary<int, DynamicData> values)
        {
            if (values.IsNullOrEmpty())
            {
                return null;
            }

            // The capacity is only a hint. The result can be shorter when infos lack values or are
            // rejected.
            var result = new List<Parameter>(values.Count);
            foreach (ParameterInfo p in parameters)
            {
                if (values.TryGetValue(p.Id, out DynamicData data))
                {
                    Parameter parameter = this.CreateParameter(p, data);
                    if (parameter != null)
                    {
                        result.Add(parameter);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Событие возникает перед изменением значения параметра
        /// и вызывает напрямую пользователем между сетер параметра и OnParameterChanging.
        /// </summary>
        /// <param name="p">Параметр.</param>
        /// <param name="newValue">Новое значение.</param>
        /// <returns>Если <c>false</c>, то значение не изменяется.</returns>
        internal virtual bool RaiseParameterChanging(Parameter p, object newValue)
        {
            return this.OnParameterChanging(p, newValue);
        }

        /// <summary>
        /// Событие возникает перед изменением значения параметра.
        /// Возникает только при прямом изменении самим пользователем.
        /// </summary>
        /// <param name="p">Параметр.</param>
        /// <param name="newValue">Новое значение.</param>
        /// <returns>Если <c>false</c>, то значение не изменяется.</returns>
        protected virtual bool OnParameterChanging(Parameter p, object newValue)
        {
            return true;
        }

        /// <summary>
        /// Событие возникает после изменением значения параметра и вызывает напрямую
        /// пользователем между сетер параметра и OnParameterChanged.
        /// Возникает при прямом изменении самим пользователем и при изменении значения параметра с сервера.
        /// </summary>
        /// <param name="p">Параметр.</param>
        /// <param name="oldValue">Старое значение.</param>
        internal virtual void RaiseParameterChanged(Parameter p, object oldValue)
        {
            this.OnParameterChanged(p, oldValue);
        }

        /// <summary>
        /// Событие возникает после изменением значения параметра.
        /// Возникает только при прямом изменении самим пользователем.
        /// </summary>
        /// <param name="p">Параметр.</param>
        /// <param name="oldValue">Старое значение.</param>
        protected virtual void OnParameterChanged(Parameter p, object oldValue)
        {
        }

        /// <summary>
        /// Получает значение системного параметра
        /// </summary>
        /// <param name="type">Тип характеристики</param>
        /// <returns>Значение системного параметра</returns>
        internal virtual object GetSystemParameterValue(SystemParameterType type)
        {
            return null;
        }

        /// <summary>
        /// The id lookup goes through the base collection's IndexOf(int). It returns -1 when the id
        /// is not found, which every caller checks.
        /// </summary>
        internal int GetParameterIndex(int id) => ((DomainObjectCollection<ParameterInfo>)AvailableParameters).IndexOf(id);

        internal int GetParameterIndex(Guid guid) => AvailableParameters.IndexOf(guid);

        /// <summary>
        /// Проверяет требуется ли обновление характеристики на сервере.
        /// </summary>
        protected bool CanWriteToServer(Parameter parameter)
        {
            if (parameter == null || !(parameter.ParameterInfo is ParameterInfo p))
            {
                return false;
            }

            if (p.IsSystem)
            {
                return false;
            }

            // On an owner that is not newly added, the nullability and value check always passes.
            return (parameter.IsModified
                    || p.Group.IsTableOneToOne
                    || p.Group.IsCommonTableOneToOne
                    || parameter.ForceSaveValue
                    || p.IsExtended
                    || p.Encrypted && ParameterTypeInfo.IsString((ParameterTypeId)p.Type.Id))
                && (!Owner.IsAdded || p.Nullable || parameter.Value != null);
        }

        /// <summary>
        /// The container is replaced only when TryEnlarge returns a new one, so a container that is
        /// already large enough is kept.
        /// </summary>
        protected void EnlargeParametersCollection(int size)
        {
            if (Container.TryEnlarge(size, out IParametersContainer container))
            {
                this.Container = container;
            }
        }

        #region IEnumerable Members

        /// <summary>
        /// Получает итератор, можно использовать в цикле in
        /// </summary>
        /// <returns> итератор.</returns>
        public IEnumerator<Parameter> GetEnumerator()
        {
            // Every call returns a fresh enumerator over this collection.
            return new Enumerator(this);
        }

        /// <summary>
        /// Получает итератор, можно использовать в цикле in
        /// </summary>
        /// <returns> итератор.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion
    }
}
