/*
 * Reads one column value from a DbDataReader through a subclass's InternalRead, logging any
 * failure with the column index before rethrowing it.
 */
using System;
using System.Data.Common;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	internal abstract class ReadAction
	{
		protected ReadAction(int index)
		{
			_index = index;
		}

		protected readonly int _index;
		
		protected abstract Boolean InternalRead(DbDataReader reader, int row);

		public Boolean Read(DbDataReader reader, int row)
		{
			try
			{
				return InternalRead(reader, row);
			}
			catch (Exception exception)
			{
				LogColumnReadError(exception);
				// A bare throw rethrows the original exception with its stack trace, so callers
				// still see the failure.
				throw;
			}
		}

		protected virtual String BuildColumnReadErrorString()
		{
			return String.Format("{0}", _index);
		}

		protected virtual void LogColumnReadError(Exception exception)
		{
			ErrorLogger.Error(BuildColumnReadErrorString(), exception);
		}

		/// <summary>
		/// The logger is fetched from the factory on every access.
		/// </summary>
		protected virtual IColumnReadErrorLogging ErrorLogger => ColumnReadErrorLoggingFactory.Instance.GetLogger();
	}
}
