/*
 * Handles the enter and exit events of a process state that branches on a condition. On enter it
 * raises the enter-state event, then checks whether every object attached to the active action
 * meets a condition. The condition is a filter plus an optional macro expression, taken either
 * from a FilterType parameter value or from the state's stored condition string. A match sends the
 * process down the default branch and a mismatch down the first other branch. With no attached
 * objects, the state's no-objects setting decides the result, or the state exits without a chosen
 * branch. On exit it updates local variables and comments, unregisters, raises the exit-state
 * event and, if that returns true, applies changes and follows the transitions.
 */
namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
    using System;
    using System.Linq;

    using Common.Extensions;

    using Model.References;
    using Model.References.Users;
    using Model.Macros;
    using Model.Macros.Processes;
    using Model.Parameters;
    using Model.Processes.Events.Contexts;
    using Model.Processes.Events.Contexts.Data;
    using Model.Processes.Objects;
    using Model.Processes.Variables;
    using Model.Search;
    using Model.Search.Extensions;
    using Model.Search.Processes;
    using Model.References.ActiveActions;
    using Model.References.Procedures;

    /// <summary>
    /// Обработчик событий состояния "Ветвление по условию"
    /// </summary>
    internal sealed class ConditionBranchingEventsHandler : ProcessSystemEventHandlerProviderItem
    {
        /// <summary>
        /// Handler names passed to Register so each delegate can be identified; the exit name is
        /// used the same way.
        /// </summary>
        private const string _enterEventHandlerName = "\"Condition branching\" state \"Enter\" event handler";
        private const string _exitEventHandlerName = "\"Condition branching\" state \"Exit\" event handler";

        /// <summary>
        /// Регистрация обработчиков системных событий
        /// </summary>
        protected override void RegisterDelegates()
        {
            // Binds Enter and Exit to the condition-branching state type only.
            Register<EventContext, StateContextData>(Enter, _enterEventHandlerName, StateTypes.Keys.ConditionBranching);
            Register<EventContext, ExitStateContextData>(Exit, _exitEventHandlerName, StateTypes.Keys.ConditionBranching);
        }

        /// <summary>
        /// Обработчик входящего системного события "Enter" состояния "Ветвление по условию"
        /// </summary>
        public void Enter(EventContext context, StateContextData data)
        {
            // Paired with the Unregister call in Exit.
            Register();
            // When the enter-state event returns false, the state is left as is: nothing is
            // evaluated and no transition is taken.
            if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.EnterStateEvent, context))
            {
                return;
            }
            ConditionBranchingObject state = (ConditionBranchingObject)data.State;
            ActiveActionData activeActionData = data.ActiveAction.GetData();
            // Starts as true, so when objects exist but neither a filter nor an expression is
            // found, the default branch is taken.
            bool isMatch = true;
            var objects = activeActionData.GetReferenceObjects();
            if (objects.Length > 0)
            {
                bool isVariable = false;
                string conditionString = null;
                FilterType variable = null;
                // A parameter value for the condition overrides the stored string. The `as` cast
                // gives null for any other type, and then no filter or expression is set.
                if (context.ExistParameterValue(state, ConditionBranchingObject.Fields.ConditionString))
                {
                    isVariable = true;
                    variable = context.GetParameterValue(state, ConditionBranchingObject.Fields.ConditionString) as FilterType;
                }
                else
                {
                    conditionString = state.ConditionString.Value;
                }
                Filter filter = null;
                ProcessMacroExpression expression = null;
                if (isVariable)
                {
                    if (variable != null)
                    {
                        filter = variable.Filter;
                        if (!string.IsNullOrEmpty(variable.Expression))
                        {
                            // The expression text is compiled with the condition-branching macro
                            // provider, the same provider used for expressions found inside filter
                            // terms.
                            expression = ProcessMacroExpressionCreator.GetProcessMacroExpression(variable.Expression, typeof(ConditionBranchingObjectMacroProvider), true, false);
                        }
                    }
                }
                else
                {
                    // The stored string is read by the filter deserializer here and parsed again
                    // as XML in CheckExpression to find its expression attribute.
                    filter = ProcessFilter.Deserialize(conditionString, context.Connection);
                }
                if (filter != null)
                {
                    // CheckFilter disposes the filter and clears this reference through ref, even
                    // when it throws.
                    CheckFilter(ref isMatch, ref filter, objects, context, data);
                }
                // The expression is checked only if every object passed the filter. For a stored
                // string, the expression is read inside CheckExpression.
                if (isMatch)
                {
                    CheckExpression(ref isMatch, isVariable, conditionString, expression, objects, data);
                }
            }
            else
            {
                //Значение пустой коллекции для элементов ветвления
                if (state.NoObjectsAction.Value == (int)ConditionBranchingNoObjectsAction.YesBranch)
                {
                    isMatch = true;
                }
                else if (state.NoObjectsAction.Value == (int)ConditionBranchingNoObjectsAction.NoBranch)
                {
                    isMatch = false;
                }
                else
                {
                    // Any other setting exits through the overload that takes no transition list,
                    // so no branch is chosen here.
                    state.Exit(data.ActiveAction);
                    return;
                }
            }
            // Example: with branches A (the default) and B, a match gives A and a mismatch gives
            // B. If A is the only branch, a mismatch finds no other branch and yields Guid.Empty.
            Guid transitionGuid = state.DefaultBranch.Value;
            if (!isMatch)
            {
                var branch = state.StateBranches.FirstOrDefault(b => b.Guid != transitionGuid);
                transitionGuid = branch?.Guid ?? Guid.Empty;
            }
            // An empty GUID becomes a null list rather than a one-element array holding
            // Guid.Empty.
            Guid[] transitionGuids = transitionGuid == Guid.Empty ? null : new[] { transitionGuid };
            state.Exit(data.ActiveAction, transitionGuids);
        }

        /// <summary>
        /// Gives the filter copies of the process variables, resolves the values of its terms,
        /// validates it and then requires every object to match. The first mismatch sets isMatch to
        /// false and stops the loop.
        /// </summary>
        private static void CheckFilter(ref bool isMatch, ref Filter filter, ReferenceObject[] objects, EventContext context, StateContextData data)
        {
            try
            {
                // The filter's own variable list is replaced with clones of the current process
                // variables before terms are resolved.
                filter.Variables.Clear();
                foreach (ProcessVariable variable in data.Variables)
                {
                    filter.Variables.Add(variable.Clone());
                }
                VariableTerm[] variableTerms = filter.GetTerms<VariableTerm>().ToArray();
                // Union drops variable terms that were already listed, so each term is resolved
                // once.
                Term[] terms = filter.GetTerms<ReferenceObjectTerm>().OfType<Term>().Union(variableTerms).ToArray();
                foreach (Term term in terms)
                {
                    if (term.Value is ProcessVariable variable)
                    {
                        // Starts false whenever objects exist. A process-variable term must then
                        // be resolved below, or the filter is rejected.
                        bool isUpdated = objects.Length == 0;

                        if (term is ReferenceObjectTerm referenceObjectTerm)
                        {
                            UpdateReferenceObjectTerm(variable, referenceObjectTerm, objects, ref isUpdated);
                        }
                        else if (term is VariableTerm)
                        {
                            // A variable term takes the user variable with the same name, which
                            // counts as resolved even if that lookup finds nothing.
                            term.Value = data.UserVariables.Find(variable.Name);
                            isUpdated = true;
                        }

                        if (!isUpdated)
                        {
                            // The exception leaves Enter after the finally block has disposed the
                            // filter.
                            throw new InvalidOperationException("Filter is not updated");
                        }
                    }
                    else if (term.Value is ProcessMacroExpression expression)
                    {
                        expression.ProviderType = typeof(ConditionBranchingObjectMacroProvider);
                        // A macro expression in a term is evaluated in the event context and
                        // replaced by its result.
                        term.Value = expression.Calculate(context);
                    }
                    // A term holding the author role placeholder is replaced by the owner of the
                    // process.
                    if (term.Value is UserReferenceObject value && value.Guid == WorkflowRole.Author)
                    {
                        term.Value = data.Process.GetOwner();
                    }
                }
                foreach (VariableTerm variableTerm in variableTerms)
                {
                    // Points each variable term at the user variable with the same name, after the
                    // term values have been resolved.
                    variableTerm.Variable = data.UserVariables.Find(variableTerm.Variable.Name);
                }
                filter.Validate(context);
                // All objects must match. One failure is enough to take the non-default branch.
                foreach (var referenceObject in objects)
                {
                    if (!filter.Match(referenceObject, context))
                    {
                        isMatch = false;
                        break;
                    }
                }
            }
            finally
            {
                // Runs on success and on exceptions alike, and sets the caller's filter reference
                // to null.
                filter.Dispose();
                filter = null;
            }
        }

        /// <summary>
        /// Uses the first object whose value at the term path is a parameter, or a collection whose
        /// first item is a parameter. The variable's value is converted to that parameter's type,
        /// and the object search stops once isUpdated is set.
        /// </summary>
        private static void UpdateReferenceObjectTerm(ProcessVariable variable, ReferenceObjectTerm term, ReferenceObject[] objects, ref bool isUpdated)
        {
            foreach (var referenceObject in objects)
            {
                var value = referenceObject.GetObjectValue(term.Path, false);
                // Objects whose value at the path is none of these three kinds are skipped.
                if (value.IsCollection || value.IsObject || value.IsParameter)
                {
                    if (value.IsParameter)
                    {
                        var type = ((ParameterObjectValue)value).Parameter.ParameterInfo.Type.LanguageType;
                        if (variable.CanConvertTo(type))
                        {
                            term.Value = variable.ConvertTo(variable.Value, type);
                        }
                        else
                        {
                            // Throws when the variable cannot be converted to the parameter's
                            // type, instead of moving on to the next object.
                            throw new InvalidOperationException();
                        }
                    }
                    else if (value.IsCollection)
                    {
                        // Only the first item of a collection decides the target type.
                        value = ((ListObjectValueCollection)value).FirstOrDefault();
                        if (value == null || !value.IsParameter)
                        {
                            // An empty collection, or one whose first item is not a parameter,
                            // passes the check on to the next object.
                            continue;
                        }
                        var type = ((ParameterObjectValue)value).Parameter.ParameterInfo.Type.LanguageType;
                        if (variable.CanConvertTo(type))
                        {
                            term.Value = variable.ConvertTo(variable.Value, type);
                        }
                        else
                        {
                            throw new InvalidOperationException();
                        }
                    }
                    else
                    {
                        // A plain object value at the path is not supported and throws.
                        throw new NotSupportedException("value");
                    }
                    isUpdated = true;
                    break;
                }
            }
        }

        /// <summary>
        /// For a stored string, reads the expression from an attribute on the root XML element.
        /// Each object is then evaluated in its own ConditionBranchingContext. Only a boolean true
        /// lets the loop continue; any other result or an exception sets isMatch to false. Example:
        /// with three objects where the second returns the string "yes", isMatch becomes false and
        /// the third is never evaluated.
        /// </summary>
        private static void CheckExpression(ref bool isMatch, bool isVariable, string conditionString, ProcessMacroExpression expression, ReferenceObject[] objects, StateContextData data)
        {
            if (!isVariable)
            {
                System.Xml.XmlDocument filterDocument = new System.Xml.XmlDocument();
                // LoadXml throws on text that is not well-formed, and this is not caught here.
                filterDocument.LoadXml(conditionString);
                if (filterDocument.DocumentElement.HasAttribute(ConditionFilterKeys.Expression) && !string.IsNullOrEmpty(filterDocument.DocumentElement.Attributes[ConditionFilterKeys.Expression].Value))
                {
                    expression = ProcessMacroExpressionCreator.GetProcessMacroExpression(filterDocument.DocumentElement.Attributes[ConditionFilterKeys.Expression].Value, typeof(ConditionBranchingObjectMacroProvider), true, false);
                }
            }
            // An absent or empty expression leaves isMatch unchanged.
            if (expression == null)
            {
                return;
            }
            foreach (var referenceObject in objects)
            {
                ConditionBranchingContext context = new ConditionBranchingContext(referenceObject, data);
                try
                {
                    object result = expression.Calculate(context);
                    if (result is bool && (bool)result)
                    {
                        continue;
                    }
                    isMatch = false;
                }
                catch
                {
                    isMatch = false;
                }

                // Reached only after a mismatch, because a true result skips it with continue.
                break;
            }
        }

        /// <summary>
        /// Обработчик входящего системного события "Exit" состояния "Ветвление по условию"
        /// </summary>
        public void Exit(EventContext context, ExitStateContextData data)
        {
            // Variables and comments are updated and the handler unregistered before the exit
            // event. If that event returns false, changes are not applied and no transition is
            // followed.
            UpdateLocalVariables(true);
            UpdateComments(true);
            Unregister();
            if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.ExitStateEvent, context))
            {
                return;
            }
            ApplyChanges(data);
            data.ActiveAction.GoTransitions(data);
        }
    }
}
