/*
 * Checks whether a reference object's values would break its class's unique index, first against
 * objects already loaded in a one-to-many table and then on the server. GetDataForCheckUnique
 * builds a ReferenceDataObject with the key, class, group, master and the current value of each
 * indexed parameter. It returns null when the class has no index, or when no indexed value changed
 * and the check is not forced. CheckUnique runs CheckObjectListUnique and asks the server's
 * CheckUnique only when that local scan finds no match. Any error goes to
 * HandleResultForCheckUnique, which wraps it in a UniqueIndexCheckResult or throws
 * ObjectNotUniqueException. A second overload takes a dictionary of proposed values and checks
 * them only on the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;
using Parameter = SelroLia.DOCs.Model.Parameters.Parameter;

// ReSharper disable once CheckNamespace

namespace SelroLia.DOCs.Model.Internal
{
    internal static class BaseObjectCheckUniqueExtensions
    {
        /// <summary>
        /// Fills only the identity fields that both data builders share, and callers add the
        /// indexed values afterwards. MasterId is assigned only when the object has a master;
        /// otherwise it keeps the ReferenceDataObject default.
        /// </summary>
        static ReferenceDataObject CreateData([NotNull] this BaseObject baseObject)
        {
            int? masterId = baseObject.SuperObject.MasterObject?.Id;

            ReferenceDataObject data = new ReferenceDataObject
            {
                Key = baseObject.GetServerKey(),
                ClassId = baseObject.SuperObject.Class.GetServerId(),
                GroupId = baseObject.Reference.ParameterGroup.Id,
                IsPrototype = baseObject.SuperObject.IsPrototype,
            };

            if (masterId != null)
            {
                data.MasterId = masterId.Value;
            }

            return data;
        }

        /// <summary>
        /// Returns null without building anything when the class has no unique index, but
        /// uniqueIndex is still set for the caller. getParentObject stays null unless the index
        /// includes the Parent system parameter.
        /// </summary>
        public static ReferenceDataObject GetDataForCheckUnique([NotNull] this BaseObject baseObject, bool force,
            out bool hasModifiedUniqueParameters, out UniqueIndex uniqueIndex, out Func<ReferenceObject> getParentObject)
        {
            hasModifiedUniqueParameters = false;
            uniqueIndex = baseObject.SuperObject.Class.UniqueIndex;
            getParentObject = null;

            if (uniqueIndex == null)
                return null;

            var data = CreateData(baseObject);

            // A newly added object, or one whose info is only partly loaded, counts as modified
            // from the start, so it is checked even when no indexed value changed.
            hasModifiedUniqueParameters = baseObject.IsAdded || baseObject.ObjectInfo.Partial;

            ParameterCollection parameterValues = baseObject.SuperObject.ParameterValues;

            foreach (UniqueIndex.Parameter uniqueParameter in uniqueIndex.Parameters)
            {
                switch (uniqueParameter.Info.SystemType)
                {
                    case SystemParameterType.NotSystem:
                        Parameter parameter = parameterValues[uniqueParameter.Info];

                        // Skips a parameter whose id is already in the data, so each id is sent
                        // once.
                        if (data.Parameters.All(par => par.ParameterId != parameter.ParameterInfo.Id))
                        {
                            data.Parameters.Add(parameter.ToServerParameter());
                        }

                        hasModifiedUniqueParameters |= parameter.IsModified;
                        break;
                    // A pending move (NewParent set) always counts as a change, and
                    // getParentObject then yields the new parent for the exception. Otherwise the
                    // stored parent id is sent and nothing is marked modified.
                    case SystemParameterType.Parent:
                        if (baseObject.SuperObject.NewParent != null)
                        {
                            data.ParentId = baseObject.SuperObject.NewParent.Id;
                            hasModifiedUniqueParameters = true;
                            getParentObject = () => baseObject.SuperObject.NewParent;
                        }
                        else
                        {
                            data.ParentId = baseObject.ObjectInfo.ParentId;
                            getParentObject = () => baseObject.SuperObject.Parent;
                        }

                        break;
                    // Author and design context are copied as they are and never mark the data as
                    // modified.
                    case SystemParameterType.Author:
                        data.AuthorId = baseObject.ObjectInfo.AuthorId;
                        break;
                    case SystemParameterType.RevisionName:
                        var isRevisionsContainer = baseObject.RevisionInfo.IsRevisionsContainer;
                        data.IsRevisionsContainer = isRevisionsContainer;
                        // A revisions container sends an empty revision name. Any other object
                        // sends its own name or, when that is null, the class's first revision
                        // name.
                        data.RevisionName = isRevisionsContainer ? string.Empty : baseObject.RevisionInfo.RevisionName ?? baseObject.SuperObject.Class.FirstRevisionName;
                        hasModifiedUniqueParameters |= baseObject.RevisionInfo.IsModifiedRevisionName;
                        break;
                    case SystemParameterType.DesignContextId:
                        data.DesignContextId = baseObject.ObjectInfo.DesignContextId;
                        break;
                }
            }

            // With force set, the data is returned even when no indexed value changed, so an
            // unchanged object can still be checked.
            if (!hasModifiedUniqueParameters && !force)
                return null;

            return data;
        }

        /// <summary>
        /// Builds the same data as the other builder, but takes each indexed value from
        /// newParameterValues when the matching key is present and from the object otherwise.
        /// Returns null when no proposed value touches the index, and the caller then treats the
        /// object as unique without asking the server.
        /// </summary>
        static ReferenceDataObject GetDataForCheckUnique([NotNull] this BaseObject baseObject,
            [NotNull] IDictionary<int, object> newParameterValues, out UniqueIndex uniqueIndex)
        {
            uniqueIndex = baseObject.SuperObject.Class?.UniqueIndex;

            if (uniqueIndex == null)
                return null;

            var data = CreateData(baseObject);

            var foundModifiedParameters = false;

            foreach (UniqueIndex.Parameter uniqueParameter in uniqueIndex.Parameters)
            {
                object value;

                switch (uniqueParameter.Info.SystemType)
                {
                    case SystemParameterType.NotSystem:
                        Parameter parameter = baseObject.SuperObject.ParameterValues[uniqueParameter.Info];

                        if (data.Parameters.FirstOrDefault(par => par.ParameterId == parameter.ParameterInfo.Id) == null)
                        {
                            // Non-system parameters are looked up by their parameter id, and only
                            // a key found here marks the data as modified.
                            if (newParameterValues.TryGetValue(uniqueParameter.Info.Id, out value))
                            {
                                data.Parameters.Add(new SelroLia.DOCs.Data.Parameter
                                {
                                    ParameterId = uniqueParameter.Info.Id,
                                    Value = value,
                                });

                                foundModifiedParameters = true;
                            }
                            else
                            {
                                data.Parameters.Add(parameter.ToServerParameter());
                            }
                        }

                        break;
                    case SystemParameterType.Parent:
                        // System parameters are looked up under fixed negative keys. The stored
                        // value is unboxed with (int), so it must be a boxed int or the cast
                        // throws.
                        if (newParameterValues.TryGetValue(-15, out value))
                        {
                            data.ParentId = (int)value;
                            foundModifiedParameters = true;
                        }
                        else
                        {
                            data.ParentId = baseObject.ObjectInfo.ParentId;
                        }

                        break;
                    case SystemParameterType.Author:
                        if (newParameterValues.TryGetValue(-9, out value))
                        {
                            data.AuthorId = (int)value;
                            foundModifiedParameters = true;
                        }
                        else
                        {
                            data.AuthorId = baseObject.ObjectInfo.AuthorId;
                        }

                        break;
                    case SystemParameterType.RevisionName:
                        var isRevisionsContainer = baseObject.RevisionInfo.IsRevisionsContainer;
                        data.IsRevisionsContainer = isRevisionsContainer;

                        // A revisions container ignores any proposed name and sends an empty one.
                        if (isRevisionsContainer)
                        {
                            data.RevisionName = string.Empty;
                        }
                        else if (newParameterValues.TryGetValue(-31, out value))
                        {
                            data.RevisionName = (string)value;
                            foundModifiedParameters = true;
                        }
                        else
                        {
                            data.RevisionName = baseObject.RevisionInfo.RevisionName ?? baseObject.SuperObject.Class.FirstRevisionName;
                        }

                        break;
                    case SystemParameterType.DesignContextId:
                        if (newParameterValues.TryGetValue(-41, out value))
                        {
                            data.DesignContextId = (int)value;
                            foundModifiedParameters = true;
                        }
                        else
                        {
                            data.DesignContextId = baseObject.ObjectInfo.DesignContextId;
                        }

                        break;
                }
            }

            if (!foundModifiedParameters)
                return null;

            return data;
        }

        /// <summary>
        /// Returns null when the check found no conflict. Otherwise it builds a result from the
        /// conflicting object's id, deleted flag and added client view id. It either returns that
        /// result or, when throwOnNotUnique is set, throws with the parent that getParentObject
        /// yields (null when no delegate was given).
        /// </summary>
        [CanBeNull]
        public static UniqueIndexCheckResult HandleResultForCheckUnique(
            [NotNull] this BaseObject baseObject,
            [CanBeNull] UniqueIndexCheckError checkError,
            bool throwOnNotUnique,
            [NotNull] UniqueIndex uniqueIndex,
            Func<ReferenceObject> getParentObject
        )
        {
            if (checkError == null)
                return null;

            var checkResult = new UniqueIndexCheckResult(uniqueIndex, baseObject.Reference, checkError.ObjectId, checkError.Deleted, checkError.AddedClientViewId);

            if (throwOnNotUnique)
                throw new ObjectNotUniqueException(baseObject.SuperObject, checkResult, getParentObject?.Invoke());

            return checkResult;
        }

        [CanBeNull]
        public static UniqueIndexCheckResult CheckUnique([NotNull] this BaseObject baseObject, bool throwOnNotUnique, bool force)
        {
            return CheckUnique(baseObject, throwOnNotUnique, force, out _);
        }

        /// <summary>
        /// Returns null both when nothing needed checking and when the object proved unique.
        /// hasModifiedUniqueParameters tells the caller whether any indexed value had changed.
        /// </summary>
        [CanBeNull]
        public static UniqueIndexCheckResult CheckUnique([NotNull] this BaseObject baseObject, bool throwOnNotUnique, bool force, out bool hasModifiedUniqueParameters)
        {
            var data = baseObject.GetDataForCheckUnique(force, out hasModifiedUniqueParameters, out var uniqueIndex, out var getParentObject);

            if (data == null)
                return null;

            // For tables that are not one-to-many, the local scan always returns null, so the
            // server decides.
            var checkError = CheckObjectListUnique(baseObject, data, uniqueIndex) ?? baseObject.Reference.Connection.Server.CheckUnique(data);

            return HandleResultForCheckUnique(baseObject, checkError, throwOnNotUnique, uniqueIndex, getParentObject);
        }

        /// <summary>
        /// Compares the data against every loaded object of the same reference whose class uses
        /// this exact index instance. Only the Author system parameter can be compared here;
        /// reaching any other system parameter for a candidate object throws ArgumentException.
        /// </summary>
        static UniqueIndexCheckError CheckObjectListUnique(BaseObject baseObject, ReferenceDataObject data, UniqueIndex uniqueIndex)
        {
            // Если таблица one-to-many, осуществляем проверку на уникальность в локальном кэше.
            // Здесь может быть две проблемы: каждый объект таблицы one-to-many может быть в разных состояниях и эти состояния нужно проверять и сам список может быть неполным
            if (baseObject.Reference.ParameterGroup.IsTableOneToMany)
            {
                // Отбираем классы с заданным индексом
                var indexClasses = baseObject.Reference.Classes.AllClasses.Where(x => x.UniqueIndex == uniqueIndex).ToHashSet();

                // Далее в переборе можно не проверять индекс, т.к. indexClasses содержит уже только нужные классы
                foreach (var sameObject in baseObject.Reference.Objects.Where(x => indexClasses.Contains(x.Class)))
                {
                    // Если это один и тот же объект (того же класса), то пропускаем его
                    if (data.Key.Id > 0 && sameObject.Id == data.Key.Id)
                        continue;

                    // Если это несохраненный объект, то идентификаторы не имеют смысла, поэтому их бесполезно проверять.
                    // GUID при этом обязательно будет заменен, поэтому проверка на совпадение GUID практически бесполезна.
                    if (data.Key.Id == 0 && sameObject.Id == 0 && data.Key.Guid == sameObject.Guid)
                        continue;

                    // isEqual ends true only if the last parameter visited matched and no earlier
                    // one broke out. A null index entry is skipped and leaves isEqual unchanged.
                    bool isEqual = false;

                    foreach (UniqueIndex.Parameter par in uniqueIndex.Parameters)
                    {
                        if (par == null)
                            continue;

                        if (par.Info.IsSystem)
                        {
                            if (par.Info.SystemType == SystemParameterType.Author)
                            {
                                isEqual = data.AuthorId == sameObject._baseObject.ObjectInfo.AuthorId;
                            }
                            else
                            {
                                throw new ArgumentException(string.Format(Resources.Strings.Messages.SystemParameterNotSupported, par.Info.Name));
                            }

                            if (isEqual)
                                continue;

                            break;
                        }

                        // The other object's value comes only from its already loaded parameters,
                        // and the checked value comes from the data built earlier. If either is
                        // missing, CompareParametersValues returns false, so the object counts as
                        // a mismatch.
                        Parameter objPar = sameObject.ParameterValues.Container.GetLoaded().FirstOrDefault(p => p?.ParameterInfo?.Id == par.Id);
                        SelroLia.DOCs.Data.Parameter objServerPar = data.Parameters.FirstOrDefault(p => p?.ParameterId == par.Id);

                        // Если объект не сохранялся, то пустые значения не отсылались
                        if (!par.CheckEmptyValue && objServerPar != null && objPar != null && objServerPar.Value == objPar.EmptyValue || !CompareParametersValues(objPar, objServerPar))
                        {
                            isEqual = false;
                            break;
                        }

                        isEqual = true;
                    }

                    // The returned error carries this object's own id and deleted flag.
                    if (isEqual)
                    {
                        return new UniqueIndexCheckError
                        {
                            ObjectId = baseObject.Id,
                            Deleted = baseObject.IsDeleted
                        };
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Проверяет уникальность новых значений родительского объекта и параметров по заданному индексу
        /// </summary>
        public static bool CheckUnique([NotNull] this BaseObject baseObject, [NotNull] IDictionary<int, object> newParameterValues, bool throwOnNotUnique = false)
        {
            // Returns true at once when no proposed value touches the index. The local one-to-many
            // scan is not used here; only the server is asked.
            var data = baseObject.GetDataForCheckUnique(newParameterValues, out var uniqueIndex);

            if (data == null)
                return true;

            var checkError = baseObject.Reference.Connection.Server.CheckUnique(data);

            // Because HandleResultForCheckUnique returns null when there is no conflict, a null
            // result means unique. With throwOnNotUnique set, a conflict throws instead of
            // returning false, and the exception reports the current parent.
            return HandleResultForCheckUnique(baseObject, checkError, throwOnNotUnique, uniqueIndex, () => baseObject.SuperObject.Parent) == null;
        }

        /// <summary>
        /// Returns false when either side is null. Date-time values are compared to the whole
        /// second, so 10:15:30.250 and 10:15:30.900 match. Other types use Equals on the loaded
        /// value, which must not be null.
        /// </summary>
        static bool CompareParametersValues([NotNull] Parameter param1, [CanBeNull] SelroLia.DOCs.Data.Parameter param2)
        {
            if (param1 == null || param2 == null)
            {
                return false;
            }

            return param1.ParameterInfo.Type == ParameterType.DateTime ? TrimTicksFromDate((DateTime)param1.Value) == TrimTicksFromDate((DateTime)param2.Value) : param1.Value.Equals(param2.Value);
        }

        /// <summary>
        /// Subtracts the sub-second remainder of the ticks. For 10:15:30.250 the remainder is
        /// 2,500,000 of the 10,000,000 ticks per second, which gives 10:15:30.000.
        /// </summary>
        static DateTime TrimTicksFromDate(DateTime date)
        {
            return date.AddTicks(-date.Ticks % TimeSpan.TicksPerSecond);
        }
    }
}
