/*
 * Callback given a file path during import, answering with a bool.
 */
namespace SelroLia.DOCs.Model.References.Files
{
    public delegate bool ImportFileCallback(string filePath);
}
