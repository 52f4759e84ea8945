namespace SelroLia.DOCs.WCF.Communication {
	/// <summary>
	/// Класс передачи данных
	/// </summary>
	internal sealed class TransferData<T> {
		/// <summary>
		/// Данные.
		/// </summary>
		public readonly T Data;

		/// <summary>
		/// Инициализирует экземпляр <see cref="TransferData{T}"/>.
		/// </summary>
		/// <param name="data">Данные.</param>
		public TransferData(T data)=>Data=data;

		/// <summary>
		/// Инициализирует экземпляр <see cref="TransferData{T}"/>.
		/// </summary>
		/// <param name="data">Данные.</param>
		public TransferData(object data) => Data=(T)data;
	}
}
