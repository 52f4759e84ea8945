using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Processes.CommandPanel;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Methodology;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;
using EventContext = SelroLia.DOCs.Model.Processes.Events.Contexts.EventContext;
using ProcessVariable = SelroLia.DOCs.Model.Processes.Variables.ProcessVariable;

namespace SelroLia.DOCs.Model.Processes.Parameters
{
    /// <summary>
    /// Представляет методы работы с параметрами процесса.
    /// </summary>
    public static class ParameterManager
    {
        /// <summary>
        /// Определяет, имеет ли объект значения в указанном параметре.
        /// </summary>
        /// <param name="referenceObject">Проверяемый объект.</param>
        /// <param name="parameterGuid">Идентификатор параметра.</param>
        /// <returns><c>true</c>, если объект имеет значения в указанном параметре.</returns>
        public static bool HasValueData(ReferenceObject referenceObject, Guid parameterGuid)
        {
            // Only a parameter holding a single value counts; if every match allows many values,
            // the object is treated as having no data, even when values are stored.
            if (ParametersProvider.GetParameter(referenceObject, parameterGuid).FirstOrDefault(p => !p.SupportManyValues) is null)
                return false;

            // Walks up the master objects to the nearest holder of variable parameters. If no
            // object in the chain has one, this call is made on null.
            return !Find<ISupportVariableParameters>(referenceObject).GetParameterValue(referenceObject, parameterGuid).IsNullOrEmpty();
        }

        /// <summary>
        /// Получает данные параметра объекта.
        /// </summary>
        /// <param name="referenceObject">Объект.</param>
        /// <param name="parameterGuid">Идентификатор параметра.</param>
        /// <returns>Информация о данных параметра.</returns>
        /// <exception cref="InvalidOperationException">Параметр объекта имеет более одного значения.</exception>
        public static ValueData GetValueData(ReferenceObject referenceObject, Guid parameterGuid)
        {
            // Parameters that allow many values are skipped, so a multi-valued parameter yields
            // ValueData.Default, not its stored values.
            var processParameter = ParametersProvider.GetParameter(referenceObject, parameterGuid).FirstOrDefault(p => !p.SupportManyValues);
            if (processParameter is null)
                return ValueData.Default;

            var values = Find<ISupportVariableParameters>(referenceObject).GetParameterValue(referenceObject, parameterGuid);
            ParameterValue value = null;

            // No stored value leaves value null, which GetValueType reports as a plain Value.
            if (!values.IsNullOrEmpty())
            {
                // A single-valued parameter must not hold two or more stored values; that state is
                // treated as corrupt rather than resolved by picking one.
                if (values.Length != 1)
                    throw new InvalidOperationException();

                value = values[0];
            }

            return new ValueData(GetValueType(value), value, processParameter);
        }

        /// <summary>
        /// Получает данные параметра по его значению.
        /// </summary>
        /// <param name="value">Значение параметра.</param>
        /// <param name="parameter">Параметр.</param>
        /// <returns>Информация о данных параметра.</returns>
        /// <exception cref="ArgumentNullException">Параметр <paramref name="value" /> или <paramref name="parameter" /> содержит значение <see langword="null" />.</exception>
        public static ValueData GetValueData(ParameterValue value, ProcessParameterInfo parameter)
        {
            if (value is null)
                throw new ArgumentNullException(nameof(value));

            if (parameter is null)
                throw new ArgumentNullException(nameof(parameter));

            return new ValueData(GetValueType(value), value, parameter);
        }

        /// <summary>
        /// Maps the stored value's class to how the editor presents it. Null means a literal value
        /// with no variable, formula, path or role behind it.
        /// </summary>
        private static ValueTypes GetValueType(ParameterValue value)
        {
            if (value is null)
                return ValueTypes.Value;

            if (value is ParameterVariableValue)
                return ValueTypes.Variable;

            if (value is ParameterExpressionValue)
                return ValueTypes.Formula;

            if (value is ParameterReferencePathValue)
                return ValueTypes.ObjectParameter;

            if (value is ParameterSetValue)
                return ValueTypes.SetOfRoles;

            // A new ParameterValue subclass must be added here, or reading its ValueData throws.
            throw new InvalidOperationException("Invalid parameter value type");
        }

        /// <summary>
        /// Устанавливает параметр объекта.
        /// </summary>
        /// <param name="referenceObject">Объект.</param>
        /// <param name="parameter">Параметр шаблона.</param>
        /// <param name="value">Устанавливаемое значение. Если оно не является <see cref="ParameterValue"/>, то значение параметра процесса удаляется.</param>
        /// <param name="type">Тип параметра. Если <paramref name="value"/> не задано, возвращается значение по умолчанию этого типа.</param>
        /// <returns>Значение по умолчанию параметра, если <paramref name="value"/> является <see cref="ParameterValue"/>; иначе <paramref name="value"/> или значение по умолчанию.</returns>
        public static object SetValue(ReferenceObject referenceObject, ProcessParameterInfo parameter, object value = null, Type type = null)
        {
            // Taken before any change so the default can be returned once the stored value
            // replaces the literal one.
            var methodologyParameter = referenceObject.Class.OneToOneParameters.Find(parameter.Guid);
            var variablesParameters = Find<ISupportVariableParameters>(referenceObject);

            // A ParameterValue is stored as a link, and the literal slot gets the methodology
            // default, so the object never keeps both.
            if (value is ParameterValue parameterValue)
            {
                variablesParameters.SetParameterValue(referenceObject, parameter, parameterValue);

                return methodologyParameter.DefaultValue;
            }

            // Any other value, null included, drops a stored link so the literal value takes over.
            variablesParameters.RemoveParameterValue(referenceObject, parameter);

            // Null with a type gives that type's default, for example 0 for int. Null without a
            // type falls back to the methodology parameter's type default.
            if (value is null && type is not null)
                return TypesHelper.GetDefaultValue(type);

            return value ?? methodologyParameter.Type.DefaultValue;
        }

        /// <summary>
        /// Same as SetValue, but for link parameters. When a ParameterValue is stored, the link
        /// itself is cleared with null. A value that is not a ReferenceObject also comes back as
        /// null.
        /// </summary>
        public static object SetLinkValue(ReferenceObject referenceObject, ProcessParameterInfo parameter, object value)
        {
            var variablesParameters = Find<ISupportVariableParameters>(referenceObject);

            if (value is ParameterValue parameterValue)
            {
                variablesParameters.SetParameterValue(referenceObject, parameter, parameterValue);

                return null;
            }

            variablesParameters.RemoveParameterValue(referenceObject, parameter);

            return value as ReferenceObject;
        }

        /// <summary>
        /// Добавляет параметр процесса к заданному объекту.
        /// </summary>
        /// <param name="referenceObject">Объект.</param>
        /// <param name="parameter">Параметр.</param>
        /// <param name="value">Устанавливаемое значение типа <see cref="ParameterValue"/>.</param>
        /// <returns>Возвращает отредактированную коллекцию переменных объекта.</returns>
        /// <exception cref="InvalidCastException">Параметр <paramref name="value"/> не имеет типа <see cref="ParameterValue"/>.</exception>
        public static ParameterValueCollection AddValue(ReferenceObject referenceObject, ProcessParameterInfo parameter, object value)
        {
            // The cast throws for anything that is not a ParameterValue, including null, so
            // callers must pass one.
            return Find<ISupportVariableParameters>(referenceObject).SetParameterValue(referenceObject, parameter, (ParameterValue)value);
        }

        /// <summary>
        /// Возвращает значение параметра процесса объекта.
        /// </summary>
        /// <param name="referenceObject">Объект, возвращаемые значения которого необходимо получить.</param>
        /// <param name="parameterGuid">Идентификатор параметра.</param>
        /// <returns><see cref="ParameterValue"/> параметра.</returns>
        public static ParameterValue GetParameterValue(ReferenceObject referenceObject, Guid parameterGuid)
        {
            // Unlike the methods above, this tolerates an object with no variable-parameter holder
            // above it and returns null.
            var variablesParameters = Find<ISupportVariableParameters>(referenceObject);
            if (variablesParameters is null)
                return null;

            var values = variablesParameters.GetParameterValue(referenceObject, parameterGuid);
            if (values is null)
                return null;

            // Only the first stored value is returned; any further ones are ignored.
            return values.FirstOrDefault();
        }

        /// <summary>
        /// Возвращает ближайшую процедуру вверх по дереву объектов, начиная с <paramref name="referenceObject"/>.
        /// </summary>
        /// <param name="referenceObject">Объект.</param>
        /// <returns>Процедура <see cref="ProcedureReferenceObject">Procedure</see> при первом вхождении.</returns>
        public static ProcedureReferenceObject FindProcedure(ReferenceObject referenceObject)
        {
            return Find<ProcedureReferenceObject>(referenceObject);
        }

        /// <summary>
        /// Возвращает ближайшее состояние вверх по дереву объектов, начиная с <paramref name="referenceObject"/>.
        /// </summary>
        /// <param name="referenceObject">Объект.</param>
        /// <returns>Состояние <see cref="StateObject">State</see> при первом вхождении.</returns>
        public static StateObject FindState(ReferenceObject referenceObject)
        {
            return Find<StateObject>(referenceObject);
        }

        /// <summary>
        /// Возвращает переменные родительских процедур для <paramref name="procedure"/>.
        /// </summary>
        /// <param name="procedure">Процедура, для которой необходимо получить переменные родительских процедур.</param>
        /// <returns>Переменные родительских процедур для <paramref name="procedure"/>.</returns>
        /// <exception cref="ArgumentNullException">Параметр <paramref name="procedure"/> содержит значение <see langword="null"/>.</exception>
        /// <remarks>
        /// Переменные родительских процедур, имеющие то же имя, что и в <paramref name="procedure"/> переменные, в результирующую выборку не включаются.
        /// </remarks>
        public static ProcessVariable[] GetParentVariables(ProcedureReferenceObject procedure)
        {
            if (procedure is null)
                throw new ArgumentNullException(nameof(procedure));

            // The filter is built once and reused each round. Only the term's value changes
            // between rounds, and the using disposes it when the method exits.
            var proceduresGroup = procedure.Reference.ParameterGroup;
            using var parentProceduresFilter = new Filter(proceduresGroup);

            var path = new ReferencePath(proceduresGroup);

            // Соответствующее связи: ROOT.$ProcedureStates.$ProcessInitiations.$Procedure
            var procedureStatesGroup = proceduresGroup.OneToManyTables
                .Find(ProcedureReferenceObject.RelationKeys.ProcedureStates);
            path.AddGroup(procedureStatesGroup);

            var parentProceduresRelation = procedureStatesGroup
                .OneToOneLinks
                .Find(ProcessInitiationObject.Relations.Procedure);
            path.AddGroup(parentProceduresRelation);
            // И $ReferenceInfo$ReferenceObjectID из SlaveGroup этой связи
            path.AddParameter(parentProceduresRelation.SlaveGroup.OneToOneParameters.Find(SystemParameterType.ObjectId));

            var parentProceduresFilterTerm = new ReferenceObjectTerm(proceduresGroup)
            {
                // ROOT.типПроцедуры.$ProcedureStates.$ProcessInitiations.$Procedure.$ReferenceInfo$ReferenceObjectID 
                // ОДИН_ИЗ(id текущих процедур)
                Path = path,
                Operator = ComparisonOperator.IsOneOf
            };
            parentProceduresFilter.Terms.Add(parentProceduresFilterTerm);

            // Breadth-first climb: each round finds procedures started from the previous round's
            // procedures, beginning with this one.
            var parentProceduresIds = new Guid[] { procedure.Guid };
            var parentProcedures = new HashSet<ProcedureReferenceObject>();

            do
            {
                parentProceduresFilterTerm.Value = parentProceduresIds;

                var foundedParents = procedure.Reference
                    .Find(parentProceduresFilter)
                    .OfType<ProcedureReferenceObject>();

                // Stops when a round brings nothing new. This ends the loop on cycles in the
                // initiation links, and on an empty result, because All is true for an empty
                // sequence.
                if (foundedParents.All(o => parentProcedures.Contains(o)))
                    break;

                // The whole round is added even when only some of it is new, so already known
                // procedures are searched again next round. The result is unchanged, since the set
                // removes duplicates.
                parentProcedures.AddRange(foundedParents);
                parentProceduresIds = foundedParents.Select(p => p.Guid).ToArray();
            }
            while (parentProceduresIds is not null && parentProceduresIds.Length > 0);

            if (parentProcedures.Count == 0)
                return [];

            // Variables declared in this procedure hide same-named parent variables. Variables
            // with the same name in two different parents are both kept.
            var mainVariables = procedure.Variables;
            return parentProcedures
                .SelectMany(p => p.Variables.Where(v => !mainVariables.Any(mv => mv.Name == v.Name)).OfType<ProcessVariable>())
                .ToArray();
        }

        /// <summary>
        /// Climbs MasterObject links from the object itself. Returns null when no ancestor is a T.
        /// </summary>
        private static T Find<T>(ReferenceObject referenceObject) where T : class
        {
            while (referenceObject is not null && referenceObject is not T)
                referenceObject = referenceObject.MasterObject;

            return referenceObject as T;
        }
    }
}
