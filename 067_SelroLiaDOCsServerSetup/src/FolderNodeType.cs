namespace SelroLia.DOCs.ServerSetup
{
    /// <summary>
    /// What a node of the server folder tree stands for; Empty is the placeholder child that gives
    /// a node not yet loaded its expand button.
    /// </summary>
    internal enum FolderNodeType
    {
        Empty,
        Server,
        Drive,
        Folder,
    }
}
