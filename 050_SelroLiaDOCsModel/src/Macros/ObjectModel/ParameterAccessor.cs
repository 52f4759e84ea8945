using System;

using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	/// <summary>
	/// Класс, предоставляющий доступ к параметрам объекта.
	/// </summary>
	public class ParameterAccessor : MarshalByRefObject
	{
		/// <summary>
		/// Объект.
		/// </summary>
		protected ObjectAccessor _object;

		/// <summary>
		/// Связь иерархии объектов.
		/// </summary>
		protected HierarchyLinkAccessor _hierarchyLink;

		/// <summary>
		/// When true, parameter names are rewritten into the hierarchy-links path and writes notify
		/// the link instead of the object.
		/// </summary>
		private bool _isHierarchyLinkParameter;

		#region Конструктор

		/// <summary>
		/// Создает новый объект <see cref="ParameterAccessor"/>.
		/// </summary>
		/// <param name="object">Объект параметров.</param>
		public ParameterAccessor( ObjectAccessor @object )
		{
			_object = @object;

			// The context is taken from the owning object, so a null object fails here with a
			// NullReferenceException.
			Context = _object.Context;
			Context.Register( this );
		}

		/// <summary>
		/// Создает новый объект <see cref="ParameterAccessor"/>.
		/// </summary>
		/// <param name="object">Объект параметров.</param>
		/// <param name="hierarchyLink">Связь иерархии.</param>
		/// <param name="isHierarchyLinkParameter">Флаг, указывающий то, что это параметр связи иерархического списка.</param>
		public ParameterAccessor( ObjectAccessor @object, HierarchyLinkAccessor hierarchyLink, bool isHierarchyLinkParameter = false )
			: this( @object )
		{
			// The base constructor runs first, so registration with the context has already
			// happened before the link is stored.
			_hierarchyLink = hierarchyLink;
			_isHierarchyLinkParameter = isHierarchyLinkParameter;
		}

		#endregion

		#region Вспомогательные свойства

		/// <summary>
		/// Получает объект.
		/// </summary>
		protected virtual ReferenceObject Object => _object.Object;

		/// <summary>
		/// Получает связь иерархии.
		/// </summary>
		protected virtual ComplexHierarchyLink HierarchyLink => _hierarchyLink?.HierarchyLink;

		#endregion

		#region Реализация

		/// <summary>
		/// Получает контекст выполнения макроса.
		/// </summary>
		protected internal MacroContext Context { get; private set; }

		private string GetParameterPath( string parameter )
		{
			// For example, with the flag set, "Mass" becomes "[" + Texts.HierarchyLinks +
			// "].Mass"; without it, the name passes through unchanged.
			return _isHierarchyLinkParameter ? string.Format( "[{0}].{1}", Texts.HierarchyLinks, parameter ) : parameter;
		}

		#endregion

		#region Индексаторы

		/// <summary>
		/// Получает или устанавливает значение параметра объекта.
		/// </summary>
		/// <param name="parameter">Имя параметра объекта.</param>
		/// <returns>
		/// Значение параметра.
		/// </returns>
		public DynamicType this[string parameter]
		{
			get
			{
				// The value is read through the hierarchy link when one is given; HierarchyLink is
				// null for accessors built without a link.
				object value = Object.GetObjectValue( GetParameterPath( parameter ), HierarchyLink, false ).Value;

				// Domain and desktop objects are turned into their string form, so the macro
				// receives text rather than the live object.
				if ( value is DomainObject || value is DesktopObject )
					value = value.ToString();

				return new DynamicType( value );
			}
			set
			{
				var parameterValue = Object.GetObjectValue( GetParameterPath( parameter ), HierarchyLink, false );

				// A path that does not resolve to a parameter is ignored on write; no exception
				// and no change notification happen.
				if ( parameterValue.IsParameter )
				{
					// The change notification goes to the owner of the parameter, the link or the
					// object, and it is raised before the value is assigned.
					if ( _isHierarchyLinkParameter )
						_hierarchyLink.OnChanging();
					else
						_object.OnChanging();

					// A value from the macro's domain is a proxy, read through AccessorManager (Mono runs a
					// non-virtual getter on the proxy itself and reads no value).
					( (ParameterObjectValue)parameterValue ).Parameter.Value = Types.Helpers.AccessorManager.GetRealValue(value);
				}
			}
		}
		#endregion

		#region Реализация MarshalByRefObject

		/// <inheritdoc/>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		#endregion

		#region Методы

		/// <summary>
		/// Получает строковое представление значения указанного параметра.
		/// </summary>
		/// <param name="parameterName">Имя параметра.</param>
		/// <returns>
		/// Значение параметра или <see cref="String.Empty"/>, если не удалось обнаружить значение.
		/// </returns>
		[Info(Language.EN, "Value")]
		public string Value( string parameterName )
		{
			var objectParameter = Object.GetObjectValue( GetParameterPath( parameterName ), HierarchyLink, false );

			// This returns text only for parameters that have a value list; any other parameter,
			// including a plain one with a value, yields an empty string.
			if ( objectParameter != null && objectParameter.IsParameter )
			{
				Parameter parameter = ( (ParameterObjectValue)objectParameter ).Parameter;

				if ( parameter.ParameterInfo.ValueList != null )
					return parameter.ParameterInfo.ValueList.GetName( parameter.Value );
			}

			return string.Empty;
		}

		#endregion

		#region Russian methods

		/// <summary>
		/// Получает строковое представление значения указанного параметра.
		/// </summary>
		/// <param name="имяПараметра">Имя параметра.</param>
		/// <returns>Значение параметра или <see cref="String.Empty"/>, если не удалось обнаружить значение.</returns>
		[Info( Language.RU, "Значение", Key = "Value" )]
		public string Значение( string имяПараметра )
		{
			// This is the Russian alias; it shares Value's behaviour exactly.
			return Value( имяПараметра );
		}

		#endregion
	}
}
