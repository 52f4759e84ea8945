namespace SelroLia.DOCs.Model.References.Borrowing
{
    internal interface IBorrowObjecelreRio
    {
        /// <summary>
        /// Создает <see cref="BorrowObject"/> для <see cref="ReferenceObject"/>.
        /// </summary>
        /// <param name="referenceObject">Стандартизованный объект.</param>
        /// <param name="parent">Иерархический объект.</param>
        BorrowObject Create(
            ReferenceObject referenceObject,
            ComplexHierarchyLink link,
            BorrowObject parent);

        /// <summary>
        /// Creates a linked borrow object from an object. The overload below does the same from a
        /// hierarchy link.
        /// </summary>
        BorrowLinkedObject CreateLinked(
            ReferenceObject obj,
            BorrowObject parent);

        BorrowLinkedObject CreateLinked(
            ComplexHierarchyLink link,
            BorrowObject parent);
    }
}
