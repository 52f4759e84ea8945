/*
 * Provider for a process transition that exposes its target state and chosen solution as object
 * accessors, each under an English and a Russian name. Data must be TransitionContextData, which
 * the constructor checks for null. Each accessor comes from a proxy method on the data and is
 * stored in its own field, which the two language variants of that property share.
 */
using System;

using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Macros.Processes
{
    public abstract class DoBranchMacroProvider : ProcessActionMacroProvider
    {
        /// <summary>
        /// Backs TargetState and ЦелевоеСостояние, while _solution backs Solution and Решение in
        /// the same way.
        /// </summary>
        private ObjectAccessor _targetState;
        private ObjectAccessor _solution;

        protected DoBranchMacroProvider(EventContext context)
            : base(context)
        {
            if (Data == null)
            {
                throw new InvalidOperationException("Invalid context data type");
            }
        }

        public TransitionContextData Data => GetData<TransitionContextData>();
        /// <summary>
        /// The two helpers differ only in which proxy they request from Data. The factory argument
        /// decides whether an English RefObj or a Russian Объект is built.
        /// </summary>
        private T CreateTargetState<T>(Func<ReferenceObject, MacroContext, T> createAccessor)
            where T : ObjectAccessor => Data.CreateProxyTargetState(createAccessor, Context);
        private T CreateSolution<T>(Func<ReferenceObject, MacroContext, T> createAccessor)
            where T : ObjectAccessor => Data.CreateProxySolution(createAccessor, Context);

        [Info(Language.EN, Summary = "Target state")]
        public RefObj TargetState => GetOrAddObj(ref _targetState, () => CreateTargetState(RefObj.CreateInstance));

        [Info(Language.EN)]
        public RefObj Solution => GetOrAddObj(ref _solution, () => CreateSolution(RefObj.CreateInstance));

        [Info(Language.RU, Summary = "Целевое состояние", Key = "TargetState")]
        public Объект ЦелевоеСостояние => GetOrAddObj(ref _targetState, () => CreateTargetState(Объект.CreateInstance));

        [Info(Language.RU, Key = "Solution")]
        public Объект Решение => GetOrAddObj(ref _solution, () => CreateSolution(Объект.CreateInstance));
    }
}
