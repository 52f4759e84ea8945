using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Managers
{
    /// <summary>
    /// ѕредоставл€ет методы дл€ работы с доступными переменными, которые будут возвращены пользователю через методы свойств 'Parameters' и 'VariablesToReturn' утилиты Z_RunUsingFlowchart.
    /// </summary>
    public sealed class EmbedVariableManager
    {
        /// <summary>
        /// Created lazily by Instance with no locking, so concurrent first reads can each build a
        /// separate registry and only the last assignment is kept.
        /// </summary>
        private static EmbedVariableManager _instance;

        /// <summary>
        /// »нициализирует экземпл€р класса SelroLia.DOCs.Model.Macros.Flowchart.Managers.EmbedVariableManager.
        /// </summary>
        public EmbedVariableManager()
        {
            Initialize();
        }

        /// <summary>
        /// »нициализирует доступные дл€ возврата переменные заранее заготовленными значени€ми.
        /// </summary>
        private void Initialize()
        {
            _variables.AddRange(ContextVariables.Variables);
        }

        /// <summary>
        /// Only the shared registry calls this, so the reporting variables exist on the shared registry but
        /// not on instances built with the public constructor.
        /// </summary>
        private void InitializeReporting()
        {
            // AddRange skips the duplicate-by-Value check that AddVariable applies, so entries
            // sharing a Value with the context set are kept twice.
            _variables.AddRange(DOCs.Model.References.Reporting.ReportMacro.Flowchart.Classes.ContextVariables.Variables);
        }

        /// <summary>
        /// ¬озвращает экземпл€р класса SelroLia.DOCs.Model.Macros.Flowchart.Managers.EmbedVariableManager, который будет хранить все доступные переменные, которые могут быть возвращены через параметры утилиты Z_RunUsingFlowchart.
        /// </summary>
        public static EmbedVariableManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new EmbedVariableManager();
                    // Runs after the constructor, so the context variables always come first and
                    // GetVariable returns a context entry when both share a Value.
                    _instance.InitializeReporting();
                }
                return _instance;
            }
        }

        /// <summary>
        /// ¬озвращает список всех доступных переменных.
        /// </summary>
        public ReadOnlyCollection<ContextVariableInfo> Variables
        {
            get
            {
                // The wrapper is live: later Add, Remove or Clear calls show through it, and
                // enumerating it while the list changes throws.
                return _variables.AsReadOnly();
            }
        }

        /// <summary>
        /// ƒобавл€ет указанную переменную в список доступных.
        /// </summary>
        /// <param name="variable"> добавл€емый экземпл€р SelroLia.DOCs.Model.Macros.Flowchart.Classes.ContextVariableInfo.</param>
        /// <returns> "истина" - если указанную переменную удалось добавить или "ложь" - если указанную переменную не удалось добавить.</returns>
        public bool AddVariable(ContextVariableInfo variable)
        {
            if (variable == null)
            {
                throw new ArgumentNullException("variable");
            }
            // Uniqueness is judged by Value alone, so a variable with a new name but an existing
            // Value is rejected with false.
            if (_variables.Any(v => v.Value == variable.Value))
            {
                return false;
            }  
            _variables.Add(variable);
            return true;
        }

        /// <summary>
        /// ƒобавл€ет указанную коллекцию переменных в список доступных.
        /// </summary>
        /// <param name="variables">коллекци€ добавл€емых переменных.</param>
        public void AddVariables(IEnumerable<ContextVariableInfo> variables)
        {
            if (variables == null)
            {
                throw new ArgumentNullException("variables");
            }
            foreach (ContextVariableInfo variable in variables)
            {
                // The bool result is dropped, so rejected duplicates are skipped silently and the
                // caller cannot tell how many were added.
                AddVariable(variable);
            }
        }

        /// <summary>
        /// ”дал€ет из списка доступных указанную переменную.
        /// </summary>
        /// <param name="variable">удал€емый экземпл€р класса SelroLia.DOCs.Model.Macros.Flowchart.Classes.ContextVariableInfo.</param>
        /// <returns>"истина" - если указанную переменную удалось удалить или "ложь" - если указанную переменную не удалось удалить.</returns>
        public bool RemoveVariable(ContextVariableInfo variable)
        {
            if (variable == null)
            {
                throw new ArgumentNullException("variable");
            }
            // Remove uses the element's Equals, so it succeeds only for an equal instance, such as
            // one obtained from Variables or GetVariable.
            return _variables.Remove(variable);
        }

        /// <summary>
        /// ”дал€ет из списка доступных указанную коллекцию переменную.
        /// </summary>
        /// <param name="variables">коллекци€ удал€емых переменных.</param>
        public void RemoveVariables(IEnumerable<ContextVariableInfo> variables)
        {
            if (variables == null)
            {
                throw new ArgumentNullException("variables");
            }
            foreach (ContextVariableInfo variable in variables)
            {
                RemoveVariable(variable);
            }
        }

        /// <summary>
        /// ¬озвращает переменную из списка доступных по указанному имени.
        /// </summary>
        /// <param name="variableName"> им€ переменной.</param>
        /// <returns>найденна€ переменна€.</returns>
        public ContextVariableInfo GetVariableByName(string variableName)
        {
            // Returns null when no name matches; with duplicate names the earliest added wins.
            return _variables.FirstOrDefault(i => i.VariableName == variableName);
        }

        /// <summary>
        /// ¬озвращает переменную из списка доступных, с которой св€зано указанное системное значение.
        /// </summary>
        /// <param name="variableValue"> значение переменной.</param>
        /// <returns>найденна€ переменна€.</returns>
        public ContextVariableInfo GetVariable(string variableValue)
        {
            return _variables.FirstOrDefault(i => i.Value == variableValue);
        }

        /// <summary>
        /// ¬озвращает списко переменных указанного типа.
        /// </summary>
        /// <param name="type">тип объекта, к которому происходит св€зывание переменной.</param>
        /// <param name="canInherit">определ€ет возможность возвращени€ списка переменных, которые наследуют запрашиваемый тип.</param>
        /// <returns>экземпл€р класса System.Collections.Generic.List, который представл€ет список переменных, к которым можно получить доступ по индексу.</returns>
        public List<ContextVariableInfo> GetVariables(Type type, bool canInherit = true)
        {
            if (canInherit)
            {
                // IsSubclassOf covers base classes only, not interfaces, so asking for an
                // interface matches only variables typed exactly as that interface.
                return _variables.Where(vi => vi.Type == type || vi.Type.IsSubclassOf(type)).ToList();
            }
            else
            {
                return _variables.Where(vi => vi.Type == type).ToList();
            }
        }

        /// <summary>
        /// ¬озвращает списко переменных указанного типа.
        /// </summary>
        /// <param name="defaultType">тип объекта, к которому происходит св€зывание переменной.</param>
        /// <param name="canInherit">определ€ет возможность возвращени€ списка переменных, которые наследуют запрашиваемый тип.</param>
        /// <returns>экземпл€р класса System.Collections.Generic.List, который представл€ет список переменных, к которым можно получить доступ по индексу.</returns>
        public List<ContextVariableInfo> GetVariables(DOCs.Model.Macros.ObjectModel.Types.DefaultSupportedType defaultType, bool canInherit = true)
        {
            if (canInherit)
            {
                // Here canInherit selects matching on the DefaultType tag rather than on class
                // inheritance; the false branch compares exact classes instead.
                return _variables.Where(vi => vi.DefaultType == defaultType).ToList();
            }
            else
            {
                Type type = DOCs.Model.Macros.ObjectModel.Types.Helpers.AccessorManager.GetDefaultTypeClass(defaultType);
                return _variables.Where(vi => vi.Type == type).ToList();
            }
        }

        /// <summary>
        /// ”дал€ет все переменные из списка и восстанавливает заранее заготовленные.
        /// </summary>
        public void Clear()
        {
            // Clear followed by Initialize restores the context variables; on the shared
            // registry the reporting variables are restored as well.
            _variables.Clear();
            Initialize();
            if (ReferenceEquals(this, _instance))
            {
                InitializeReporting();
            }
        }

        private List<ContextVariableInfo> _variables = new List<ContextVariableInfo>();
    }
}
