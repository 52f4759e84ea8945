using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Internal.Loaders;

namespace SelroLia.DOCs.Model.References
{
	public partial class Reference
	{
		/// <summary>
		/// Личная папка текущего пользователя в справочнике.
		/// </summary>
		/// <returns>Папка или <c>null</c>, если у пользователя её нет.</returns>
		protected ReferenceObject GetPrivateFolder()
		{
			return GetPrivateFolder(Connection.ClientView.UserId);
		}

		/// <summary>
		/// Личная папка пользователя в справочнике.
		/// </summary>
		/// <param name="userId">Идентификатор пользователя.</param>
		/// <returns>Папка или <c>null</c>, если у пользователя её нет.</returns>
		protected ReferenceObject GetPrivateFolder(int userId)
		{
			ReferenceDataObject data = Connection.Server.GetPrivateFolder(ParameterGroup.Id, userId, LoadSettings.ToServerSettings(true));
			if (data == null)
				return null;

			return ObjectConverter.CreateObject(data, Root, LoadSettings);
		}
	}
}
