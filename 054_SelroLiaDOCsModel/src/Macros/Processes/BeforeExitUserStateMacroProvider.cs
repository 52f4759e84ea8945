/*
 * Exposes to macros that run before a user leaves a state the acting user and the comment from the
 * event data, with English and Russian members bound to the same values. The constructor rejects
 * the context if its data is missing. The executor accessor is built through a proxy method on the
 * context data and held in one field that both language variants share.
 */
using System;

using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Macros.Processes
{
    public abstract class BeforeExitUserStateMacroProvider : StateMacroProvider
    {
        private ObjectAccessor _executor;

        protected BeforeExitUserStateMacroProvider(EventContext context)
            : base(context)
        {
            // A null Data means the context carries no usable BeforeExitUserStateContextData;
            // failing here stops every later member from dereferencing it.
            if (Data == null)
            {
                throw new InvalidOperationException("Invalid context data type");
            }
        }

        public BeforeExitUserStateContextData Data => GetData<BeforeExitUserStateContextData>();
        private T CreateExecutor<T>(Func<User, MacroContext, T> createAccessor)
            where T : UserObjectAccessor => Data.CreateProxyExecutor(createAccessor, Context);

        [Info(Language.EN)]
        public UserRefObj Executor => GetOrAddObj(ref _executor, () => CreateExecutor(UserRefObj.CreateInstance));

        [Info(Language.EN)]
        public string Comment { get => Data.Comment; set => Data.Comment = value; }

        [Info(Language.RU, Key = "Executor")]
        public Пользователь Исполнитель => GetOrAddObj(ref _executor, () => CreateExecutor(Пользователь.CreateInstance));

        [Info(Language.RU, Key = "Comment")]
        public string Комментарий { get => Comment; set => Comment = value; }
    }
}
