/*
 * Serves as the base class for compiled technology formulas, giving macro code the current
 * process, operation, step or piece selection, plus computation helpers. The constructor
 * classifies ТекущийОбъект by its class type and fills the matching properties. A step also yields
 * its operation and process, and an operation yields its process. The generated Calculate method
 * sets ComputationRunner, and the computation and search members depend on it.
 */
using System;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.Model.Technology.Macros.Computations;
using SelroLia.Model.Technology.Macros.ObjectModel;
using SelroLia.Technology;

namespace SelroLia.Model.Technology.Macros
{
    [TypeInfo(NoIndexBaseClasses = true)]
    public class TechnologyMacroProvider : MacroProvider
    {
        private object[] _computationParameters;

        public TechnologyMacroProvider(MacroContext context)
            : base(context)
        {
            // With no current object, all four context properties stay null.
            if (ТекущийОбъект is null)
                return;

            ClassObjectAccessor type = ТекущийОбъект.Тип;

            // Checks go from step to operation, then process, then piece selection, and stop at
            // the first match; each check accepts either of two class families. A step fills three
            // properties through its links, while a piece selection fills only
            // ТекущийВыборЗаготовки.
            if (type.ПорожденОт(Technology2012Classes.TechnologyStepType) || type.ПорожденОт(TechnologyClasses.TechnologyStepType))
            {
                ТекущийПереход = (Переход)ТекущийОбъект;
                ТекущаяОперация = ТекущийПереход.Операция;
                ТекущийТехпроцесс = ТекущаяОперация.ТехнологическийПроцесс;
                return;
            }

            if (type.ПорожденОт(Technology2012Classes.TechnologyOperationType) || type.ПорожденОт(TechnologyClasses.OperationBaseType))
            {
                ТекущаяОперация = (Операция)ТекущийОбъект;
                ТекущийТехпроцесс = ТекущаяОперация.ТехнологическийПроцесс;
                return;
            }

            if (type.ПорожденОт(Technology2012Classes.StructuredTechnologicalProcessType) || type.ПорожденОт(TechnologyClasses.TechnologyProcessType))
            {
                ТекущийТехпроцесс = (ТехнологическийПроцесс)ТекущийОбъект;
                return;
            }

            if (type.ПорожденОт(Technology2012Classes.PieceSelection))
                ТекущийВыборЗаготовки = (ВыборЗаготовки)ТекущийОбъект;
        }

        [Info(Language.RU, "Текущий техпроцесс")]
        public ТехнологическийПроцесс ТекущийТехпроцесс { get; private set; }

        [Info(Language.RU, "Текущая операция")]
        public Операция ТекущаяОперация { get; private set; }

        [Info(Language.RU, "Текущий переход")]
        public Переход ТекущийПереход { get; private set; }

        [Info(Language.RU, "Текущий выбор заготовки")]
        public ВыборЗаготовки ТекущийВыборЗаготовки { get; private set; }

        /// <summary>
        /// The setter is public because the generated Calculate method assigns it before the
        /// formula body runs.
        /// </summary>
        public ComputationRunner ComputationRunner { get; set; }

        [Info(Language.RU, "Параметры расчёта", Key = "ComputationParameters")]
        public object[] ПараметрыРасчёта
        {
            get { return ComputationParameters; }
        }

        [Info(Language.EN, "Computation parameters")]
        public object[] ComputationParameters
        {
            // Never returns null: an unset value reads as an empty array.
            get { return _computationParameters ?? Array.Empty<object>(); }
            set { _computationParameters = value; }
        }

        [Info(Language.RU, "Создать диалог технологии", EndsWithSemicolon = true)]
        public ДиалогВводаТехнологии СоздатьДиалогТехнологии(string типТехнологическогоДиалога)
        {
            // Passes ДиалогВводаТехнологии.CreateInstance to the context as the factory for the
            // requested dialog type.
            return Context.GetUserDialog<ДиалогВводаТехнологии>(типТехнологическогоДиалога, ДиалогВводаТехнологии.CreateInstance);
        }

        [Info(Language.RU, "Выполнить расчёт")]
        public void ВыполнитьРасчет(string имяРасчета, params object[] параметры)
        {
            // With no runner this does nothing, whereas both НайтиЗаготовки overloads throw
            // InvalidOperationException.
            if (ComputationRunner != null)
                ComputationRunner.RunComputation(имяРасчета, параметры);
        }

        [Info(Language.RU, "Найти заготовки (условия)", EndsWithSemicolon = true)]
        public Объекты НайтиЗаготовки(params Условие[] условия)
        {
            if (ComputationRunner == null)
                throw new InvalidOperationException("ComputationRunner");

            return ComputationRunner.FindPieceSelections(условия);
        }

        [Info(Language.RU, "Найти заготовки (фильтр по номенклатуре, условия)", EndsWithSemicolon = true)]
        public Объекты НайтиЗаготовки(string фильтрПоНоменклатуре, params Условие[] условия)
        {
            if (ComputationRunner == null)
                throw new InvalidOperationException("ComputationRunner");

            // This filtered overload calls FindPieces, while the overload without a filter calls
            // FindPieceSelections.
            return ComputationRunner.FindPieces(фильтрПоНоменклатуре, условия);
        }
    }
}
