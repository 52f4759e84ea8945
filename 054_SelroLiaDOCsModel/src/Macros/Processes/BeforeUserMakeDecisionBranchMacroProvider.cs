/*
 * Gives macros that run before a user picks a decision branch the acting user and a comment, read
 * from BeforeExitUserStateContextData, under English and Russian names. The class carries an
 * UnregisterProperty attribute naming "Solutions".
 */
using System;

using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Macros.Processes
{
    [SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types.UnregisterProperty("Solutions")]
    public abstract class BeforeUserMakeDecisionBranchMacroProvider : StateMacroProvider
    {
        /// <summary>
        /// Shared by Executor and Исполнитель: both pass this field by reference to GetOrAddObj,
        /// each with a factory for its own accessor type.
        /// </summary>
        private ObjectAccessor _executor;

        protected BeforeUserMakeDecisionBranchMacroProvider(EventContext context)
            : base(context)
        {

        }

        public BeforeExitUserStateContextData Data => GetData<BeforeExitUserStateContextData>();
        private T CreateExecutor<T>(Func<User, MacroContext, T> createAccessor)
            where T : UserObjectAccessor => Data.CreateProxyExecutor(createAccessor, Context);

        [Info(Language.EN)]
        public UserRefObj Executor => GetOrAddObj(ref _executor, () => CreateExecutor(UserRefObj.CreateInstance));

        /// <summary>
        /// Comment writes straight through to Data.Comment, and Комментарий forwards to Comment, so
        /// both names read and change the same stored value.
        /// </summary>
        [Info(Language.EN)]
        public string Comment { get => Data.Comment; set => Data.Comment = value; }

        [Info(Language.RU, Key = "Executor")]
        public Пользователь Исполнитель => GetOrAddObj(ref _executor, () => CreateExecutor(Пользователь.CreateInstance));

        [Info(Language.RU, Key = "Comment")]
        public string Комментарий { get => Comment; set => Comment = value; }
    }
}
