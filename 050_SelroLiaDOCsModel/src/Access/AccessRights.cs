using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Model.Access;
using SelroLia.DOCs.Model.References;

// In the model's root namespace: the files that check commands import SelroLia.DOCs.Data too,
// whose AccessRights (an object's rights record) this name would otherwise clash with.
namespace SelroLia.DOCs.Model
{
	/// <summary>
	/// Проверка прав текущего пользователя на выполнение команд; ответ даёт сервер.
	/// </summary>
	public static class AccessRights
	{
		/// <summary>
		/// Разрешена ли системная команда текущему пользователю.
		/// </summary>
		public static bool IsCommandAllowed(ServerConnection connection, AccessCommand command)
		{
			if (connection == null)
				throw new ArgumentNullException(nameof(connection));
			if (command == null)
				throw new ArgumentNullException(nameof(command));

			return connection.Server.IsCommandAllowed(command.Id, 0, 0, 0);
		}

		public static async ValueTask<bool> IsCommandAllowedAsync(ServerConnection connection, AccessCommand command, CancellationToken token = default)
		{
			if (connection == null)
				throw new ArgumentNullException(nameof(connection));
			if (command == null)
				throw new ArgumentNullException(nameof(command));

			return await connection.Server.IsCommandAllowedAsync(command.Id, 0, 0, 0, token).ConfigureAwait(false);
		}

		/// <summary>
		/// Разрешена ли команда в справочнике.
		/// </summary>
		public static bool IsCommandAllowed(AccessCommand command, ReferenceInfo reference)
		{
			if (command == null)
				throw new ArgumentNullException(nameof(command));
			if (reference == null)
				throw new ArgumentNullException(nameof(reference));

			return reference.Connection.Server.IsCommandAllowed(command.Id, reference.Id, 0, 0);
		}

		public static async ValueTask<bool> IsCommandAllowedAsync(AccessCommand command, ReferenceInfo reference, CancellationToken token = default)
		{
			if (command == null)
				throw new ArgumentNullException(nameof(command));
			if (reference == null)
				throw new ArgumentNullException(nameof(reference));

			return await reference.Connection.Server.IsCommandAllowedAsync(command.Id, reference.Id, 0, 0, token).ConfigureAwait(false);
		}

		/// <summary>
		/// Разрешена ли команда для объекта справочника.
		/// </summary>
		public static bool IsCommandAllowed(AccessCommand command, ReferenceObject referenceObject)
		{
			if (command == null)
				throw new ArgumentNullException(nameof(command));
			if (referenceObject == null)
				throw new ArgumentNullException(nameof(referenceObject));

			var reference = referenceObject.Reference;

			return reference.Connection.Server.IsCommandAllowed(command.Id, reference.Id, referenceObject.Id, 0);
		}

		/// <summary>
		/// Разрешены ли для объекта справочника все указанные команды.
		/// </summary>
		public static bool IsCommandAllowed(IEnumerable<AccessCommand> commands, ReferenceObject referenceObject)
		{
			if (commands == null)
				throw new ArgumentNullException(nameof(commands));

			foreach (var command in commands)
			{
				if (!IsCommandAllowed(command, referenceObject))
					return false;
			}

			return true;
		}
	}
}
