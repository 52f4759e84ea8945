/*
 * Repository item whose open behaviour is a settable delegate that receives a progress step.
 */
using System;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References.Files;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.Controls.RepositoryManager
{
	public interface ICRepositoryItemHyperlinkEdit : IRepositoryItem
	{
		Action<IProgressStep> OpenAction { get; set; }
	}
}
