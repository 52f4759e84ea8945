/*
 * Exposes an operation's parameters to macros as untyped properties and lets macros create steps
 * and equipment through the operation's ITechnologicalOperationParametersProvider. Each property
 * reads the provider on every get. On set, it calls OnChanging and then assigns through a dynamic
 * cast. The creation helpers only adapt their arguments, unwrapping a step accessor to its
 * provider or casting an equipment accessor to a reference object, and return whatever the
 * provider creates.
 */
using SelroLia.DOCs.Model.Badges2;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Technology;
using SelroLia.DOCs.Model.References.Equipments;
using System;
using TP = SelroLia.DOCs.Model.Technology;
using SelroLia.DOCs.Model.Technology.SystemContainers;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.Model.Technology;
using SelroLia.Model.Technology.References;
using SelroLia.DOCs.Model.FileSystem;
using MacroException = SelroLia.DOCs.Model.Macros.MacroException;
using SelroLia.Model.Technology.References.ParametersProvider;
using SelroLia.Technologies;
using SelroLia.Technologies.ParameterSources;
using SelroLia.Technologies.ParameterValues;

namespace SelroLia.Model.Technology.Macros.ObjectModel
{
    public abstract class TechnologicalOperationAccessor : TechnologicalObjectAccessor<ITechnologicalOperationParametersProvider>
    {
        protected TechnologicalOperationAccessor(ObjectAccessor source) : base(source)
        {
        }

        protected TechnologicalOperationAccessor(ITechnologicalOperationParametersProvider @object, MacroContext context) : base(@object, context)
        {
        }

        protected ITechnologicalStepParametersProvider CreateStep(TechnologicalStepAccessor prototype = null)
        {
            // A null prototype is passed on as null; otherwise the call receives the provider
            // behind the prototype, not the accessor itself.
            return ParametersProvider.CreateStep(prototype == null ? null : prototype.ParametersProvider);
        }

        protected ITechnologicalEquipmentParametersProvider CreateEquipment(string searchFilter)
        {
            // This overload takes the filter as text; CreateEquipmentObject offers the same
            // creation for a Filter object or for an existing equipment accessor.
            return ParametersProvider.CreateEquipment(searchFilter);
        }

        internal ITechnologicalEquipmentParametersProvider CreateEquipmentObject(Filter searchFilter)
        {
            return ParametersProvider.CreateEquipment(searchFilter);
        }

        internal ITechnologicalEquipmentParametersProvider CreateEquipmentObject(ObjectAccessor stoEquipment)
        {
            // Uses the same ObjectAccessor-to-ReferenceObject cast that ParametersProvider in the
            // base class relies on.
            return ParametersProvider.CreateEquipment((ReferenceObject)stoEquipment);
        }

        [Info(Language.RU)]
        public object Номер
        {
            get { return ParametersProvider.Order; }
            // As with every setter here, OnChanging runs first, so it has fired even if converting
            // value to Order's type throws at run time.
            set { OnChanging(); ParametersProvider.Order = (dynamic)value; }
        }

        [Info(Language.RU)]
        public object Наименование
        {
            get { return ParametersProvider.Name; }
            set { OnChanging(); ParametersProvider.Name = (dynamic)value; }
        }

        [Info(Language.RU)]
        public object Код
        {
            get { return ParametersProvider.Code; }
            set { OnChanging(); ParametersProvider.Code = (dynamic)value; }
        }

        public object Индекс
        {
            get { return ParametersProvider.Index; }
            set { OnChanging(); ParametersProvider.Index = (dynamic)value; }
        }

        [Info(Language.RU, "Количество одновременно изготавливаемых деталей")]
        public object КОИД
        {
            get { return ParametersProvider.Koid; }
            set { OnChanging(); ParametersProvider.Koid = (dynamic)value; }
        }

        [Info(Language.RU, "Программа ЧПУ")]
        public object ПрограммаЧПУ
        {
            get { return ParametersProvider.NCProgram; }
            set { OnChanging(); ParametersProvider.NCProgram = (dynamic)value; }
        }

        [Info(Language.RU, "Подготовительно-заключительное время")]
        public object Тпз
        {
            get { return ParametersProvider.PrepTime; }
            // Getters return object, so a macro that adds Тпз and Тшт must convert each value or
            // work with them as dynamic.
            set { OnChanging(); ParametersProvider.PrepTime = (dynamic)value; }
        }

        [Info(Language.RU, "Штучное время")]
        public object Тшт
        {
            get { return ParametersProvider.PieceTime; }
            set { OnChanging(); ParametersProvider.PieceTime = (dynamic)value; }
        }

        [Info(Language.RU)]
        public object Вариант
        {
            get { return ParametersProvider.Version; }
            set { OnChanging(); ParametersProvider.Version = (dynamic)value; }
        }
    }
}
