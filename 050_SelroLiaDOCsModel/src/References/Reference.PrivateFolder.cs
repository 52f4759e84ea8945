using SelroLia.DOCs.Model.Internal.Loaders;

namespace SelroLia.DOCs.Model.References
{
	public partial class Reference
	{
		/// <summary>
		/// Личная папка текущего пользователя в справочнике (её находит сервер); null, если
		/// справочник не поддерживает личные папки или сервер папки не вернул.
		/// </summary>
		protected ReferenceObject GetPrivateFolder()
		{
			if (!ParameterGroup.SupportsPrivateFolders)
				return null;

			var data = Connection.Server.GetPrivateFolder(Id, Connection.ClientView.UserId, LoadSettings.ToServerSettings(false));

			return data == null ? null : ObjectConverter.CreateObject(data, Root, LoadSettings);
		}
	}
}
