#nullable enable
namespace SelroLia.DOCs.Model
{
	using System;

	/// <summary>
	/// Представляет объект, который хранит загруженную иконку и ее состояние.
	/// </summary>
	internal struct IconImageHolder
	{
		private IconImage? _icon;
		private bool _isLoaded;

		public IconImage? Icon
		{
			get { return _icon; }
			set
			{
				// Setting the same reference again still marks the icon loaded, as a null icon set
				// on a holder that has none yet must.
				if (ReferenceEquals(_icon, value) && _isLoaded)
					return;

				_icon = value;
				_isLoaded = true;
			}
		}

		public void Set(byte[]? iconBytes)
		{
			try
			{
				if (iconBytes == null || iconBytes.Length == 0)
				{
					Icon = null;
					// Empty input still counts as loaded, so the load is not repeated.
					_isLoaded = true;
					return;
				}

				Icon = IconImage.GetIconImage(iconBytes);
			}
			catch (Exception)
			{
				// A failed load is recorded as loaded with no icon.
				Icon = null;
			}
		}

		public void Reset()
		{
			_icon = null;
			_isLoaded = false;
		}

		public bool IsLoaded => _isLoaded;
	}
}
