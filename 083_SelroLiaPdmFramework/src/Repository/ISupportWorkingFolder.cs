/*
 * Holds a root working folder path plus three read-write flags for adding the user, server and
 * storage names.
 */
namespace SelroLia.PdmFramework.Repository
{
#warning Интерфейс ISupportWorkingFolder устарел. Устанавливать параметры рабочей папки нужно через методы интерфейса SelroLia.PdmFramework.Repository.IRepositoryLinkWorkingFolder.
	public interface ISupportWorkingFolder
	{
		/// <summary>
		/// Both get and set are exposed, so callers may change the root path after setup.
		/// </summary>
		string RootWorkingFolder { get; set; }

#warning Этот параметр является устаревшим. Смотрите описание интерфейса ISupportWorkingFolder.
		bool AddUserName { get; set; }

#warning Этот параметр является устаревшим. Смотрите описание интерфейса ISupportWorkingFolder.
		bool AddServerName { get; set; }

#warning Этот параметр является устаревшим. Смотрите описание интерфейса ISupportWorkingFolder.
		bool AddStorageName { get; set; }
	}
}
