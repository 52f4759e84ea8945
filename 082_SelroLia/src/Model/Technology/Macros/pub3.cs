using System;
using System.Globalization;
using System.Text.RegularExpressions;
using SelroLia.Model.Technology.References;
using SelroLia.Model.Technology.References.ParametersProvider;
using SelroLia.Model.Technology.References.TechnologyElements;
using System.Linq;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Plugins.Technology;
using SelroLia.DOCs.Model;
using System.Collections.Generic;
using SelroLia.Model.Technology.Macros.Expressions;
using SelroLia.Model.Technology.Macros.Expressions.CadAccessors;
using SelroLia.DOCs.Model.References;
using SelroLia.Technology.References;
using SelroLia.DOCs.Model.Macros;

namespace SelroLia.Model.Technology.Macros
{
    /// <summary>
    /// Контекст макроса.
    /// </summary>
    public abstract class ParameterMacroContext<TReference> : MacroContext
        where TReference : Reference
    {
        /// <summary>
        /// Технологический процесс - владелец параметра расчитываемого параметра
        /// </summary>
        public abstract ITechnologicalProcessParametersProvider MasterTechnologyProcess { get; }
        /// <summary>
        /// Технологический переход - владелец параметра расчитываемого параметра
        /// </summary>
        public abstract ITechnologicalStepParametersProvider MasterTechnologyStep { get; }
        /// <summary>
        /// Выборка, в которой находится расчитываемый параметр
        /// </summary>
        public abstract IPieceSelectionParametersProvider MasterPieceSelection { get; }
        /// <summary>
        /// КТЭ - владелец параметра расчитываемого параметра
        /// </summary>
        public abstract ITechnologicalElementParametersProvider MasterKTE { get; }
        /// <summary>
        /// ДСЕ - владелец параметра расчитываемого параметра
        /// </summary>
        public abstract ITechnologicalGroupDSEParametersProvider MasterGroupDSE { get; }
        /// <summary>
        /// Объект, чей параметр вычисляется в данный момент
        /// </summary>
        public abstract IParametersOwnerParametersProvider ParametersOwner { get; }

        /// <summary>
        /// Создает экземпляр контекста выполнения макроса для параметра.
        /// </summary>
        protected ParameterMacroContext(BaseComputableParameter<TReference> parameter) : this(parameter, parameter) { }

        /// <summary>
        /// Создает экземпляр контекста выполнения макроса для параметра, указывая объект для текущей ссылки.
        /// </summary>
        protected ParameterMacroContext(BaseComputableParameter<TReference> parameter, ReferenceObject currentReferenceObject) : base(currentReferenceObject)
        {
            this.Parameter = parameter;
            // Tolerance lookups go through this delegate, bound at construction to the context's
            // Connection, so the lookup reads the tolerance table of the connection the context
            // was created with.
            this.GetToleranceDelegate = delegate (double nominal, string litera, int kvalitet, int group) { return TechnologyPlugin.GetTolerance(Connection, nominal, litera, kvalitet, group); };
        }

        /// <summary>
        /// Вычисляемый параметр
        /// </summary>
        public BaseComputableParameter<TReference> Parameter { get; }

        /// <summary>
        /// Функция, с помощью которой считывается таблица допусков
        /// </summary>
        public System.Func<double, string, int, int,List<double>> GetToleranceDelegate { get; private set; }

        /// <summary>
        /// Получить значения допусков номинального размера
        /// </summary>
        /// <param name="nominal">Номинальный размер</param>
        /// <param name="litera">Поле отклонения</param>
        /// <param name="kvalitet">Квалитет</param>
        /// <returns>Допуск для номинального размера и поле отклонения вала и отверстия</returns>
        public List<double> GetTolerance(double nominal, string litera, int kvalitet)
        {
            // The tolerance group comes from the process when there is one, otherwise from the
            // process of the KTE. If both MasterTechnologyProcess and MasterKTE are null, this
            // throws NullReferenceException.
            if (GetToleranceDelegate != null)
                return GetToleranceDelegate(nominal, litera, kvalitet, MasterTechnologyProcess != null ? MasterTechnologyProcess.ToleranceGroup : MasterKTE.TechnologicalProcess.ToleranceGroup);
            else
                return null;
        }
        /// <summary>
        /// Метод для получения своих переменных CAD.
        /// </summary>
        public CADVarAccessor CADVars()
        {
            // The CAD accessors assume that the current object's MasterObject is a
            // TechnologyElement. Any other master makes the cast throw InvalidCastException. The
            // visitor fills Result according to the element's kind.
            var visitor = new AccessorVisitor<CADVarAccessor>(Connection);
            ((TechnologyElement)this.ReferenceObject.MasterObject).Accept(visitor);
            return visitor.Result;
        }

        public CADObjectAccessor CADObject()
        {
            var visitor = new AccessorVisitor<CADObjectAccessor>(Connection);
            ((TechnologyElement)this.ReferenceObject.MasterObject).Accept(visitor);
            return visitor.Result;
        }
        /// <summary>
        /// Метод для получения параметров ТП
        /// </summary>
        public TechnologyProcessAdditationalParameterAccessor TechnologyProcessAdditationalParameters()
        {
            // The as-cast yields null when the process provider is not a TechnologicalProcess, and
            // the accessor then receives null.
            return new TechnologyProcessAdditationalParameterAccessor(this.MasterTechnologyProcess as TechnologicalProcess, this);
        }
        /// <summary>
        /// Метод для получения параметров владельца
        /// </summary>
        public OwnerParameterAccessor GetOwnerParameterAccessor()
        {
            return new OwnerParameterAccessor(this.ParametersOwner);
        }
        /// <summary>
        /// Метод для получения параметров процесса
        /// </summary>
        public OwnerParameterAccessor GetProcessParameterAccessor()
        {
            return new OwnerParameterAccessor(this.MasterTechnologyProcess);
        }

        /// <summary>
        /// Метод для получения допусков
        /// </summary>
        public ToleranceAccessors<TReference> GetTolerenceAccessor()
        {
            return new ToleranceAccessors<TReference>(this);
        }

        /// <summary>
        /// Метод для получения шероховатости
        /// </summary>
        public RoughnessAccessor GetRoughnessAccessor()
        {
            return new RoughnessAccessor();
        }

        /// <summary>
        /// Метод для получения измерений
        /// </summary>
        public MeasureAccessor GetMeasureAccessor()
        {
            var vis = new AccessorVisitor<MeasureAccessor>(Connection);
            ((TechnologyElement)ReferenceObject.MasterObject).Accept(vis);
            return vis.Result;
        }
        /// <summary>
        /// Метод для получения Универсальный объект CAD
        /// </summary>
        public UniversalCADObjectAccessor GetCADObjAccessor()
        {
            var visitor = new AccessorVisitor<UniversalCADObjectAccessor>(Connection);
            ((TechnologyElement)this.ReferenceObject.MasterObject).Accept(visitor);
            return visitor.Result;
        }

        /// <summary>
        /// Возвращает формат вывода допусков, установленный в глобальных параметрах системы.
        /// </summary>
        public ToleranceDisplayFormat DefaultToleranceDisplayFormat { get { return (ToleranceDisplayFormat)ServerGateway.Connection.References.GlobalParameters.Find("Формат допусков").Value.GetInt32(); } }
    }

    /// <summary>
    /// Провайдер функций
    /// </summary>
    public class ParameterMacroProvider<TReference> : MacroProvider
        where TReference : Reference
    {
        public ParameterMacroProvider(ParameterMacroContext<TReference> context) : base(context) { }

        /// <summary>
        /// Контекст
        /// </summary>
        public new ParameterMacroContext<TReference> Context
        {
            get { return (ParameterMacroContext<TReference>)base.Context; }
        }

        /// <summary>
        /// Получение переменных CAD
        /// </summary>
        public CADVarAccessor ПеременнаяCAD
        {
            get
            {
                return Context.CADVars();
            }
        }

        /// <summary>
        /// Получение переменных CAD
        /// </summary>
        public CADVarAccessor Перем
        {
            get
            {
                return Context.CADVars();
            }
        }

        /// <summary>
        /// Получение шаблона CAD
        /// </summary>
        public CADObjectAccessor ОбъектCAD
        {
            get
            {
                return Context.CADObject();
            }
        }

        /// <summary>
        /// Получение шаблона CAD
        /// </summary>
        public CADObjectAccessor Об
        {
            get
            {
                return Context.CADObject();
            }
        }

        /// <summary>
        /// Получение универсального объекта CAD
        /// </summary>
        public SelroLia.Model.Technology.Macros.Expressions.CadAccessors.UniversalCADObjectAccessor ДинамическийОбъектCAD
        {
            get
            {
                return Context.GetCADObjAccessor();
            }
        }

        /// <summary>
        /// Получение универсального объекта CAD
        /// </summary>
        public SelroLia.Model.Technology.Macros.Expressions.CadAccessors.UniversalCADObjectAccessor ДОб
        {
            get
            {
                return Context.GetCADObjAccessor();
            }
        }

        /// <summary>
        /// Получение параметра ТП
        /// </summary>
        public TechnologyProcessAdditationalParameterAccessor ПараметрТП
        {

            get
            {
                return Context.TechnologyProcessAdditationalParameters();
            }
        }

        /// <summary>
        /// Получение параметра ТП
        /// </summary>
        public TechnologyProcessAdditationalParameterAccessor ПарТП
        {
            get
            {
                return Context.TechnologyProcessAdditationalParameters();
            }
        }

        /// <summary>
        /// АСС параметров процесса
        /// </summary>
        public OwnerParameterAccessor ПараметрПроцесса
        {
            get
            {
                return Context.GetProcessParameterAccessor();
            }
        }

        /// <summary>
        /// АСС параметров владельца
        /// </summary>
        public OwnerParameterAccessor ПараметрВладельца
        {
            get
            {
                return Context.GetOwnerParameterAccessor();
            }
        }

        /// <summary>
        /// Получение допуска
        /// </summary>
        public ToleranceAccessors<TReference> Допуск
        {
            get
            {
                return Context.GetTolerenceAccessor();
            }
        }

        /// <summary>
        /// Получение допуска
        /// </summary>
        public ToleranceAccessors<TReference> Доп
        {
            get
            {
                return Context.GetTolerenceAccessor();
            }
        }

        public RoughnessAccessor Шероховатость
        {
            get
            {
                return Context.GetRoughnessAccessor();
            }
        }

        public RoughnessAccessor Шер
        {
            get
            {
                return Context.GetRoughnessAccessor();
            }
        }

        /// <summary>
        /// Метод для получения измерений
        /// </summary>
        public MeasureAccessor Измерить { 
            get
            {
                return Context.GetMeasureAccessor();
            }    
        }

        /// <summary>
        /// Возвращает число, округленное до большего числа с одинаковым количеством десятичных знаков.
        /// </summary>
        public DynamicType ОкрБ(DynamicType value, int precision = 0)
        {
            // An out-of-range precision returns a quoted message string instead of throwing, so
            // the formula result shows the message. The limit of 15 matches the maximum number of
            // digits that Math.Round accepts.
            if (precision < 0 || precision > 15)
                return "\"Указана недопустимая точность округления\"";

            if (value != null)
            {
                var typeCode = value.GetTypeCode();
                // Only floating and decimal values are rounded. Integers and every other type
                // return null.
                if (typeCode == System.TypeCode.Double || typeCode == System.TypeCode.Single)
                {
                    // Rounds up by scaling through decimal to the given precision and taking the
                    // ceiling. For example, with 2.31 and precision 1 it scales to 23.1, takes 24,
                    // and returns 2.4. An exact value such as 2.3 stays 2.3.
                    var scale = (decimal)System.Math.Pow(10, precision);
                    return System.Convert.ToDouble(System.Math.Ceiling(value.ToDecimal(System.Globalization.CultureInfo.CurrentUICulture.NumberFormat)
                               * scale) / scale);
                }
                else if (typeCode == System.TypeCode.Decimal)
                {
                    var scale = (decimal)System.Math.Pow(10, precision);
                    return System.Math.Ceiling(value.ToDecimal(System.Globalization.CultureInfo.CurrentUICulture.NumberFormat)
                               * scale) / scale;
                }
            }
            return null;
        }

        /// <summary>
        /// Возвращает число, округленное до меньшего числа с одинаковым количеством десятичных знаков.
        /// </summary>
        public DynamicType Окр(DynamicType value, int precision = 0)
        {
            if (precision < 0 || precision > 15)
                return "\"Указана недопустимая точность округления\"";

            if (value != null)
            {
                var typeCode = value.GetTypeCode();
                if (typeCode == System.TypeCode.Double || typeCode == System.TypeCode.Single)
                {
                    // AwayFromZero makes midpoints round the conventional way. For example, 2.5
                    // with precision 0 gives 3, not the banker's result of 2.
                    return System.Math.Round(value.ToDouble(System.Globalization.CultureInfo.CurrentUICulture.NumberFormat), precision, System.MidpointRounding.AwayFromZero);
                }
                else if (typeCode == System.TypeCode.Decimal)
                {
                    return System.Math.Round(value.ToDecimal(System.Globalization.CultureInfo.CurrentUICulture.NumberFormat), precision, System.MidpointRounding.AwayFromZero);
                }
            }
            return null;
        }

        /// <summary>
        /// Возвращает число, округленное до последнего значимого знака с одинаковым количеством десятичных знаков.
        /// </summary>
        public DynamicType ОкрМ(DynamicType value, int precision = 0)
        {
            if (precision < 0 || precision > 15)
                return "\"Указана недопустимая точность округления\"";

            if (value != null)
            {
                // Truncates toward zero at the given precision by scaling through decimal. For
                // example, 2.789 with precision 2 becomes 278.9, then 278, then 2.78. The exponent
                // is never zero for precision 0 to 15, so the guards always pass.
                var exponent = (decimal)System.Math.Pow(10, precision);
                var typeCode = value.GetTypeCode();
                // The conversion to decimal happens before the type check, so any value goes
                // through ToDecimal, but only double, single and decimal inputs produce a result.
                var number = value.ToDecimal(System.Globalization.CultureInfo.CurrentUICulture.NumberFormat);
                if (exponent != decimal.Zero)
                    number *= exponent;
                number = System.Math.Truncate(number);
                if (exponent != decimal.Zero)
                    number /= exponent;

                if (typeCode == System.TypeCode.Double || typeCode == System.TypeCode.Single)
                {
                    return System.Convert.ToDouble(number);
                }
                else if (typeCode == System.TypeCode.Decimal)
                {
                    return number;
                }
            }
            return null;
        }
        ///<summary>
        /// Возвращает максимальное значение
        ///</summary>
        public DynamicType Макс(params DynamicType[] items)
        {
            // Non-numeric and null items are silently skipped. If nothing numeric remains, Max,
            // Min and Average throw InvalidOperationException on the empty list, while Sum returns
            // 0.
            return DoAction<double>((arr => (DynamicType)arr.Max()), items);
        }
        ///<summary>
        /// Возвращает минимальное значение
        ///</summary>
        public DynamicType Мин(params DynamicType[] items)
        {
            return DoAction<double>((arr => (DynamicType)arr.Min()), items);
        }
        ///<summary>
        /// Возвращает среднее значение
        ///</summary>
        public DynamicType Ср(params DynamicType[] items)
        {
            return DoAction<double>((arr => (DynamicType)arr.Average()), items);
        }
        ///<summary>
        /// Возвращает сумму значений
        ///</summary>
        public DynamicType Сумм(params DynamicType[] items)
        {
            return DoAction<double>((arr => (DynamicType) arr.Sum()), items);
        }
        /// <summary>
        /// Выполнить действие с параметрами
        /// </summary>
        DynamicType DoAction<T>(System.Func<List<T>,DynamicType> action, params DynamicType[] items)
        {
            if (items != null && action != null)
            {
                var list = new List<T>();

                foreach (var item in items)
                {
                    if (AllowDoActionWithValue(item))
                        list.Add(item.ToType<T>(CultureInfo.CurrentUICulture.NumberFormat));
                }
                return action(list);
            }
            return null;
        }
        bool AllowDoActionWithValue(DynamicType value)
        {
            if(value == null)
                return false;
            var typeCode = value.GetTypeCode();
            return typeCode == TypeCode.Double || typeCode == TypeCode.Decimal || typeCode == TypeCode.Single ||
                typeCode == TypeCode.Int16 || typeCode == TypeCode.Int32 || typeCode == TypeCode.Int64 ||
                typeCode == TypeCode.SByte || typeCode == TypeCode.UInt16 || typeCode == TypeCode.UInt32 ||
                typeCode == TypeCode.UInt64 || typeCode == TypeCode.Byte;
        }
        public DynamicType Если(bool condition, DynamicType conditionTrue, DynamicType conditionFalse)
        {
            return condition ? conditionTrue : conditionFalse;
        }

        /// <summary>
        /// Ищет заранее определенный образец в строке, начиная с матча, номер которого указан, и возвращает текст найденного образца
        /// </summary>
        /// <param name="input">Строка, в которой должен быть произведен поиск</param>
        /// <param name="pattern">Регулярное выражение определяющее образец для поиска</param>
        /// <param name="matchNumber">Номер матча, с которого надо начать поиск</param>
        public string Найти(string input, string pattern, int matchNumber = 1)
        {
            return FindStringByPattern(input, pattern, matchNumber);
        }

        /// <summary>
        /// Вытаскивает из строки подстроку с заранее определённым положением и длиной, после чего возвращает её в виде строки
        /// </summary>
        /// <param name="source">Строка, из которой необходимо вытащить требуемую подстроку</param>
        /// <param name="startIndex">Позиция начала подстроки в исходной строке</param>
        /// <param name="length">Длина подстроки</param>
        public string Подстрока(string source, int startIndex, int length)
        {
            return FindStringBySubstring(source, startIndex, length);
        }

        /// <summary>
        /// Позволяет в указанном справочнике найти значение указанного параметра, перебирая записи и применяя к ним указанный фильтр.
        /// </summary>
        /// <param name="справочник">Имя справочника</param>
        /// <param name="параметрСправочника">Параметр справочника</param>
        /// <param name="условия">Свойство, устанавливающее условия к записям, что были найдены в справочнике</param>
        public DynamicType НайтиВСправочнике(string справочник, string параметрСправочника, params Условие[] условия)
        {
            // Conditions are joined with " И " into a single filter string. With no conditions,
            // the filter is empty.
            var filter = String.Join(" И ", условия.Select(у => у.ToString()));
            return НайтиВСправочнике(справочник, параметрСправочника, filter);
        }

        /// <summary>
        /// Позволяет в указанном справочнике найти значение указанного параметра, перебирая записи и применяя к ним указанный фильтр.
        /// </summary>
        /// <param name="справочник">Имя справочника</param>
        /// <param name="параметрСправочника">Параметр справочника</param>
        /// <param name="фильтр">Фильтр</param>
        public DynamicType НайтиВСправочнике(string справочник, string параметрСправочника, string фильтр)
        {
            var объект = base.НайтиОбъект(справочник, фильтр);
            // Returns null when no object matches the filter.
            return объект?.Параметр[параметрСправочника];
        }
        ///<summary>
        /// Ищет текст, соответствующий шаблону
        ///</summary>
        internal static string FindStringByPattern(string input, string pattern, int matchNumber = 1)
        {
            var mathes = Regex.Matches(input, pattern);
            // matchNumber is 1-based. A value beyond the number of matches gives an empty string,
            // while zero or a negative value makes the index invalid and throws.
            if (mathes.Count < matchNumber)
                return string.Empty;
            return mathes[matchNumber - 1].Value;
        }
        
        ///<summary>
        /// Находит подстроку в строке
        ///</summary>
        internal static string FindStringBySubstring(string source, int startIndex, int length)
        {
            // Only an overrun past the end is clipped. For example, source "abcdef" with start 4
            // and length 5 yields "ef". A negative start or length still throws.
            if (startIndex + length > source.Length)
                length = source.Length - startIndex;
            return source.Substring(startIndex, length);
        }
    }
}
