using System;

using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	/// <summary>
	/// Фильтр по опциям изделий: условия применяемости из элементов отбора <see cref="OptionTerm"/>,
	/// сгруппированных по изделиям (<see cref="ProductsTermGroup"/>).
	/// </summary>
	public class OptionsFilter : Filter
	{
		static OptionsFilter()
		{
			XmlSerializerManager.RegisterType(typeof(OptionsFilter));
		}

		public OptionsFilter()
		{
		}

		public OptionsFilter(ServerConnection connection)
			: base(connection)
		{
		}

		public OptionsFilter(Filter source)
			: base(source)
		{
		}

		public override Filter Clone()
		{
			return new OptionsFilter(this);
		}

		/// <summary>
		/// Восстанавливает фильтр по опциям из строки условий применяемости.
		/// </summary>
		/// <param name="conditions">XML-представление фильтра.</param>
		/// <param name="connection">Соединение с сервером.</param>
		/// <returns>Фильтр или <c>null</c>, если условия не заданы.</returns>
		public static OptionsFilter GetOptionFilter(string conditions, ServerConnection connection)
		{
			if (String.IsNullOrEmpty(conditions))
				return null;

			try
			{
				return XmlSerializerManager.Deserialize<OptionsFilter>(conditions, connection, true);
			}
			catch (InvalidOperationException)
			{
				// Conditions saved from a plain Filter are read as one and wrapped.
				return new OptionsFilter(Deserialize(conditions, connection));
			}
		}
	}
}
