/*
 * Declares a synchronization command's name, icon and icon name, and whether the command is
 * enabled for an array of selected project elements.
 */
using SelroLia.DOCs.Model.Operations.Synchronization.SyncObject;
using SelroLia.DOCs.References.ProjectManagement;

namespace SelroLia.DOCs.Model.Operations.Synchronization
{
    public interface ISynchronizationCommandLogicBase
    {
        string Name { get; }

        IconImage Icon { get; }

        string IconName { get; }

        bool IsEnabled(ProjectElement[] selectedObjects);
    }
}
