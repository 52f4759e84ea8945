/*
 * Navigation panel shortcut that keeps a parsed ShortcutDescription cached alongside its Data
 * text. The cache is built lazily from Data and written back on set. It is dropped on reload, and
 * dropped when Data changes to text that no longer matches it.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.References.NavigationPanel
{
	/// <summary>
	/// Объект ссылки "Ярлыки".
	/// </summary>
	public class ShortcutObject : NavigationPanelReferenceObject
	{
		/// <summary>
		/// Cache of the parsed Data; null means it must be parsed again on the next read.
		/// </summary>
		private ShortcutDescription _description;

		/// <summary>
		/// Создаёт объект ссылки "Ярлыки".
		/// </summary>
		/// <param name="reference">Ссылка "Ярлыки".</param>
		internal ShortcutObject(NavigationPanelReference reference) : base(reference)
		{
		}

		/// <summary>
		/// Данные ярлыка.
		/// </summary>
		public ShortcutDescription Description
		{
			get
			{
				if (_description == null)
				{
					_description = ShortcutDescription.LoadFromString(Data, Reference.Connection);
				}

				return _description;
			}
			set
			{
				_description = value;
				// A null value throws NullReferenceException here, after the cache has already
				// been set to null.
				Data = _description.SaveToString();
			}
		}

		protected override void OnReloadObject(bool throwOnError, bool lockObject)
		{
			_description = null;

			base.OnReloadObject(throwOnError, lockObject);
		}

		protected override void OnReloadParameters()
		{
			_description = null;

			base.OnReloadParameters();
		}

		protected override void OnParameterChanged(Parameter p, object oldValue)
		{
			base.OnParameterChanged(p, oldValue);

			if (p == DataParameter)
			{
				// The setter writes Data equal to the cached text, so its own change keeps the
				// cache. Any other new text clears it.
				if (Data != _description?.SaveToString())
				{
					_description = null;
				}
			}
		}

		protected override string ToStringBase()
		{
			// A non-empty name wins; otherwise the name from the parsed description is used, or an
			// empty string.
			if (!string.IsNullOrEmpty(NameParameter.Value))
				return NameParameter.Value;

			if (Description == null)
				return string.Empty;

			return Description.Name;
		}
	}
}
