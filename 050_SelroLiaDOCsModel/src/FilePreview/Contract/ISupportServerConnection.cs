namespace SelroLia.DOCs.Model.FilePreview.Contract
{
    /// <summary>
    /// Gives a control its server connection and a switch for annotations.
    /// </summary>
    public interface ISupportServerConnection
    {
        void SetServerConnection(ServerConnection serverConnection, bool isAnnotationEnabled);
    }
}
