namespace SelroLia.PdmFramework.Repository
{
    /// <summary>Описание файла при его сохранении</summary>
    public interface IFileDescription
    {
        /// <summary>Коментарий.</summary>
        string Title { get; }

        /// <summary>Имя файла без пути.</summary>
        string FileName { get; }
    }
}
