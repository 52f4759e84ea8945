/*
 * Creates a reference view provider for an owner that supports reference object hyperlinks, used
 * by a reminder dialog context menu.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References;
using SelroLia.DOCs.Model.Mail.Reminders;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Mail.Reminders;

public interface IReminderDialogContextMenuViewModelUI
{
	IReferenceViewProvider CreateViewProvider(ISupportReferenceObjectHyperlink owner);
}
