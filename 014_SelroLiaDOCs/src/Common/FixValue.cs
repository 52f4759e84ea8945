using System;
using System.Reflection;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// Sets a property (or field) of an object for the lifetime of a using block and puts the
	/// previous value back on Dispose. With nonPublic the member may have a non-public setter.
	/// </summary>
	public sealed class FixValue<T> : IDisposable
	{
		private readonly object _target;
		private readonly PropertyInfo _property;
		private readonly FieldInfo _field;
		private readonly T _previous;
		private bool _disposed;

		public FixValue(object target, string memberName, T value, bool nonPublic = false)
		{
			_target = target ?? throw new ArgumentNullException(nameof(target));

			var flags = BindingFlags.Instance | BindingFlags.Public | (nonPublic ? BindingFlags.NonPublic : 0);
			Type type = target.GetType();
			_property = type.GetProperty(memberName, flags);
			if (_property == null)
			{
				_field = type.GetField(memberName, flags)
					?? throw new MissingMemberException(type.FullName, memberName);
			}

			_previous = (T)Get();
			Set(value);
		}

		private object Get() => _property != null ? _property.GetValue(_target, null) : _field.GetValue(_target);

		private void Set(T value)
		{
			if (_property != null)
				_property.SetValue(_target, value, null);
			else
				_field.SetValue(_target, value);
		}

		public void Dispose()
		{
			if (_disposed)
				return;

			_disposed = true;
			Set(_previous);
		}
	}
}
