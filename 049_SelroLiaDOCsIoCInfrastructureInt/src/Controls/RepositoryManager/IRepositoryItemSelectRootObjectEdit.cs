/*
 * Repository item that gets its reference through a settable delegate instead of a stored value.
 */
using System;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.Controls.RepositoryManager
{
	public interface IRepositoryItemSelectRootObjectEdit : IRepositoryItem
	{
		Func<Reference> GetReference { get; set; }
	}
}
