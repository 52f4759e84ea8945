using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.Model.Technology.References.ParametersProvider;

namespace SelroLia.Model.Technology.Macros.ObjectModel
{
    /// <summary>
    /// <!-- ::SelroLia.Model.Macros.ObjectModel.TechnologicalProcessAccessor:: -->
    /// <!-- ::RU:: -->
    /// Описывает техпроцесс
    /// <!-- ::EN:: -->
    /// Represents technological process
    /// <!-- ::DOC:: -->
    /// </summary>
    public abstract class TechnologicalProcessAccessor : TechnologicalObjectAccessor<ITechnologicalProcessParametersProvider>
    {
        /// <summary>
        ///<!-- ::SelroLia.Technology.Macros.ObjectModel.TechnologicalProcessAccessor.#ctor:: -->
        /// <!-- ::RU:: -->
        /// Создает экземпляр класса <see cref="TechnologicalProcessAccessor"/>
        /// <!-- ::EN:: -->
        /// Creates new instance of <see cref="TechnologicalProcessAccessor"/> class
        /// </summary>
        /// <param name="source"><!-- ::SelroLia.Technology.Macros.ObjectModel.TechnologicalObjectAccessor.source:: -->
        /// <!-- ::RU:: -->Ссылка на объект макроса<!-- ::EN:: -->Object macro reference
        /// <!-- ::DOC:: --></param>
        protected TechnologicalProcessAccessor(ObjectAccessor source) : base(source) { }

        /// <summary>
        ///<!-- ::SelroLia.Technology.Macros.ObjectModel.TechnologicalProcessAccessor.#ctor:: -->
        /// <!-- ::RU:: -->
        /// Создает экземпляр класса <see cref="TechnologicalProcessAccessor"/>
        /// <!-- ::EN:: -->
        /// Creates new instance of <see cref="TechnologicalProcessAccessor"/> class
        /// </summary>
        /// <param name="object"><!-- ::RU:: -->Параметры техпроцесса<!-- ::EN:: -->Technological process parameters
        /// <!-- ::DOC:: --></param>
        /// <param name="context"><!-- ::SelroLia.Model.Macros.ObjectModel.ObjectAccessor.context::-->
        /// <!-- ::RU:: -->Ссылка на объект контекста макроса<!-- ::EN:: -->Object macro context reference
        /// <!-- ::DOC:: --></param>
        protected TechnologicalProcessAccessor(ITechnologicalProcessParametersProvider @object, MacroContext context)
            : base(@object, context) { }


        /// <summary>
        /// <!-- ::SelroLia.Model.Macros.ObjectModel.TechnologicalProcessAccessor.CreateOperation:: -->
        /// <!-- ::RU:: -->
        /// Создание <see cref="TechnologicalOperationAccessor"/>
        /// <!-- ::EN:: -->
        /// Creating <see cref="TechnologicalOperationAccessor"/>
        /// <!-- ::DOC:: -->
        /// </summary>
        /// <param name="prototype">
        /// <!-- ::RU:: -->
        /// Прототип операции
        /// <!-- ::EN:: -->
        /// Prototype
        /// <!-- ::DOC:: -->
        /// </param>
        protected ITechnologicalOperationParametersProvider CreateOperation(TechnologicalOperationAccessor prototype = null)
        {
            // When no prototype is given, the null-conditional passes null to the provider, so the
            // operation is created without a copy source. When a prototype is given, only its
            // provider is handed over, not the accessor itself.
            return ParametersProvider.CreateOperation(prototype?.ParametersProvider);
        }
        /// <summary>
        /// <!-- ::SelroLia.Model.Macros.ObjectModel.TechnologicalProcessAccessor.CreateParameter:: -->
        /// <!-- ::RU:: -->
        /// Создание <see cref="TechnologicalParameterAccessor"/>
        /// <!-- ::EN:: -->
        /// Creating <see cref="TechnologicalParameterAccessor"/>
        /// <!-- ::DOC:: -->
        /// </summary>
        /// <param name="prototype">
        /// <!-- ::RU:: -->
        /// Прототип параметра
        /// <!-- ::EN:: -->
        /// Prototype
        /// <!-- ::DOC:: -->
        /// </param>
        protected ITechnologicalParameterParametersProvider CreateParameter(TechnologicalParameterAccessor prototype = null)
        {
            // As with operations, a missing prototype becomes null. Otherwise the prototype's
            // provider is the copy source.
            return ParametersProvider.CreateParameter(prototype?.ParametersProvider);
        }
        /// <summary>
        /// <!-- ::SelroLia.Model.Macros.ObjectModel.TechnologicalProcessAccessor.Наименование:: -->
        /// <!-- ::RU:: -->
        /// Название техпроцесса
        /// <!-- ::EN:: -->
        /// The name of the technology
        /// <!-- ::DOC:: -->
        /// </summary>
        /// <value>
        /// <!-- ::RU:: -->
        /// Название техпроцесса
        /// <!-- ::EN:: -->
        /// Name of technology
        /// <!-- ::DOC:: -->
        /// </value>
        [Info(Language.RU)]
        public dynamic Наименование
        {
            // The getter returns the provider's value typed as dynamic. Scripts therefore resolve
            // members on the result at run time, and no announcement is raised on read.
            get => ParametersProvider.Name;
            set
            {
                // The change is announced before the provider is written, so handlers see the old
                // value still in place.
                OnChanging();
                // Casting to string lets null through, so a script can clear the name. A number or
                // any other non-string value is not turned into text; the runtime binder throws
                // instead, after OnChanging has already fired.
                ParametersProvider.Name = (string)value;
            }
        }
        /// <summary>
        /// <!-- ::SelroLia.Model.Macros.ObjectModel.TechnologicalProcessAccessor.Обозначение:: -->
        /// <!-- ::RU:: -->
        /// Обозначение
        /// <!-- ::EN:: -->
        /// Denotation
        /// <!-- ::DOC:: -->
        /// </summary>
        /// <value>
        /// <!-- ::RU:: -->
        /// Строковое обозначение
        /// <!-- ::EN:: -->
        /// Denotation
        /// <!-- ::DOC:: -->
        /// </value>
        [Info(Language.RU)]
        public dynamic Обозначение
        {
            get => ParametersProvider.Denotation;
            set
            {
                OnChanging();
                // The same rule as for the name applies: null is accepted, a non-string throws
                // after the announcement.
                ParametersProvider.Denotation = (string)value;
            }
        }
        /// <summary>
        /// <!-- ::SelroLia.Model.Macros.ObjectModel.TechnologicalProcessAccessor.Литера:: -->
        /// <!-- ::RU:: -->
        /// Литера
        /// <!-- ::EN:: -->
        /// Letter
        /// <!-- ::DOC:: -->
        /// </summary>
        /// <value>
        /// <!-- ::RU:: -->
        /// Строковое обозначение
        /// <!-- ::EN:: -->
        /// Letter
        /// <!-- ::DOC:: -->
        /// </value>
        [Info(Language.RU)]
        public dynamic Литера
        {
            get => ParametersProvider.Letter;
            set
            {
                OnChanging();
                // The letter must also be a string or null. Other types throw after OnChanging.
                ParametersProvider.Letter = (string)value;
            }
        }
        /// <summary>
        /// <!-- ::SelroLia.Model.Macros.ObjectModel.TechnologicalProcessAccessor.КомплектСсылочнойТД:: -->
        /// <!-- ::RU:: -->
        /// Комплект ссылочной технологической документации
        /// <!-- ::EN:: -->
        /// Reference technological documentation package
        /// <!-- ::DOC:: -->
        /// </summary>
        /// <value>
        /// <!-- ::RU:: -->
        /// Строковое обозначение
        /// <!-- ::EN:: -->
        /// Package Number
        /// <!-- ::DOC:: -->
        /// </value>
        [Info(Language.RU, "Комплект ссылочной технологической документации")]
        public dynamic КомплектСсылочнойТД
        {
            get => ParametersProvider.RefPackageNum;
            set
            {
                OnChanging();
                // The reference package number is stored as text. Passing an integer throws rather
                // than converting.
                ParametersProvider.RefPackageNum = (string)value;
            }
        }
        /// <summary>
        /// <!-- ::SelroLia.Model.Macros.ObjectModel.TechnologicalProcessAccessor.КомплектТД:: -->
        /// <!-- ::RU:: -->
        /// Комплект технологической документации
        /// <!-- ::EN:: -->
        /// Technological documentation package
        /// <!-- ::DOC:: -->
        /// </summary>
        /// <value>
        /// <!-- ::RU:: -->
        /// Строковое обозначение
        /// <!-- ::EN:: -->
        /// Package Number
        /// <!-- ::DOC:: -->
        /// </value>
        [Info(Language.RU, "Комплект технологической документации")]
        public dynamic КомплектТД
        {
            get => ParametersProvider.DocPackageNum;
            set
            {
                OnChanging();
                // The package number is stored as text. Passing an integer throws rather than
                // converting.
                ParametersProvider.DocPackageNum = (string)value;
            }
        }
        /// <summary>
        /// <!-- ::SelroLia.Model.Macros.ObjectModel.TechnologicalProcessAccessor.ОбъемВЗапуске:: -->
        /// <!-- ::RU:: -->
        /// Объём в запуске
        /// <!-- ::EN:: -->
        /// Amount at launch
        /// <!-- ::DOC:: -->
        /// </summary>
        /// <value>
        /// <!-- ::RU:: -->
        /// Целое число
        /// <!-- ::EN:: -->
        /// Integer amount
        /// <!-- ::DOC:: -->
        /// </value>
        [Info(Language.RU, "Объём в запуске")]
        public dynamic ОбъемВЗапуске
        {
            // Reading returns the stored integer. Because the setter may have truncated a
            // fractional value, a read-back can differ from what the script assigned.
            get => ParametersProvider.AmountAtLaunch;
            set
            {
                // OnChanging runs before the cast. If the cast then throws, the change has already
                // been announced but the stored value stays as it was.
                OnChanging();
                // The cast from dynamic is bound at run time by the Microsoft.CSharp binder, so
                // any numeric type a script passes is converted with C# explicit-conversion rules.
                // A double is truncated toward zero (2.9 becomes 2, -2.9 becomes -2), and a value
                // outside the int range is not range-checked unless the code runs in a checked
                // context. A null or a string value throws a RuntimeBinderException.
                ParametersProvider.AmountAtLaunch = (int)value;
            }
        }
        /// <summary>
        /// <!-- ::SelroLia.Model.Macros.ObjectModel.TechnologicalProcessAccessor.Вариант:: -->
        /// <!-- ::RU:: -->
        /// Номер варианта технологического процесса
        /// <!-- ::EN:: -->
        /// Variant of technological process

        /// <!-- ::DOC:: -->
        /// </summary>
        /// <value>
        /// <!-- ::RU:: -->
        /// Строковое обозначение
        /// <!-- ::EN:: -->
        /// Variant number
        /// <!-- ::DOC:: -->
        /// </value>
        [Info(Language.RU)]
        public dynamic Вариант
        {
            get => ParametersProvider.Version;
            set
            {
                OnChanging();
                // The variant is stored as a string even though it is a number. A script must pass
                // "2", not 2, or the runtime cast throws.
                ParametersProvider.Version = (string)value;
            }
        }
        /// <summary>
        /// <!-- ::SelroLia.Model.Macros.ObjectModel.TechnologicalProcessAccessor.МассаДетали:: -->
        /// <!-- ::RU:: -->
        /// Масса детали
        /// <!-- ::EN:: -->
        /// Mass of the part

        /// <!-- ::DOC:: -->
        /// </summary>
        /// <value>
        /// <!-- ::RU:: -->
        /// Вещественное число
        /// <!-- ::EN:: -->
        /// Real number
        /// <!-- ::DOC:: -->
        /// </value>
        [Info(Language.RU, "Масса детали")]
        public dynamic МассаДетали
        {
            get => ParametersProvider.DseMass;
            set
            {
                OnChanging();
                // The runtime cast accepts an int or any other numeric value and widens or
                // converts it to double. A null or a string throws a RuntimeBinderException after
                // OnChanging has already run.
                ParametersProvider.DseMass = (double)value;
            }
        }
        /// <summary>
        /// <!-- ::SelroLia.Model.Macros.ObjectModel.TechnologicalProcessAccessor.СуммарноеТшт:: -->
        /// <!-- ::RU:: -->
        /// Суммарное штучное время
        /// <!-- ::EN:: -->
        /// Total piece time

        /// <!-- ::DOC:: -->
        /// </summary>
        /// <value>
        /// <!-- ::RU:: -->
        /// Вещественное число
        /// <!-- ::EN:: -->
        /// Real number
        /// <!-- ::DOC:: -->
        /// </value>
        [Info(Language.RU, "Суммарное штучное время")]
        public dynamic СуммарноеТшт
        {
            get => ParametersProvider.SumPieceTime;
            set
            {
                OnChanging();
                // As with the part mass, the value is converted to double at run time. For
                // example, a script passing the integer 5 stores 5.0. A non-numeric value fails
                // only after the change has been announced.
                ParametersProvider.SumPieceTime = (double)value;
            }
        }
        /// <summary>
        /// <!-- ::SelroLia.Model.Macros.ObjectModel.TechnologicalProcessAccessor.СуммарноеТпз:: -->
        /// <!-- ::RU:: -->
        /// Суммарное подготовительно-заключительное время
        /// <!-- ::EN:: -->
        /// Total preparation and completion time

        /// <!-- ::DOC:: -->
        /// </summary>
        /// <value>
        /// <!-- ::RU:: -->
        /// Вещественное число
        /// <!-- ::EN:: -->
        /// Real number
        /// <!-- ::DOC:: -->
        /// </value>
        [Info(Language.RU, "Суммарное подготовительно-заключительное время")]
        public dynamic СуммарноеТпз
        {
            get => ParametersProvider.SumPrepTime;
            set
            {
                OnChanging();
                // As with the piece time, the value is converted to double at run time. A
                // non-numeric value fails only after the change has been announced.
                ParametersProvider.SumPrepTime = (double)value;
            }
        }
    }
}
