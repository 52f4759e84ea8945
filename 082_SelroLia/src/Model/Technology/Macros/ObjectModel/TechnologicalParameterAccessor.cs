using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.Model.Technology.References.ParametersProvider;

namespace SelroLia.Model.Technology.Macros.ObjectModel
{
	/// <summary>
	/// Класс, предоставляющий доступ к Параметрам технологии.
	/// </summary>
	public abstract class TechnologicalParameterAccessor : TechnologicalObjectAccessor<ITechnologicalParameterParametersProvider>
	{
		/// <summary>
		/// Создает экземпляр <see cref="TechnologicalParameterAccessor"/>.
		/// </summary>
		/// <param name="source">Источник, из которого получены данные.</param>
		protected TechnologicalParameterAccessor(ObjectAccessor source) : base(source)
		{
		}

		/// <summary>
		/// Создает экземпляр <see cref="TechnologicalParameterAccessor"/>.
		/// </summary>
		/// <param name="object">Объект, от которого будет вычисляться значение свойства.</param>
		/// <param name="context">Контекст макроса.</param>
		protected TechnologicalParameterAccessor(ITechnologicalParameterParametersProvider @object, MacroContext context)
			: base(@object, context)
		{
		}

		/// <summary>
		/// Exposes a technology parameter's fields to macros as Russian-named properties of type
		/// object, each backed by the ParametersProvider that the base accessor exposes. Every
		/// getter returns the provider's value as it is. Every setter first calls OnChanging and
		/// then assigns the value through a dynamic cast. Both constructors only forward to the
		/// base, either from an existing accessor source or from a provider plus macro context.
		/// </summary>
		[Info(Language.RU)]
		public object Наименование
		{
			get
			{
				return ParametersProvider.Name;
			}
			set
			{
				// OnChanging runs before the assignment, so it fires even when the conversion on
				// the next line throws.
				OnChanging();

				// The dynamic cast defers conversion to runtime, so the assignment binds to Name's
				// declared type. An int passed where a double is declared converts implicitly,
				// while a value with no conversion throws a RuntimeBinderException.
				ParametersProvider.Name = (dynamic)value;
			}
		}

		[Info(Language.RU)]
		public object Значение
		{
			get
			{
				return ParametersProvider.Value;
			}
			set
			{
				OnChanging();

				ParametersProvider.Value = (dynamic)value;
			}
		}
		[Info(Language.RU)]
		public object Номинал
		{
			get
			{
				return ParametersProvider.Nominal;
			}
			set
			{
				OnChanging();

				ParametersProvider.Nominal = (dynamic)value;
			}
		}
		[Info(Language.RU)]
		public object Квалитет
		{
			get
			{
				return ParametersProvider.Qualitet;
			}
			set
			{
				OnChanging();

				ParametersProvider.Qualitet = (dynamic)value;
			}
		}
		/// <summary>
		/// Unlike the properties above, this Info attribute also carries a Russian caption besides
		/// the language.
		/// </summary>
		[Info(Language.RU, "Класс шероховатости")]
		public object КлассШер
		{
			get
			{
				return ParametersProvider.RoughnessClass;
			}
			set
			{
				OnChanging();

				ParametersProvider.RoughnessClass = (dynamic)value;
			}
		}
		[Info(Language.RU, "Обозначение шероховатости")]
		public object ОбозначениеШер
		{
			get
			{
				return ParametersProvider.RoughnessDescription;
			}
			set
			{
				OnChanging();

				ParametersProvider.RoughnessDescription = (dynamic)value;
			}
		}
		[Info(Language.RU, "Припуск верхний")]
		public object ПрипускВ
		{
			get
			{
				return ParametersProvider.UpperAllowance;
			}
			set
			{
				OnChanging();

				// The upper allowance is written on its own, and the lower allowance below is left
				// unchanged.
				ParametersProvider.UpperAllowance = (dynamic)value;
			}
		}

		[Info(Language.RU, "Припуск нижний")]
		public object ПрипускН
		{
			get
			{
				return ParametersProvider.LowerAllowance;
			}
			set
			{
				OnChanging();

				ParametersProvider.LowerAllowance = (dynamic)value;
			}
		}

	}
}
