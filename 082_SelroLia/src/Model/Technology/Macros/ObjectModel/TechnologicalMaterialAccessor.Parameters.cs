/*
 * Exposes a material's parameters to macros as untyped properties, each reading and writing the
 * matching member of the ITechnologicalMaterialParametersProvider that the base class recovers
 * from this accessor. Nothing is cached here. Every get reads the provider afresh. Every set first
 * calls OnChanging and then assigns through a dynamic cast, so the conversion from object to the
 * provider member's type is chosen at run time.
 */
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Badges2;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.EnumeratorInfo;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Technology;
using SelroLia.DOCs.Model.Technology.SystemContainers;
using SelroLia.Model.Technology.References.ParametersProvider;
using TP = SelroLia.DOCs.Model.Technology;

namespace SelroLia.Model.Technology.Macros.ObjectModel
{
    public abstract class TechnologicalMaterialAccessor : TechnologicalObjectAccessor<ITechnologicalMaterialParametersProvider>
    {
        protected TechnologicalMaterialAccessor(ObjectAccessor source) : base(source)
        {
        }

        /// <summary>
        /// Builds the accessor straight from a provider and macro context; the base class hands the
        /// provider on to ObjectAccessor as a reference object.
        /// </summary>
        protected TechnologicalMaterialAccessor(ITechnologicalMaterialParametersProvider @object, MacroContext context) : base(@object, context)
        {
        }

        [Info(Language.RU)]
        public object Наименование
        {
            get { return ParametersProvider.Name; }
            // OnChanging runs before the assignment, so it has already fired even when converting
            // value fails and throws at run time.
            set { OnChanging(); ParametersProvider.Name = (dynamic)value; }
        }

        [Info(Language.RU)]
        public object Стоимость
        {
            get { return ParametersProvider.CostPerPart; }
            // The (dynamic) cast leaves the conversion to run time: a value whose type converts
            // implicitly to the member's type is accepted, while an incompatible one throws a
            // RuntimeBinderException.
            set { OnChanging(); ParametersProvider.CostPerPart = (dynamic)value; }
        }

        [Info(Language.RU, "Длина заготовки")]
        public object ДлинаЗаготовки
        {
            get { return ParametersProvider.WorkpieceLenght; }
            set { OnChanging(); ParametersProvider.WorkpieceLenght = (dynamic)value; }
        }

        [Info(Language.RU, "Коэффициент использования материала")]
        public object КИМ
        {
            // The getter returns the provider's value typed as object, so a macro must convert it
            // before using it as a number.
            get { return ParametersProvider.UtilizationFactor; }
            set { OnChanging(); ParametersProvider.UtilizationFactor = (dynamic)value; }
        }

        [Info(Language.RU, "Масса заготовки")]
        public object МассаЗаготовки
        {
            get { return ParametersProvider.WorkpieceMass; }
            set { OnChanging(); ParametersProvider.WorkpieceMass = (dynamic)value; }
        }

        [Info(Language.RU, "Норма расхода")]
        public object НормаРасхода
        {
            get { return ParametersProvider.ConsumptionRate; }
            set { OnChanging(); ParametersProvider.ConsumptionRate = (dynamic)value; }
        }

        [Info(Language.RU, "Ширина заготовки")]
        public object ШиринаЗаготовки
        {
            get { return ParametersProvider.WorkpieceWidth; }
            set { OnChanging(); ParametersProvider.WorkpieceWidth = (dynamic)value; }
        }

        [Info(Language.RU, "Единицы нормирования")]
        public object ЕН
        {
            get { return ParametersProvider.UnitRationing; }
            set { OnChanging(); ParametersProvider.UnitRationing = (dynamic)value; }
        }

        [Info(Language.RU, "Количество деталей, изготавливаемых из одной заготовки")]
        public object КД
        {
            // If this accessor's object does not implement the material provider interface,
            // ParametersProvider is null, and every get and set here throws
            // NullReferenceException.
            get { return ParametersProvider.NumberOfPartsProducedFromWorkpiece; }
            set { OnChanging(); ParametersProvider.NumberOfPartsProducedFromWorkpiece = (dynamic)value; }
        }
    }
}
