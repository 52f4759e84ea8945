/*
 * Exposes the executors of an agreement state entry as an object list, in English and Russian
 * forms, after the constructor checks that the data is present.
 */
using System;

using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;

namespace SelroLia.DOCs.Model.Macros.Processes
{
    public abstract class EnterAgreementStateMacroProvider : StateMacroProvider
    {
        protected EnterAgreementStateMacroProvider(EventContext context)
            : base(context)
        {
            if (Data == null)
            {
                throw new InvalidOperationException("Invalid context data type");
            }
        }

        public EnterAgreementStateContextData Data => GetData<EnterAgreementStateContextData>();

        /// <summary>
        /// No field holds the result. Each read calls CreateProxyExecutors again and returns
        /// whatever it builds.
        /// </summary>
        [Info(Language.EN)]
        public RefObjList Executors => Data.CreateProxyExecutors(RefObjList.CreateInstance, Context);

        [Info(Language.RU, Key = "Executors")]
        public Объекты Исполнители => Data.CreateProxyExecutors(Объекты.CreateInstance, Context);
    }
}
