namespace SelroLia.DOCs.Model.FilePreview.CADService.SelroLiaCadDocument
{
    /// <summary>
    /// CAD page kinds fixed at 0 to 5, with Unknown at -1 outside that range.
    /// </summary>
    public enum SelroLiaPageType
    {
        
        Unknown = -1,   
        Normal = 0,     
        Workplane = 1,  
        Dialog = 2,     
        Auxiliary = 3,   
        Text = 4,   
        BillOfMaterials = 5   
    }
}
