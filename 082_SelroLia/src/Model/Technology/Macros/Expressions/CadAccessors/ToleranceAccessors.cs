using System;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;

namespace SelroLia.Model.Technology.Macros.Expressions.CadAccessors
{
    /// <summary>
    /// Builds tolerance accessors for formulas, either from a named ISO tolerance field or from
    /// explicit deviation limits.
    /// </summary>
    public class ToleranceAccessors<TReference> : MarshalByRefObject where TReference : Reference
    {
        public ParameterMacroContext<TReference> ParameterMacroContext { get; private set; }

        public ToleranceAccessors(ParameterMacroContext<TReference> parameterMacroContext)
        {
            ParameterMacroContext = parameterMacroContext ?? throw new ArgumentNullException("parameterMacroContext");
        }

        /// <summary>
        ///
        /// Предоставляет индексатор по типу ISO поля допуска
        ///
        /// </summary>
        /// <param name="toleranceType">Тип ISO поля допуска</param>
        public ToleranceAccessor<TReference> this[String toleranceType, Int32 displayFormat = 0]
        {
            get
            {
                // The integer is cast to the enum without any check. Zero maps to whatever enum
                // member has the value 0.
                return new ToleranceAccessor<TReference>(toleranceType, this.ParameterMacroContext, (ToleranceDisplayFormat)displayFormat);
            }
        }

        /// <summary>
        ///
        /// Предоставляет индексатор по значениям верхнего и нижнего предельных отклонений
        ///
        /// </summary>
        /// <param name="highDeviation">Верхнее предельное отклонение</param>
        /// <param name="lowDeviation">Нижнее предельное отклонение</param>
        public ToleranceAccessor<TReference> this[Double highDeviation, Double lowDeviation, Int32 displayFormat = 0]
        {
            get
            {
                // The upper limit comes first, as in [0.2, -0.1].
                return new ToleranceAccessor<TReference>(highDeviation, lowDeviation, (ToleranceDisplayFormat)displayFormat);
            }
        }

        public override Object InitializeLifetimeService()
        {
            return null;
        }
    }
}
