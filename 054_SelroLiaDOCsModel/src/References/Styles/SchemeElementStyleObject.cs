namespace SelroLia.DOCs.Model.References.Styles
{
    /// <summary>
    /// Представляет тип ссылочного объекта "Стиль элементов схемы".
    /// </summary>
    public class SchemeElementStyleObject : StylesReferenceObject
    {
        /// <summary>
        /// Создает новый экземпляр <see cref="SchemeElementStyleObject"/>.
        /// </summary>
        /// <param name="reference">Ссылочный справочник, к которому будет относиться создаваемый ссылочный объект.</param>
        internal SchemeElementStyleObject(StylesReference reference) : base(reference)
        {
        }
    }
}
