/*
 * Logger contract: a Guid identifying the instance and a method that writes a text message.
 */
using System;

namespace SelroLia.DOCs.Common.Interfaces
{
	public interface ICommonLogger
	{
		Guid UniqueGuid { get; }
		void WriteMessage(string message);
	}
}
