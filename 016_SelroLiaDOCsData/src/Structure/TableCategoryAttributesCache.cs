/*
 * Maps table names to category names, filled from TableCategoryAttribute on fields. The static
 * constructor scans only the assemblies already loaded when the class is first used. Assemblies
 * loaded later must be passed to RegisterAssemblyTableCategories. Registration and lookup both
 * lowercase the table name, so lookups ignore case.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using SelroLia.DOCs.Common.Collections;

namespace SelroLia.DOCs.Data.Structure
{
	public static class TableCategoryAttributesCache
	{
		/// <summary>
		/// The key is the category name, compared case-sensitively by the default comparer; the
		/// value is the set of lowercased table names in that category.
		/// </summary>
		private static ConcurrentDictionary<string, ConcurrentHashSet<string>> _categoryTables
			= new ConcurrentDictionary<string, ConcurrentHashSet<string>>();

		static TableCategoryAttributesCache()
		{
			RegisterAllDomainAssemblies();
		}

		public static void RegisterAllDomainAssemblies()
		{
			// Only assemblies whose full name starts with "SelroLia.DOCs" are scanned.
			var assemblies = AppDomain.CurrentDomain.GetAssemblies()
				.Where( x => x.FullName.StartsWith( "SelroLia.DOCs" ) ).ToList();
			foreach( var assembly in assemblies )
			{
				RegisterAssemblyTableCategories( assembly );
			}
		}

		public static void RegisterAssemblyTableCategories( System.Reflection.Assembly assembly )
		{
			if( assembly == null )
			{
				throw new ArgumentNullException( nameof( assembly ) );
			}
			// Only public fields are found, because GetMembers is called without binding flags.
			var fields = assembly.GetTypes()
				.SelectMany( type => type.GetMembers().Where( x => x.MemberType == System.Reflection.MemberTypes.Field ) )
					.Where( type => Attribute.IsDefined( type , typeof( TableCategoryAttribute ), false ) );
			foreach( var field in fields )
			{
				var attr = Attribute.GetCustomAttribute( field , typeof( TableCategoryAttribute ) )
					as TableCategoryAttribute;
				if( attr != null )
				{
					// A null TableName falls back to the field's own name.
					RegisterTableCategory( attr.CategoryName , attr.TableName ?? field.Name );
				}
			}
		}

		/// <summary>
		/// Регистрация привязки таблицы к категории.
		/// </summary>
		/// <param name="categoryName">Категория.</param>
		/// <param name="tableName">Таблица.</param>
		public static void RegisterTableCategory( string categoryName , string tableName )
		{
			if( String.IsNullOrEmpty( categoryName ) )
			{
				throw new ArgumentNullException( nameof( categoryName ) );
			}
			if( String.IsNullOrEmpty( tableName ) )
			{
				throw new ArgumentNullException( nameof( tableName ) );
			}
			_categoryTables.GetOrAdd( categoryName , category => new ConcurrentHashSet<string>() )
				.Add( tableName.ToLowerInvariant() );
		}
		/// <summary>
		/// Поиск категории таблицы.
		/// </summary>
		public static string FindTableCategory( string tableName )
		{
			if( String.IsNullOrEmpty( tableName ) )
			{
				throw new ArgumentNullException( nameof( tableName ) );
			}
			tableName = tableName.ToLowerInvariant();
			// If a table is registered under several categories, the result is whichever category
			// the dictionary enumerates first. For example, after "FilesHistory" is registered
			// under a category, looking up "FILESHISTORY" returns that category, and an
			// unregistered table returns an empty string.
			foreach( var pair in _categoryTables )
			{
				if( pair.Value.Contains( tableName ) )
				{
					return pair.Key;
				}
			}
			return String.Empty;
		}
	}
}
