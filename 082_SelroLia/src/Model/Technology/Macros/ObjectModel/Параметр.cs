/*
 * Wraps a technological-parameter provider as a macro object-model value and converts it to and
 * from the general Объект type. Both constructors are private, so instances come from the
 * CreateInstance factories. Each factory first asks the MacroContext for an existing Параметр and
 * builds a new one only when none comes back. The conversion operators pass through CastTo and
 * CastFrom, and the public factory and both operators turn null into null.
 */
using System;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.Model.Technology.Macros.ObjectModel
{
	/// <summary>
	/// Представляет технологический параметр.
	/// </summary>
	[TypeInfo(Language.RU)]
	public class Параметр : ObjectModel.TechnologicalParameterAccessor
	{
		#region Constructors
		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="source">Не обрабатывается.</param>
		private Параметр(ObjectAccessor source)
			: base(source)
			{
			}

		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="object">Не обрабатывается.</param>
		/// <param name="context">Не обрабатывается.</param>
		private Параметр(SelroLia.Model.Technology.References.ParametersProvider.ITechnologicalParameterParametersProvider @object, MacroContext context)
			: base(@object, context)
			{
			}

		/// <summary>
		/// Создает экземпляр объекта.
		/// </summary>
		/// <param name="object">Не обрабатывается.</param>
		/// <param name="context">Не обрабатывается.</param>
		/// <returns>Не обрабатывается.</returns>
		public static Параметр CreateInstance(SelroLia.Model.Technology.References.ParametersProvider.ITechnologicalParameterParametersProvider @object, MacroContext context)
		{
			// A null provider returns null before the context lookup, so the cast below never sees
			// null.
			if (@object == null)
				return null;

			// The cast needs the provider to also be a ReferenceObject, or it throws
			// InvalidCastException.
			Параметр result = context.GetObjectFromContext<Параметр>((ReferenceObject)@object, null);
			if (result != null)
				return result;

			// No instance came from the context, so the provider gets a new wrapper.
			return new Параметр(@object, context);
		}

		/// <summary>
		/// Создает экземпляр объекта.
		/// </summary>
		/// <param name="source">Не обрабатывается.</param>
		/// <param name="context">Не обрабатывается.</param>
		/// <returns>Не обрабатывается.</returns>
		private static Параметр CreateInstance(ObjectAccessor source, MacroContext context)
		{
			// Passed to CastTo as the factory, so explicit conversions also reuse an instance
			// found in the context.
			Параметр result = context.GetObjectFromContext<Параметр>(source);
			if (result != null)
				return result;

			return new Параметр(source);
		}
		#endregion
		#region Overriden conversion operators
		/// <inheritdoc/>
		[Info(Language.RU)]
		static public explicit operator Параметр(SelroLia.DOCs.Model.Macros.ObjectModel.Объект @object)
		{
			// Casting to Object forces a reference null check that no overloaded == operator can
			// change. The predicate admits only objects that implement the parameter-provider
			// interface.
			if ((Object)@object != null)
				return @object.CastTo<Параметр>(obj => { return (obj is SelroLia.Model.Technology.References.ParametersProvider.ITechnologicalParameterParametersProvider); }, CreateInstance);
			return null;
		}

		/// <inheritdoc/>
		static public implicit operator SelroLia.DOCs.Model.Macros.ObjectModel.Объект(Параметр @object)
		{
			// The general Объект is built by Объект.CreateInstance through CastFrom.
			if ((Object)@object != null)
				return @object.CastFrom<SelroLia.DOCs.Model.Macros.ObjectModel.Объект>(SelroLia.DOCs.Model.Macros.ObjectModel.Объект.CreateInstance);
			return null;
		}
		#endregion
	}
}
