/*
 * Carries a server item's numeric identifier and name for data-contract or binary serialization,
 * with ServerReferenceInfo declared as a known subtype.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Database.Profiler
{
    /// <summary>
	/// Информация о сервере и методе обращения к базе данных.
	/// </summary>
	[Serializable]
    [DataContract]
    [KnownType(typeof(ServerReferenceInfo))]
    public class ServerItemInfo : ICloneable
    {
		#region Конструкторы

        public ServerItemInfo() {}

        public ServerItemInfo(Int32 id)
        {
            Id = id;
        }


		#endregion

		#region Поля

		/// <summary>
		/// Идентификатор.
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual Int32 Id { get; set; }

		/// <summary>
		/// Наименование.
		/// </summary>
		[DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual String Name { get; set; }

		#endregion

		#region Клонирование

        /// <summary>
        /// Being virtual, it returns a plain ServerItemInfo unless a subclass overrides it.
        /// </summary>
        public virtual Object Clone()
        {
            // Copies Id and Name.
            return new ServerItemInfo(Id) { Name = Name };
        }
		#endregion

		#region Переопределение стандартных методов

        public override String ToString()
        {
            // Example: Id 5 and Name "Main" give "Main (ID:5)"; an Id of 0 or below gives an empty
            // string whatever the Name.
            return Id > 0 ? $"{Name} (ID:{Id})" : String.Empty;
        }
		#endregion
	}
}
