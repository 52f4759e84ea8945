namespace SelroLia.DOCs.Model.Access
{
	/// <summary>
	/// Команда группы доступа.
	/// </summary>
	public class AccessGroupCommand
	{
		/// <summary>
		/// The state may be NotSet here; the owning group keeps NotSet commands in its list only
		/// after loading from the source.
		/// </summary>
		internal AccessGroupCommand(AccessCommand command, AccessCommandState state)
		{
			Command = command;
			State = state;
		}

		/// <summary>
		/// Команда.
		/// </summary>
		public AccessCommand Command { get; }

		/// <summary>
		/// Состояние команды.
		/// </summary>
		public AccessCommandState State { get; internal set; }

		/// <summary>
		/// Преобразует команду в строку.
		/// </summary>
		/// <returns>Возвращает имя команды.</returns>
		public override string ToString()
		{
			// Command must not be null, or ToString throws.
			return Command.Name;
		}
	}
}
