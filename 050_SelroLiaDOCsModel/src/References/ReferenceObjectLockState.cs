namespace SelroLia.DOCs.Model.References
{
    /// <summary>
    /// данный класс описывает состояние объекта справочника, который может находиться в захвате по чекауту или по локу или не быть в захвате
    /// используется в "Конструкторе пробок" для удобства и понятности разработчика
    /// </summary>
    public enum ReferenceObjectLockState
    {
        None,
        CheckedOutForAdd,
        CheckedOutForEdit,
        CheckedOutForDelete,
        LockedByCurrentUser,
        LockedByOtherUser
    }
}
