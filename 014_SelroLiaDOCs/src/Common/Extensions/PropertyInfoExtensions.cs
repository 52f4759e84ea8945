using System;
using System.Linq.Expressions;
using System.Reflection;

namespace SelroLia.DOCs.Common.Extensions
{
	public static class PropertyInfoExtensions
	{
		/// <summary>
		/// A compiled reader of the property for an object of type TObject (the property's declaring
		/// type or one derived from it, or an interface it implements), its value converted to
		/// TProperty.
		/// </summary>
		public static Func<TObject, TProperty> BuildTypedGetter<TObject, TProperty>(this PropertyInfo property)
		{
			if (property == null)
				throw new ArgumentNullException(nameof(property));

			var obj = Expression.Parameter(typeof(TObject), "obj");
			Expression instance = property.DeclaringType == typeof(TObject) ? (Expression)obj : Expression.Convert(obj, property.DeclaringType);
			Expression value = Expression.Property(instance, property);
			if (value.Type != typeof(TProperty))
				value = Expression.Convert(value, typeof(TProperty));

			return Expression.Lambda<Func<TObject, TProperty>>(value, obj).Compile();
		}
	}
}
