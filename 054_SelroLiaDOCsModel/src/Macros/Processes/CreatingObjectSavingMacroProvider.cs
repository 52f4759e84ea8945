/*
 * Gives macros that run while a new object is being saved access to that object, under an English
 * and a Russian name. The constructor rejects missing context data. Both properties build their
 * accessor from Data.CreatingObject and keep it in one shared field.
 */
using System;

using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Macros.Processes
{
    public abstract class CreatingObjectSavingMacroProvider : StateMacroProvider
    {
        private ObjectAccessor _creatingObject;

        protected CreatingObjectSavingMacroProvider(EventContext context)
            : base(context)
        {
            if (Data == null)
            {
                throw new InvalidOperationException("Invalid context data type");
            }
        }

        public CreatingObjectSavingContextData Data => GetData<CreatingObjectSavingContextData>();
        /// <summary>
        /// The object goes straight to the accessor factory together with the macro context, with
        /// no proxy method on the data in between.
        /// </summary>
        private T CreateObject<T>(Func<ReferenceObject, MacroContext, T> creator)
            => creator.Invoke(Data.CreatingObject, Context);

        [Info(Language.EN, Summary = "Creating object")]
        public RefObj CreatingObject => GetOrAddObj(ref _creatingObject, () => CreateObject(RefObj.CreateInstance));

        [Info(Language.RU, Summary = "Создаваемый объект", Key = "CreatingObject")]
        public Объект СоздаваемыйОбъект => GetOrAddObj(ref _creatingObject, () => CreateObject(Объект.CreateInstance));
    }
}
