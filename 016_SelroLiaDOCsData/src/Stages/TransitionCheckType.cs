using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Stages
{
    /// <summary>
    /// Explicit codes; None skips all checks, Manual checks the right to move, Automatic checks the
    /// conditions.
    /// </summary>
    [DataContract]
    public enum TransitionCheckType
    {
        /// <summary>
        /// Переход разрешен без проверок
        /// </summary>
        [EnumMember]
        None = 0,

        /// <summary>
        /// Выполнить переход вручную. Проверить право на выполнение перехода
        /// </summary>
        [EnumMember]
        Manual = 1,

        /// <summary>
        /// Выполнить переход автоматически. Проверить условия выполнения перехода
        /// </summary>
        [EnumMember]
        Automatic = 2
    }
}
