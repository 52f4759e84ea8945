/*
 * A list of commands with bulk add, inserts placed before or after a command found by its Guid or
 * at the front, a Guid lookup, removal by command type and sorting by alignment.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Commands;

public interface ICommandsList : IList<IBaseCommand>
{
	void AddRange(IEnumerable<IBaseCommand> commands);

	void InsertAfter(IBaseCommand command, Guid commandId);
	void InsertAfter(IEnumerable<IBaseCommand> commands, Guid commandId);

	void InsertBefore(IBaseCommand command, Guid commandId);
	void InsertBefore(IEnumerable<IBaseCommand> commands, Guid commandId);

	void InsertFirst(IBaseCommand command);

	void InsertFirst(IEnumerable<IBaseCommand> commands);

	bool Contains(Guid commandId);

	/// <summary>
	/// Chooses the commands to remove by the generic type argument, not by instance.
	/// </summary>
	void RemoveCommand<T>() where T : IBaseCommand;

	void SortByAlignment();
}
