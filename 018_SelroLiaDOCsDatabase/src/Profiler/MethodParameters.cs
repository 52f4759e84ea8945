using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Database.Profiler
{
	/// <summary>
	/// Хранит список параметров метода загрузки объектов.
	/// </summary>
	public class MethodParameters
	{
        /// <summary>
        /// Ссылочный объект.
        /// </summary>
        public int? ReferenceId { get; set; }
        
		/// <summary>
        /// Идентификаторы групп параметров. 
        /// </summary>
		public int[] ParameterGroupIds { get; set; }

		/// <summary>
        /// Идентификаторы возвращаемых параметров.
        /// </summary>
		public int[] Parameters { get; set; }

		/// <summary>
        /// Настройки загрузки.
        /// </summary>
		public ObjectLoadSettings Settings { get; set; }
	}
}
