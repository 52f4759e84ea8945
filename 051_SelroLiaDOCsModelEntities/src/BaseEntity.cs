/*
 * Represents an entity stored as one row of a shared mapping table and reads its parameter values
 * in layers: first a value the subclass computes for system parameters, then the table's stored
 * value for this row, then an on-demand load through the subclass that is cached on the entity.
 * Parameters can be looked up by system type, by numeric id (negative ids denote system
 * parameters), by Guid or by ParameterInfo. Each public GetParameter form wraps its Try form and
 * throws ParameterNotFoundException when it returns false. Links to other entities are stored per
 * link id by internal Set methods. The TryGetLink families read them back and throw when a
 * relation exists in the structure but was never set. Both per-entity caches are created lazily
 * and are written only under a lock on the shared mapping object.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Entities.Internal;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Credentials;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;

using SystemFields = SelroLia.DOCs.Common.SystemFields;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;
using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;

#pragma warning disable CS0618 // Type or member is obsolete

namespace SelroLia.DOCs.Model.Entities
{
    using ParameterNotFoundException = SelroLia.DOCs.Model.Parameters.ParameterNotFoundException;
    using Strings = SelroLia.DOCs.Resources.Strings;

    /// <summary>
    /// Базовый класс, представляющий объект с параметрами
    /// </summary>
    public abstract class BaseEntity
    {
        /// <summary>
        /// Mapping that holds the column data for many entities. The entity reads its stored values
        /// through it by row, and it also serves as the lock object for both per-entity caches.
        /// </summary>
        internal readonly BaseEntityMapping _table;

        /// <summary>
        /// Row index of this entity inside _table. It is passed with every table lookup, so it must
        /// stay valid for the mapping it was created with.
        /// </summary>
        protected readonly int _row;

        /// <summary>
        /// Cache of values loaded on demand through LoadParameterCore, keyed by ParameterInfo.Id.
        /// It stays null until the first AppendParameter call, so every reader checks for null
        /// first. A cached null counts as a loaded value.
        /// </summary>
        private Dictionary<int, object> _loadedParameters;

        /// <summary>
        /// Link objects keyed by link (relation group) id, filled only through SetLink. An id is
        /// missing here when that link has not been set, which the TryGetLink paths treat
        /// differently from a relation that does not exist.
        /// </summary>
        private Dictionary<int, LinkEntity> _links;

        /// <summary>
        /// Возвращает группу
        /// </summary>
        public abstract ParameterGroup ReferenceGroup { get; }

        /// <summary>
        /// Возвращает структуру
        /// </summary>
        protected abstract ParameterGroupManager Structure { get; }

        /// <summary>
        /// Возвращает значение, определяющее, находится ли данный объект в режиме редактирования
        /// </summary>
        public abstract bool IsCheckedOut { get; }

        /// <summary>
        /// Возвращает значение, определяющее, находится ли данный объект в режиме редактирования текущим пользователем
        /// </summary>
        public abstract bool IsCheckedOutByCurrentUser { get; }

        /// <summary>
        /// Возвращает состояние блокировки объекта
        /// </summary>
        public abstract ReferenceObjectLockState LockState { get; }

        #region Свойства - Идентификация

        /// <summary>
        /// Возвращает группу
        /// </summary>
        public ParameterGroup ParameterGroup => _table.ParameterGroup;

        /// <summary>
        /// Возвращает настройки загрузки
        /// </summary>
        public EntityLoadSettings LoadSettings => _table.EntitySet.LoadSettings;

        /// <summary>
        /// Возвращает набор объектов
        /// </summary>
        public EntitySet EntitySet => _table.EntitySet;

        /// <summary>
        /// Возвращает идентификатор
        /// </summary>
        public int Id { get; }

        /// <summary>
        /// Возвращает глобальный идентификатор
        /// </summary>
        public Guid Guid => Get<Guid>(SystemParameterType.Guid);

        #endregion

        /// <summary>
        /// Id is read from the table once, here. Parameter values, by contrast, are read from the
        /// table on each request.
        /// </summary>
        internal BaseEntity(BaseEntityMapping table, int row)
        {
            _table = table;
            _row = row;
            Id = table.GetId(row);
        }

        #region Методы - Параметры

        #region TryGetParameter, GetParameter - Системные параметры

        /// <summary>
        /// Пытается получить значение системного параметра
        /// </summary>
        /// <param name="systemParameter">Тип системного параметра</param>
        /// <param name="value">Возвращаемое значение параметра</param>
        public bool TryGetParameter(SystemParameterType systemParameter, out object value)
        {
            // The subclass gets the first chance to supply the value, so a value it computes takes
            // precedence over anything stored in the table or the load cache.
            if (TryGetSystemValue(systemParameter, out value))
            {
                return true;
            }

            // System parameters are stored in the table under the negated enum value. For example,
            // a member whose value is 3 is looked up under id -3.
            int id = -(int)systemParameter;

            // A value already present in the mapping for this row is returned without any loading.
            if (_table.TryGetParameter(in id, in _row, out value))
            {
                return true;
            }

            // Find receives the enum itself, as in the Get<T> path below.
            if (TryLoadParameter(ParameterGroup.Parameters.Find(systemParameter), out value))
            {
                // Find searches ParameterGroup.Parameters, but TryLoadParameter still requires the
                // parameter to be in Structure.OneToOneParameters. A parameter that passes the
                // first check but fails the second gives false here.
                return true;
            }

            // False is reached only when the subclass, the table and the load path all fail to
            // produce a value.
            return false;
        }

        /// <summary>
        /// Пытается получить значение системного параметра
        /// </summary>
        /// <param name="systemParameter">Тип системного параметра</param>
        /// <param name="value">Возвращаемое значение параметра</param>
        public bool TryGetParameter<T>(SystemParameterType systemParameter, out T value)
        {
            // The generic system-value step reports whether a value exists, not whether it is a T.
            // A value of another type gives true with value set to default.
            if (TryGetSystemValue(systemParameter, out value))
            {
                return true;
            }

            int id = -(int)systemParameter;

            if (_table.TryGetParameter(in id, in _row, out value))
            {
                return true;
            }

            if (TryLoadParameter(ParameterGroup.Parameters.Find(systemParameter), out value))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Возвращает значение системного параметра
        /// </summary>
        /// <param name="systemParameter">Тип системного параметра</param>
        /// <exception cref="ParameterNotFoundException">Параметр не найден</exception>
        public object GetParameter(SystemParameterType systemParameter)
        {
            // The exception message carries the enum's text, so callers can see which system
            // parameter was missing.
            if (!TryGetParameter(systemParameter, out object value))
            {
                throw new ParameterNotFoundException(systemParameter.EnumToString());
            }

            return value;
        }

        /// <summary>
        /// Возвращает значение системного параметра
        /// </summary>
        /// <param name="systemParameter">Тип системного параметра</param>
        /// <exception cref="ParameterNotFoundException">Параметр не найден</exception>
        public T GetParameter<T>(SystemParameterType systemParameter)
        {
            if (!TryGetParameter(systemParameter, out T value))
            {
                throw new ParameterNotFoundException(systemParameter.EnumToString());
            }

            return value;
        }

        /// <summary>
        /// Unlike TryGetParameter, this skips the subclass's TryGetSystemValue. It goes straight to
        /// the table and then to the load path, and throws instead of returning false. The Guid
        /// property uses it.
        /// </summary>
        protected T Get<T>(SystemParameterType systemParameter)
        {
            int id = -(int)systemParameter;

            if (_table.TryGetParameter(in id, in _row, out T value))
            {
                return value;
            }

            if (TryLoadParameter(ParameterGroup.Parameters.Find(systemParameter), out value))
            {
                return value;
            }

            throw new ParameterNotFoundException(systemParameter.EnumToString());
        }

        #endregion

        #region TryGetParameter, GetParameter - Системные параметры через SystemFields

        // ReSharper disable UnusedMember.Global

        protected T Get<T>(SystemFields systemParameter)
        {
            // Only the table is consulted. There is no lazy load, so a value the mapping did not
            // carry for this row always throws.
            int id = -(int)systemParameter;

#pragma warning disable CS0618 // Type or member is obsolete
            if (_table.TryGetParameter(in id, in _row, out T value))
#pragma warning restore CS0618 // Type or member is obsolete
            {
                return value;
            }

            throw new ParameterNotFoundException(systemParameter.EnumToString());
        }

        // ReSharper restore UnusedMember.Global

        #endregion

        #region TryGetParameter, GetParameter - По идентификатору

        /// <summary>
        /// Пытается получить значение параметра по идентификатору
        /// </summary>
        /// <param name="parameterId">Идентификатор параметра</param>
        /// <param name="value">Возвращаемое значение параметра</param>
        public bool TryGetParameter(int parameterId, out object value)
        {
            // Negative ids are system parameters and skip the membership check against
            // OneToOneParameters. Non-negative ids must be in that set, or the method returns
            // false without touching the table.
            if (parameterId < 0)
            {
                // The id is passed by ref because ids below -1000 may be rewritten to the system
                // form, -(int)SystemType. The table lookup and FindParameter below then use the
                // rewritten id.
                if (TryGetSystemParameter(ref parameterId, out value))
                {
                    return true;
                }
            }
            else if (!Structure.OneToOneParameters.Contains(parameterId))
            {
                // A non-negative id outside the structure's one-to-one parameters is treated as
                // unknown, so no table read or load is attempted.
                value = null;
                return false;
            }

            // For example, id -1500, found in the structure with a system type whose value is 7
            // and no subclass value, reaches this line as -7.
            if (_table.TryGetParameter(in parameterId, in _row, out value))
            {
                return true;
            }

            // FindParameter maps a negative id back through the system type, so a system parameter
            // can still be loaded lazily when the table lacks it.
            if (TryLoadParameter(FindParameter(parameterId), out value))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Пытается получить значение параметра по идентификатору
        /// </summary>
        /// <param name="parameterId">Идентификатор параметра</param>
        /// <param name="value">Возвращаемое значение параметра</param>
        public bool TryGetParameter<T>(int parameterId, out T value)
        {
            // Same lookup order as the object overload. The system and table steps convert to T,
            // and the load step casts the cached object.
            if (parameterId < 0)
            {
                if (TryGetSystemParameter(ref parameterId, out value))
                {
                    return true;
                }
            }
            else if (!Structure.OneToOneParameters.Contains(parameterId))
            {
                value = default;
                return false;
            }

            if (_table.TryGetParameter(in parameterId, in _row, out value))
            {
                return true;
            }

            if (TryLoadParameter(FindParameter(parameterId), out value))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Возвращает значение параметра по идентификатору
        /// </summary>
        /// <param name="parameterId">Идентификатор параметра</param>
        /// <exception cref="ParameterNotFoundException">Параметр не найден</exception>
        public object GetParameter(int parameterId)
        {
            // The message is the numeric id as given by the caller, before any rewrite of a
            // negative id.
            if (!TryGetParameter(parameterId, out object value))
            {
                throw new ParameterNotFoundException(parameterId.ToString());
            }

            return value;
        }

        /// <summary>
        /// Возвращает значение параметра по идентификатору
        /// </summary>
        /// <param name="parameterId">Идентификатор параметра</param>
        /// <exception cref="ParameterNotFoundException">Параметр не найден</exception>
        public T GetParameter<T>(int parameterId)
        {
            if (!TryGetParameter(parameterId, out T value))
            {
                throw new ParameterNotFoundException(parameterId.ToString());
            }

            return value;
        }

        #endregion

        #region TryGetParameter - По глобальному идентификатору

        /// <summary>
        /// Пытается получить значение параметра по глобальному идентификатору
        /// </summary>
        /// <param name="parameterGuid">Глобальный идентификатор параметра</param>
        /// <param name="value">Возвращаемое значение параметра</param>
        public bool TryGetParameter(Guid parameterGuid, out object value)
        {
            // The Guid is resolved only among the structure's one-to-one parameters. An unknown
            // Guid gives false, never an exception.
            ParameterInfo parameterInfo = Structure.OneToOneParameters.Find(parameterGuid);
            if (parameterInfo is null)
            {
                value = null;
                return false;
            }

            // The subclass is asked only for parameters flagged as system. Ordinary parameters go
            // straight to the table.
            if (parameterInfo.IsSystem && TryGetSystemValue(parameterInfo.SystemType, out value))
            {
                return true;
            }

            // The table key comes from GetParameterId, not from parameterInfo.Id. The load cache,
            // by contrast, is keyed by Id.
            int parameterId = parameterInfo.GetParameterId();
            if (_table.TryGetParameter(in parameterId, in _row, out value))
            {
                return true;
            }

            if (TryLoadParameter(parameterInfo, out value))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Пытается получить значение параметра по глобальному идентификатору
        /// </summary>
        /// <param name="parameterGuid">Глобальный идентификатор параметра</param>
        /// <param name="value">Возвращаемое значение параметра</param>
        public bool TryGetParameter<T>(Guid parameterGuid, out T value)
        {
            // Generic counterpart of the Guid lookup, with the same order: structure, subclass
            // system value, table, lazy load.
            ParameterInfo parameterInfo = Structure.OneToOneParameters.Find(parameterGuid);
            if (parameterInfo is null)
            {
                value = default;
                return false;
            }

            if (parameterInfo.IsSystem && TryGetSystemValue(parameterInfo.SystemType, out value))
            {
                return true;
            }

            int id = parameterInfo.GetParameterId();
            if (_table.TryGetParameter(in id, in _row, out value))
            {
                return true;
            }

            if (TryLoadParameter(parameterInfo, out value))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Возвращает значение параметра по глобальному идентификатору
        /// </summary>
        /// <param name="parameterGuid">Глобальный идентификатор параметра</param>
        /// <exception cref="ParameterNotFoundException">Параметр не найден</exception>
        public object GetParameter(Guid parameterGuid)
        {
            if (!TryGetParameter(parameterGuid, out object value))
            {
                throw new ParameterNotFoundException(parameterGuid.ToString());
            }

            return value;
        }

        /// <summary>
        /// Возвращает значение параметра по глобальному идентификатору
        /// </summary>
        /// <param name="parameterGuid">Глобальный идентификатор параметра</param>
        /// <exception cref="ParameterNotFoundException">Параметр не найден</exception>
        public T GetParameter<T>(Guid parameterGuid)
        {
            if (!TryGetParameter(parameterGuid, out T value))
            {
                throw new ParameterNotFoundException(parameterGuid.ToString());
            }

            return value;
        }

        #endregion

        #region TryGetParameter - По информации о параметре

        /// <summary>
        /// Null is rejected with ArgumentNullException. A ParameterInfo whose Id is not in this
        /// entity's structure gives false, even if it belongs to another group.
        /// </summary>
        public bool TryGetParameter(ParameterInfo parameterInfo, out object value)
        {
            if (parameterInfo is null)
            {
                throw new ArgumentNullException(nameof(parameterInfo));
            }

            // Membership is tested by Id, so a ParameterInfo instance from another source with the
            // same Id is accepted here.
            if (!Structure.OneToOneParameters.Contains(parameterInfo.Id))
            {
                value = null;
                return false;
            }

            // For system parameters, the subclass value takes precedence over the stored table
            // value.
            if (parameterInfo.IsSystem && TryGetSystemValue(parameterInfo.SystemType, out value))
            {
                return true;
            }

            int parameterId = parameterInfo.GetParameterId();
            if (_table.TryGetParameter(in parameterId, in _row, out value))
            {
                return true;
            }

            if (TryLoadParameter(parameterInfo, out value))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Generic counterpart of the ParameterInfo lookup, with the same null check, membership
        /// test and lookup order.
        /// </summary>
        public bool TryGetParameter<T>(ParameterInfo parameterInfo, out T value)
        {
            if (parameterInfo is null)
            {
                throw new ArgumentNullException(nameof(parameterInfo));
            }

            if (!Structure.OneToOneParameters.Contains(parameterInfo.Id))
            {
                value = default;
                return false;
            }

            if (parameterInfo.IsSystem && TryGetSystemValue(parameterInfo.SystemType, out value))
            {
                return true;
            }

            int parameterId = parameterInfo.GetParameterId();
            if (_table.TryGetParameter(in parameterId, in _row, out value))
            {
                return true;
            }

            if (TryLoadParameter(parameterInfo, out value))
            {
                return true;
            }

            return false;
        }

        /// <exception cref="ParameterNotFoundException">Параметр не найден</exception>
        public object GetParameter(ParameterInfo parameterInfo)
        {
            // The exception is built from the ParameterInfo itself. A null argument throws
            // ArgumentNullException from TryGetParameter before reaching this point.
            if (!TryGetParameter(parameterInfo, out object value))
            {
                throw new ParameterNotFoundException(parameterInfo);
            }

            return value;
        }

        /// <exception cref="ParameterNotFoundException">Параметр не найден</exception>
        public T GetParameter<T>(ParameterInfo parameterInfo)
        {
            if (!TryGetParameter(parameterInfo, out T value))
            {
                throw new ParameterNotFoundException(parameterInfo);
            }

            return value;
        }

        #endregion

        #region Получение загруженных параметров

        /// <summary>
        /// Reads only the load cache, never the table or the subclass. It returns false before
        /// anything has been loaded for this id.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected bool TryGetParameterCore<T>(int parameterId, out T value)
        {
            if (_loadedParameters is not null && _loadedParameters.TryGetValue(parameterId, out object objectValue))
            {
                // A cached value of another type throws InvalidCastException here. A cached null
                // throws when T is a non-nullable value type.
                value = (T)objectValue;
                return true;
            }

            value = default;
            return false;
        }

        #endregion

        #region Проверка загруженности

        /// <summary>
        /// Returns the parameter ids that newTable carries and the current mapping does not. The
        /// order follows newTable's key enumeration, and the list is empty when the current mapping
        /// already has them all.
        /// </summary>
        internal List<int> GetMissingParameters(BaseEntityMapping newTable)
        {
            List<int> missingParameters = new List<int>();

            // Only the key sets are compared. A parameter present in both mappings is not checked
            // for differing values.
            foreach (int parameterId in newTable.GetParameters().Keys)
            {
                if (!_table.GetParameters().ContainsKey(parameterId))
                {
                    missingParameters.Add(parameterId);
                }
            }

            return missingParameters;
        }

        #endregion

        #endregion

        #region Методы - Связи

        #region TryGetLinkBaseEntity, TryGetLinkEntity, TryGetLinkHierarchyEntity - По идентификатору

        /// <summary>
        /// The int overload does no relation check up front. The core returns a cached link
        /// directly and checks the relation only on a cache miss.
        /// </summary>
        public bool TryGetLinkBaseEntity(int linkId, out BaseEntity entity)
            => TryGetLinkBaseEntityCore(linkId, out entity);

        /// <summary>
        /// The Guid is resolved to a relation group first. An unknown Guid returns false without
        /// consulting the link cache.
        /// </summary>
        public bool TryGetLinkBaseEntity(Guid linkGuid, out BaseEntity entity)
        {
            ParameterGroup linkGroup = Structure.FindRelation(linkGuid);

            if (linkGroup is null)
            {
                entity = null;
                return false;
            }

            return TryGetLinkBaseEntityCore(linkGroup.Id, out entity);
        }

        /// <summary>
        /// Null throws. A group that is not among this structure's relations returns false before
        /// the link cache is read.
        /// </summary>
        public bool TryGetLinkBaseEntity(ParameterGroup linkGroup, out BaseEntity entity)
        {
            if (linkGroup is null)
            {
                throw new ArgumentNullException(nameof(linkGroup));
            }

            if (!Structure.GetRelations().Contains(linkGroup.Id))
            {
                entity = null;
                return false;
            }

            return TryGetLinkBaseEntityCore(linkGroup.Id, out entity);
        }


        /// <summary>
        /// Entity form of the single-link lookup. It uses the same cache and the same not-loaded
        /// rule as TryGetLinkBaseEntity.
        /// </summary>
        public bool TryGetLinkEntity(int linkId, out Entity entity)
            => TryGetLinkEntityCore(linkId, out entity);

        public bool TryGetLinkEntity(Guid linkGuid, out Entity entity)
        {
            ParameterGroup linkGroup = Structure.FindRelation(linkGuid);

            if (linkGroup is null)
            {
                entity = null;
                return false;
            }

            return TryGetLinkEntityCore(linkGroup.Id, out entity);
        }

        public bool TryGetLinkEntity(ParameterGroup linkGroup, out Entity entity)
        {
            if (linkGroup is null)
            {
                throw new ArgumentNullException(nameof(linkGroup));
            }

            if (!Structure.GetRelations().Contains(linkGroup.Id))
            {
                entity = null;
                return false;
            }

            return TryGetLinkEntityCore(linkGroup.Id, out entity);
        }

        
        /// <summary>
        /// The out parameter's type selects the HierarchyEntity overload of TryGetLinkEntityCore,
        /// which reads the link through GetHierarchyEntity.
        /// </summary>
        public bool TryGetLinkHierarchyEntity(int linkId, out HierarchyEntity entity)
            => TryGetLinkEntityCore(linkId, out entity);

        public bool TryGetLinkHierarchyEntity(Guid linkGuid, out HierarchyEntity entity)
        {
            ParameterGroup linkGroup = Structure.FindRelation(linkGuid);

            if (linkGroup is null)
            {
                entity = null;
                return false;
            }

            return TryGetLinkEntityCore(linkGroup.Id, out entity);
        }

        public bool TryGetLinkHierarchyEntity(ParameterGroup linkGroup, out HierarchyEntity entity)
        {
            if (linkGroup is null)
            {
                throw new ArgumentNullException(nameof(linkGroup));
            }

            if (!Structure.GetRelations().Contains(linkGroup.Id))
            {
                entity = null;
                return false;
            }

            return TryGetLinkEntityCore(linkGroup.Id, out entity);
        }

        #endregion

        #region TryGetLinkBaseEntities, TryGetLinkEntities, TryGetLinkHierarchyEntities - По идентификатору

        /// <summary>
        /// Multi-link lookup by id. A cached link is returned as a list of BaseEntity, and an unset
        /// relation throws.
        /// </summary>
        public bool TryGetLinkBaseEntities(int linkId, out IReadOnlyList<BaseEntity> entities)
            => TryGetLinkBaseEntitiesCore(linkId, out entities);

        public bool TryGetLinkBaseEntities(Guid linkGuid, out IReadOnlyList<BaseEntity> entities)
        {
            ParameterGroup linkGroup = Structure.FindRelation(linkGuid);

            if (linkGroup is null)
            {
                entities = null;
                return false;
            }

            return TryGetLinkBaseEntitiesCore(linkGroup.Id, out entities);
        }

        public bool TryGetLinkBaseEntities(ParameterGroup linkGroup, out IReadOnlyList<BaseEntity> entities)
        {
            if (linkGroup is null)
            {
                throw new ArgumentNullException(nameof(linkGroup));
            }

            if (!Structure.GetRelations().Contains(linkGroup.Id))
            {
                entities = null;
                return false;
            }

            return TryGetLinkBaseEntitiesCore(linkGroup.Id, out entities);
        }


        /// <summary>
        /// Entity list form. It uses the same three-way routing by int, Guid and ParameterGroup as
        /// the single-link methods.
        /// </summary>
        public bool TryGetLinkEntities(int linkId, out IReadOnlyList<Entity> entities)
            => TryGetLinkEntitiesCore(linkId, out entities);

        public bool TryGetLinkEntities(Guid linkGuid, out IReadOnlyList<Entity> entities)
        {
            ParameterGroup linkGroup = Structure.FindRelation(linkGuid);

            if (linkGroup is null)
            {
                entities = null;
                return false;
            }

            return TryGetLinkEntitiesCore(linkGroup.Id, out entities);
        }

        public bool TryGetLinkEntities(ParameterGroup linkGroup, out IReadOnlyList<Entity> entities)
        {
            if (linkGroup is null)
            {
                throw new ArgumentNullException(nameof(linkGroup));
            }

            if (!Structure.GetRelations().Contains(linkGroup.Id))
            {
                entities = null;
                return false;
            }

            return TryGetLinkEntitiesCore(linkGroup.Id, out entities);
        }

        
        /// <summary>
        /// The IReadOnlyList&lt;HierarchyEntity&gt; out type picks the hierarchy overload of
        /// TryGetLinkEntitiesCore.
        /// </summary>
        public bool TryGetLinkHierarchyEntities(int linkId, out IReadOnlyList<HierarchyEntity> entities)
            => TryGetLinkEntitiesCore(linkId, out entities);

        public bool TryGetLinkHierarchyEntities(Guid linkGuid, out IReadOnlyList<HierarchyEntity> entities)
        {
            ParameterGroup linkGroup = Structure.FindRelation(linkGuid);

            if (linkGroup is null)
            {
                entities = null;
                return false;
            }

            return TryGetLinkEntitiesCore(linkGroup.Id, out entities);
        }

        public bool TryGetLinkHierarchyEntities(ParameterGroup linkGroup, out IReadOnlyList<HierarchyEntity> entities)
        {
            if (linkGroup is null)
            {
                throw new ArgumentNullException(nameof(linkGroup));
            }

            if (!Structure.GetRelations().Contains(linkGroup.Id))
            {
                entities = null;
                return false;
            }

            return TryGetLinkEntitiesCore(linkGroup.Id, out entities);
        }

        #endregion

        #region Поиск

        /// <summary>
        /// Reads the entity collection stored under a fixed link id. When none is present,
        /// Nomenclature groups throw because the data must have been loaded, and every other group
        /// returns false.
        /// </summary>
        public bool TryGetApplicabilityEntities(out IReadOnlyList<Entity> entities)
        {
            // The null check covers both a missing or non-collection link and a collection whose
            // GetEntities result is null.
            entities = GetEntityCollection(2147483642)?.GetEntities();
            if (entities is not null)
            {
                return true;
            }

            // Only this system group treats absence as an error, so a caller there cannot mistake
            // an unloaded collection for an empty answer.
            if (ParameterGroup.Guid == SystemParameterGroups.Nomenclature)
            {
                throw new InvalidOperationException($"Not loaded");
            }

            return false;
        }

        /// <summary>
        /// Forwards with null settings to the abstract overload, which the subclass implements.
        /// </summary>
        public ObjectValue GetObjectValue(ReferencePath path, bool throwOnError = false)
            => GetObjectValue(path, null, throwOnError);

        /// <summary>
        /// Delegates to the structure, so a Guid outside this entity's relations gives whatever the
        /// structure returns for an unknown group.
        /// </summary>
        public ParameterGroup FindRelation(Guid groupGuid)
            => Structure.FindRelation(groupGuid);

        /// <summary>
        /// The same relation test is used by TryContainsLink to decide between returning false and
        /// throwing.
        /// </summary>
        public bool ContainsRelation(int groupId)
            => Structure.GetRelations().Contains(groupId);

        public abstract ObjectValue GetObjectValue(ReferencePath path, PathCalculationSettings settings, bool throwOnError = false);

        #endregion

        #region Методы

        /// <summary>
        /// Non-negative ids are looked up directly. Negative ids are negated and cast to
        /// SystemParameterType, so -3 is looked up as the system type whose value is 3.
        /// </summary>
        private ParameterInfo FindParameter(int parameterId)
        {
            return parameterId >= 0 ? Structure.OneToOneParameters.Find(parameterId) : Structure.OneToOneParameters.Find((SystemParameterType)(-parameterId));
        }

        /// <summary>
        /// Fetches one parameter's value from outside the table. A null result is treated as a null
        /// value, not as a failure.
        /// </summary>
        protected abstract DynamicData LoadParameterCore(ParameterInfo parameterInfo);

        /// <summary>
        /// Checks the cache first, then loads only parameters that belong to the structure's
        /// one-to-one set. A null ParameterInfo always gives false.
        /// </summary>
        private bool TryLoadParameter(ParameterInfo parameterInfo, out object value)
        {
            if (parameterInfo is not null)
            {
                // A cached entry, including a cached null, returns true without calling
                // LoadParameterCore again.
                if (_loadedParameters is not null && _loadedParameters.TryGetValue(parameterInfo.Id, out value))
                {
                    return true;
                }

                if (Structure.OneToOneParameters.Contains(parameterInfo))
                {
                    // Loading always counts as success once the parameter is in the structure,
                    // even when the loaded value is null.
                    LoadParameter(parameterInfo, out value);
                    return true;
                }
            }

            value = null;
            return false;
        }

        /// <summary>
        /// Generic form of the load path. Cache hits are cast to T, and misses go through the typed
        /// LoadParameter.
        /// </summary>
        private bool TryLoadParameter<T>(ParameterInfo parameterInfo, out T value)
        {
            if (parameterInfo is not null)
            {
                if (_loadedParameters is not null && _loadedParameters.TryGetValue(parameterInfo.Id, out object objectValue))
                {
                    // Casting a cached object of another type throws InvalidCastException rather
                    // than returning false.
                    value = (T)objectValue;
                    return true;
                }

                if (Structure.OneToOneParameters.Contains(parameterInfo))
                {
                    LoadParameter(parameterInfo, out value);
                    return true;
                }
            }

            value = default;
            return false;
        }

        /// <summary>
        /// The result is cached before returning, so a second request for the same parameter is
        /// served from _loadedParameters.
        /// </summary>
        private void LoadParameter(ParameterInfo parameterInfo, out object value)
        {
            DynamicData dynamicData = LoadParameterCore(parameterInfo);

            // A null DynamicData becomes a null value, and that null is still cached.
            value = dynamicData?.GetWrappedValue();
            AppendParameter(parameterInfo.Id, value);
        }

        /// <summary>
        /// Loads once and caches the wrapped object in either branch, so object-typed reads later
        /// see the real value.
        /// </summary>
        private void LoadParameter<T>(ParameterInfo parameterInfo, out T value)
        {
            DynamicData dynamicData = LoadParameterCore(parameterInfo);

            // Only a DynamicData of exactly T yields a typed value. Anything else gives this
            // caller default.
            if (dynamicData is DynamicData<T> dynamicDataT)
            {
                value = dynamicDataT.GetValue();
                AppendParameter(parameterInfo.Id, value);
            }
            else
            {
                // The wrapped value is still stored, so a later read with the matching type
                // succeeds from the cache, while a later read as this T goes through the cast in
                // TryLoadParameter.
                value = default;
                AppendParameter(parameterInfo.Id, dynamicData?.GetWrappedValue());
            }
        }

        /// <summary>
        /// Adds or replaces the cached value for an id. A duplicate id overwrites the earlier
        /// value.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void AppendParameter(int parameterId, object value)
        {
            // The lock is on the shared mapping, so appends for all entities of that mapping are
            // serialized with each other and with SetLink calls. Reads of the cache take no lock.
            lock (_table)
            {
                // Creates the dictionary on first use inside the lock, so two first appends cannot
                // each install their own dictionary.
                Dictionary<int, object> loadedParameters = _loadedParameters ?? (_loadedParameters = new Dictionary<int, object>());
                loadedParameters[parameterId] = value;
            }
        }

        #endregion

        /// <summary>
        /// Resolves a negative id to a subclass-supplied system value. Ids below -1000 are first
        /// found by id in the structure, and the rest are treated directly as negated system types.
        /// </summary>
        private bool TryGetSystemParameter(ref int parameterId, out object value)
        {
            // Ids below -1000 are looked up as they are in OneToOneParameters. If no parameter is
            // found, false is returned and the id is left unchanged.
            if (parameterId < -1000)
            {
                ParameterInfo parameterInfo = Structure.OneToOneParameters.Find(parameterId);

                if (parameterInfo is null)
                {
                    value = null;
                    return false;
                }

                if (TryGetSystemValue(parameterInfo.SystemType, out value))
                {
                    return true;
                }

                // Rewrites the caller's id to the system-type form, so the caller's table lookup
                // uses the key under which system values are stored.
                parameterId = -(int)parameterInfo.SystemType;
                return false;
            }

            // For example, -12 is asked for as (SystemParameterType)12. The id is not rewritten on
            // this path.
            return TryGetSystemValue((SystemParameterType)(-parameterId), out value);
        }

        /// <summary>
        /// Generic twin of the method above, using the same threshold and the same rewrite of the
        /// caller's id.
        /// </summary>
        private bool TryGetSystemParameter<T>(ref int parameterId, out T value)
        {
            if (parameterId < -1000)
            {
                ParameterInfo parameterInfo = Structure.OneToOneParameters.Find(parameterId);

                if (parameterInfo is null)
                {
                    value = default;
                    return false;
                }

                if (TryGetSystemValue(parameterInfo.SystemType, out value))
                {
                    return true;
                }

                parameterId = -(int)parameterInfo.SystemType;
                return false;
            }

            return TryGetSystemValue((SystemParameterType)(-parameterId), out value);
        }

        /// <summary>
        /// Subclass hook for system values it can supply without the table. Returning false sends
        /// the caller on to the table and load steps.
        /// </summary>
        protected abstract bool TryGetSystemValue(SystemParameterType systemType, out object value);

        /// <summary>
        /// Wraps the object hook. The result is passed through unchanged, so a value of another
        /// type still returns true.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool TryGetSystemValue<T>(SystemParameterType systemType, out T value)
        {
            bool result = TryGetSystemValue(systemType, out object objectValue);
            // A null or mismatched value becomes default(T).
            value = objectValue is T t ? t : default;
            return result;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected T FindUser<T>(int id)
            where T : References.Users.UserReferenceObject
        {
            // Ids of zero or below mean no user and return null without a lookup; an object of
            // another user kind (a group where a user is asked for) gives null too.
            if (id <= 0)
            {
                return null;
            }

            return _table.ParameterGroup.Connection.References.Users.Find(id) as T;
        }

        /// <summary>
        /// Same rule as FindUser: ids of zero or below return null without a lookup.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected CredentialsReferenceObject FindCredential(int id)
        {
            if (id <= 0)
            {
                return null;
            }

            return _table.ParameterGroup.Connection.References.Credentials.Find(id);
        }

        /// <summary>
        /// Same id rule again. The lookup goes to the master data servers reference of this
        /// entity's connection.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected ReferenceObject FindMasterDataServer(int id)
        {
            if (id <= 0)
            {
                return null;
            }

            return _table.ParameterGroup.Connection.References.MasterDataServers.Find(id);
        }

        #region SetLink

        /// <summary>
        /// Marks the link as set but empty by storing the shared Empty instance. Later lookups then
        /// return without throwing.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void SetEmptyLinkEntity(int linkId)
            => SetLink(linkId, LinkToOneEntity.Empty);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void SetEmptyLinkHierarchyEntity(int linkId)
            => SetLink(linkId, LinkToOneHierarchyEntity.Empty);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void SetEmptyLinkEntities(int linkId)
            => SetLink(linkId, LinkToManyEntity.Empty);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void SetEmptyLinkHierarchyEntities(int linkId)
            => SetLink(linkId, LinkToManyHierarchyEntity.Empty);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void SetEmptyLinkSpecials(int linkId)
            => SetLink(linkId, EntityCollection.Empty);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void SetLinkEntity(int linkId, Entity entity)
            => SetLink(linkId, new LinkToOneEntity(entity));

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void SetLinkEntity(int linkId, HierarchyEntity hierarchyEntity)
            => SetLink(linkId, new LinkToOneHierarchyEntity(hierarchyEntity));

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void SetLinkEntities(int linkId, Entity[] entities)
            => SetLink(linkId, new LinkToManyEntity(entities));

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void SetLinkEntities(int linkId, HierarchyEntity[] hierarchyEntities)
            => SetLink(linkId, new LinkToManyHierarchyEntity(hierarchyEntities));

        /// <summary>
        /// A null entity is passed to Create as a null list rather than as a one-element array.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void SetLinkSpecials(int linkId, Entity entity)
            => SetLink(linkId, SpecialEntityCollection.Create(entity is not null ? new[] { entity } : null));

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void SetLinkSpecials(int linkId, IReadOnlyList<Entity> entities)
            => SetLink(linkId, SpecialEntityCollection.Create(entities));

        #endregion

        #region Получение связей

        /// <summary>
        /// A cached link returns true, whatever entity it holds. A miss is handed to
        /// TryContainsLink, which returns false or throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool TryGetLinkBaseEntityCore(int linkId, out BaseEntity linkEntity)
        {
            if (_links is not null && _links.TryGetValue(linkId, out LinkEntity linkObject))
            {
                linkEntity = linkObject.GetBaseEntity();
                return true;
            }

            // Reached only on a cache miss, where an existing but unset relation leads to an
            // exception.
            return TryContainsLink(linkId, out linkEntity);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool TryGetLinkEntityCore(int linkId, out Entity linkEntity)
        {
            if (_links is not null && _links.TryGetValue(linkId, out LinkEntity linkObject))
            {
                linkEntity = linkObject.GetEntity();
                return true;
            }

            return TryContainsLink(linkId, out linkEntity);
        }

        /// <summary>
        /// Hierarchy overload, selected by the out type. It reads the cached link through
        /// GetHierarchyEntity.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool TryGetLinkEntityCore(int linkId, out HierarchyEntity linkEntity)
        {
            if (_links is not null && _links.TryGetValue(linkId, out LinkEntity linkObject))
            {
                linkEntity = linkObject.GetHierarchyEntity();
                return true;
            }

            return TryContainsLink(linkId, out linkEntity);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool TryGetLinkBaseEntitiesCore(int linkId, out IReadOnlyList<BaseEntity> linkEntities)
        {
            if (_links is not null && _links.TryGetValue(linkId, out LinkEntity linkObject))
            {
                linkEntities = linkObject.GetBaseEntities();
                return true;
            }

            return TryContainsLink(linkId, out linkEntities);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool TryGetLinkEntitiesCore(int linkId, out IReadOnlyList<Entity> linkEntities)
        {
            if (_links is not null && _links.TryGetValue(linkId, out LinkEntity linkObject))
            {
                linkEntities = linkObject.GetEntities();
                return true;
            }

            return TryContainsLink(linkId, out linkEntities);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool TryGetLinkEntitiesCore(int linkId, out IReadOnlyList<HierarchyEntity> linkEntities)
        {
            if (_links is not null && _links.TryGetValue(linkId, out LinkEntity linkObject))
            {
                linkEntities = linkObject.GetHierarchyEntities();
                return true;
            }

            return TryContainsLink(linkId, out linkEntities);
        }

        /// <summary>
        /// Distinguishes an unknown relation, which returns false, from a known relation whose link
        /// was never set, which throws.
        /// </summary>
        private bool TryContainsLink<TEntity>(int linkId, out TEntity linkEntity)
            where TEntity : BaseEntity
        {
            if (!ContainsRelation(linkId))
            {
                linkEntity = null;
                return false;
            }

            // A relation that the structure has but that was not filled by SetLink is an error for
            // callers, not an absent value.
            throw new InvalidOperationException(Strings.Texts.NotLoaded);
        }

        /// <summary>
        /// List form of the same rule used by the multi-link lookups.
        /// </summary>
        private bool TryContainsLink<TEntity>(int linkId, out IReadOnlyList<TEntity> linkEntities)
            where TEntity : BaseEntity
        {
            if (!ContainsRelation(linkId))
            {
                linkEntities = null;
                return false;
            }

            throw new InvalidOperationException(Strings.Texts.NotLoaded);
        }

        #endregion

        /// <summary>
        /// True once SetLink has run for the id, including when an Empty link was stored.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal bool IsLinkLoaded(int linkId)
        {
            return _links is not null && _links.ContainsKey(linkId);
        }

        /// <summary>
        /// Null before any link is set. Otherwise it is the dictionary's live key collection, which
        /// reflects links added later.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal IReadOnlyCollection<int> GetLoadedLinks()
        {
            return _links?.Keys;
        }

        /// <summary>
        /// Returns null for an unset link instead of throwing, and does no relation check.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected BaseEntity GetSpecialLinkBaseEntityCore(int linkId)
        {
            if (_links is null || !_links.TryGetValue(linkId, out LinkEntity linkObject))
            {
                return null;
            }

            return linkObject.GetBaseEntity();
        }

        /// <summary>
        /// Like the regular single-link lookup, except that a missing link gives false rather than
        /// an exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected bool TryGetSpecialLinkEntityCore(int linkId, out Entity linkEntity)
        {
            if (_links is not null && _links.TryGetValue(linkId, out LinkEntity linkObject))
            {
                linkEntity = linkObject.GetEntity();
                return true;
            }

            linkEntity = null;
            return false;
        }

        /// <summary>
        /// True only when a link is stored under the id and that link is an EntityCollection.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal bool HasEntityCollection(int linkId)
        {
            return _links is not null && _links.TryGetValue(linkId, out LinkEntity linkObject) && linkObject is EntityCollection;
        }

        /// <summary>
        /// Returns null both when nothing is stored and when the stored link is of another kind.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal EntityCollection GetEntityCollection(int linkId)
        {
            if (_links is null || !_links.TryGetValue(linkId, out LinkEntity linkObject))
            {
                return null;
            }

            return linkObject as EntityCollection;
        }

        /// <summary>
        /// Same test as IsLinkLoaded: a stored entry, of any kind, counts as present.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal bool HasLink(int linkId)
        {
            return _links is not null && _links.ContainsKey(linkId);
        }

        /// <summary>
        /// Stores or replaces the link object for an id, under the same lock on the mapping as
        /// AppendParameter.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void SetLink(int linkId, LinkEntity collection)
        {
            lock (_table)
            {
                // The dictionary is created lazily inside the lock, and a repeated linkId
                // overwrites the earlier link.
                Dictionary<int, LinkEntity> links = _links ?? (_links = new Dictionary<int, LinkEntity>());
                links[linkId] = collection;
            }
        }

        #endregion
    }
}
