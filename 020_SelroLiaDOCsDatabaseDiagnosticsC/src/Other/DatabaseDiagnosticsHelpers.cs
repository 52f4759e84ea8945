/*
 * Two argument-exception types for diagnostics errors; only DatabaseDiagnosticsException can also
 * wrap an inner exception.
 */
namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Other
{
	using System;

	class DatabaseDiagnosticsException : ArgumentException
	{
		internal DatabaseDiagnosticsException(String message) : 
			base(message)
		{
			
		}

		internal DatabaseDiagnosticsException(String message, Exception e) : 
			base(message, e)
		{

		}
	}

	class DdxException : ArgumentException
	{
		internal DdxException(String message) :
			base(message)
		{

		}
	}
}
