using System.Collections.Generic;

namespace SelroLia.DOCs.Model.Macros.ObjectModel.DataExchange
{
    /// <summary>
    /// Возвращает <see cref="DataExchangeResultsAccessor">DataExchangeResultsAccessor</see> по результатам вызова метода <see cref="IDataExchangeAccessor.Run(DataExchangeRunSettings)">Run</see>.
    /// </summary>
    public interface IDataExchangeAccessor
    {
        /// <summary>
        /// Запускает операцию обмена данными с заданными настройками.
        /// </summary>
        /// <param name="runSettings">Настройки запуска операции обмена данными</param>
        /// <returns>Возвращает результат операции обмена данными.</returns>
        DataExchangeResultsAccessor Run(DataExchangeRunSettings runSettings);

        /// <summary>
        /// Transfer overload, with its own settings and result types.
        /// </summary>
        DataTransferResultsAccessor Run(DataTransferRunSettings runSettings);

        /// <summary>
        /// Makes one transfer result from a list of results.
        /// </summary>
        DataTransferResultsAccessor From(MacroContext context, List<DataTransferResultsAccessor> results);

		/// <summary>
		/// Connects to the named server for the context.
		/// </summary>
		MasterServerMacroProvider Connect(MacroContext context, string server);
    }
}
