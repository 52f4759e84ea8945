using System;

namespace SelroLia.DOCs.Model.Configuration
{
    /// <summary>
    /// Id is 0, so an unset mode means serialization by Id.
    /// </summary>
    public enum ObjectSerializationMode
    {
        /// <summary>
        /// Идентификатор
        /// </summary>
        Id = 0,

        /// <summary>
        /// Гуид
        /// </summary>
        Guid = 1,
        
        /// <summary>
        /// Название
        /// </summary>
        Name = 2
    }
}
