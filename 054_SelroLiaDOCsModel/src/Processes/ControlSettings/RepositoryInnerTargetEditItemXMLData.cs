/*
 * Repository item settings that add a UseExceptions flag, which XmlSerializer omits from output
 * while it equals its default of false.
 */
using System.ComponentModel;

using SelroLia.DOCs.Model.Configuration.ControlSettings;

namespace SelroLia.DOCs.Model.Processes.ControlSettings
{
	public class RepositoryInnerTargetEditItemXMLData : SelroliaRepositoryItemXMLData
	{
		public RepositoryInnerTargetEditItemXMLData()
		{
		}

		[DefaultValue(false)]
		public bool UseExceptions { get; set; }
	}
}
