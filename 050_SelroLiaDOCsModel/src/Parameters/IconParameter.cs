/*
 * Holds an icon as raw server bytes and decodes them lazily into a cached IconImage. Server loads
 * replace the bytes and clear the cache. Assignments store both the image and its server bytes,
 * and mark the parameter modified only when the bytes differ or a non-null value is cleared.
 */
using System;

namespace SelroLia.DOCs.Model.Parameters
{
	public class IconParameter : Parameter
	{
		private byte[] _source;
		private IconImage _value;

		public IconParameter(ParameterCollection owner, SelroLia.DOCs.Model.Structure.ParameterInfo info) : base(owner, info)
		{
		}

		public IconImage Value
		{
			get { return GetIcon(); }
			set { SetValue(value); }
		}

		public override IconImage GetIcon()
		{
			// A failed decode discards the bytes, so later calls return null without retrying and
			// IsNull becomes true.
			if (_value == null && _source != null)
			{
				try
				{
					_value = IconImage.GetIconImage(_source);
				}
				catch
				{
					_source = null;
				}
			}

			return _value;
		}

		public override byte[] GetByteArray()
		{
			if (_source == null)
				return null;

			// Returns a copy so callers cannot change the stored bytes.
			var value = new byte[_source.Length];
			_source.CopyTo(value, 0);
			return value;
		}

		#region Работа со значениями

		protected override object GetValue()
		{
			return GetIcon();
		}

		protected override void SetValue(object value)
		{
			// The old value passed to SetModified is the cached image, which is null when the
			// bytes were never decoded.
			var oldValue = _value;

			if (value == null)
			{
				if (!IsNull)
				{
					_source = null;
					_value = null;
					SetModified(oldValue);

					return;
				}
			}
			else if (value is IconImage iconImage)
			{
				var bytes = iconImage.GetServerValue();

				if (!ByteArrayParameter.Equals(_source, bytes))
				{
					_source = bytes;
					_value = iconImage;
					SetModified(oldValue);

					return;
				}
			}
			else
				throw new System.InvalidCastException();
		}

		protected override object GetServerValue()
		{
			return _source;
		}

		protected override void SetServerValue(object value)
		{
			_source = value as byte[];
			_value = null;
		}

		protected override object GetEmptyValue()
		{
			return null;
		}

		#endregion

		public override bool IsNull
		{
			get { return _value == null && _source == null; }
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Object;
		}
	}
}
