/*
 * Extends the process variable accessor so macro code can create, remove and clear variables, not
 * only change existing ones. Instances come only from the internal CreateInstance factory, since
 * the constructor is private. Its indexer hides the base one: reads look the name up in the
 * collection alone, and assigning to an unknown name adds a new variable instead of being ignored.
 * The Russian-named methods only forward to the English ones, so any change in behaviour belongs
 * in the English versions.
 */
using System;

using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Variables;

namespace SelroLia.DOCs.Model.Macros.ObjectModel.Processes
{
    public class ChangeableProcessVariableAccessor : ProcessVariableAccessor
    {
        private ChangeableProcessVariableAccessor(ProcessVariableCollection variables, EventContext context)
            : base(variables, context)
        {
        }

        internal static ChangeableProcessVariableAccessor CreateInstance(ProcessVariableCollection variables, EventContext context)
        {
            return new ChangeableProcessVariableAccessor(variables, context);
        }

        /// <summary>
        /// Because this indexer is declared new, code holding the object through a
        /// ProcessVariableAccessor reference reaches the base indexer, which drops assignments to
        /// unknown names.
        /// </summary>
        public new dynamic this[string variableName]
        {
            get
            {
                ProcessVariable variable = VariableHelper.FindVariable(Variables, variableName);

                return variable?.GetProxyValue(Context, CurrentLanguage);
            }
            set
            {
                var variable = VariableHelper.FindVariable(Variables, variableName);

                if (variable == null)
                {
                    // The new variable's type is taken from the assigned value at runtime, so
                    // assigning null passes a null type to AddVariable.
                    Add(variableName, value?.GetType(), value);
                }
                else
                {
                    // The incoming value is converted by GetRealValue before it is stored, the
                    // reverse of the getter handing out GetProxyValue.
                    variable.Value = variable.GetRealValue(Context, value);
                }
            }
        }

        [Info(Language.EN)]
        public void Add(string variableName, Type type, object value = null)
        {
            VariableHelper.AddVariable(Variables, Context, variableName, type, value);
        }

        [Info(Language.EN)]
        public void Add(string variableName, object value)
        {
            Add(variableName, value?.GetType(), value);
        }

        [Info(Language.EN)]
        public void Remove(string variableName)
        {
            VariableHelper.RemoveVariable(Variables, variableName);
        }

        [Info(Language.EN)]
        public void Clear()
        {
            Variables.Clear();
        }

        [Info(Language.RU, Key = "Add")]
        public void Добавить(string имяПеременной, Type тип, object значение = null)
        {
            Add(имяПеременной, тип, значение);
        }

        [Info(Language.RU, Key = "Add")]
        public void Добавить(string имяПеременной, object значение)
        {
            Add(имяПеременной, значение);
        }

        [Info(Language.RU, Key = "Remove")]
        public void Удалить(string имяПеременной)
        {
            Remove(имяПеременной);
        }

        [Info(Language.RU, Key = "Clear")]
        public void Очистить()
        {
            Clear();
        }
    }
}
