/*
 * Lists the categories of created objects and declares ObjectCreate, which takes a type, a
 * category and an optional description and has an empty body.
 */
using System;

namespace SelroLia.DOCs.Common.Log
{
	public enum CreatedObjectCategory
	{
		WinForm,
		WPF,
		Control
	}
	public static class LoggingObjectCreation
	{
		public static void ObjectCreate( Type objectType, CreatedObjectCategory objectCategory, String description = "" )
		{
		}
	}
}
