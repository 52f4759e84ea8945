using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Notification
{
    /// <summary>
    /// Делегат для обработки событий, вызванных серией событий представления справочника на стороне сервера
    /// </summary>
    public delegate void ReferenceChangedCallback(int referenceId, ChangeType changeType, int clientView);
}
