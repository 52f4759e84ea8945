/*
 * Runs numbered SQL scripts from one repository folder for the current database server. Each
 * constructor fixes the selection: every script, a single number compared with a range mode, an
 * inclusive min-to-max span, or an explicit list of numbers. Run filters the folder's scripts,
 * orders them, and executes each one separately with preprocessing. It returns early when the
 * folder is empty or when the ParameterGroups table is absent.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Queries;
using SelroLia.DOCs.DatabaseToolkit.Properties;
using SelroLia.DOCs.DatabaseToolkit.Setup;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.Database.Objects;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class MaintenanceScriptsAction : SetupAction
	{
		public MaintenanceScriptsAction( string folder )
		{
			this.folder = folder;
			this.range = ScriptNumbersRange.All;
		}

		/// <summary>
		/// minValue and maxValue both get scriptNumber, so single-bound modes such as Less or
		/// Greater compare against it, and Equal selects just that script.
		/// </summary>
		public MaintenanceScriptsAction( string folder, int scriptNumber, ScriptNumbersRange range )
		{
			this.folder = folder;
			this.range = range;
			this.minValue = scriptNumber;
			this.maxValue = scriptNumber;
		}

		/// <summary>
		/// For example, (folder, 5, 10) selects scripts 5 through 10 with both ends included.
		/// </summary>
		public MaintenanceScriptsAction( string folder, int minScriptNumber, int maxScriptNumber )
		{
			this.folder = folder;
			this.minValue = minScriptNumber;
			this.maxValue = maxScriptNumber;
			this.range = ScriptNumbersRange.InRangeIncludeBoth;
		}

		/// <summary>
		/// The range stays at its default value, because Run gives an explicit number list priority
		/// over any range.
		/// </summary>
		public MaintenanceScriptsAction( string folder, params int[] scriptNumbers )
		{
			this.folder = folder;
			this.numbers = new List<int>( scriptNumbers );
		}

		public override bool Visible
		{
			get
			{
				return true;
			}
		}

		public override string ToString()
		{
			return this.Name ?? Properties.Resources.MaintenanceScriptsAction;
		}

		protected override void Run(DatabaseSession session)
		{
			// Since && binds tighter than ||, this returns when the folder is null or empty. It
			// also returns when a non-All range comes with no numbers and neither bound set.
			if ( string.IsNullOrEmpty( this.folder ) || this.range != ScriptNumbersRange.All && ( this.numbers == null || this.numbers.Count == 0 ) && !this.minValue.HasValue && !this.maxValue.HasValue )
			{
				return;
			}

			DatabaseGateway gateway = session.Database;

			// Only .sql resources in the folder are kept, then narrowed to those WithNumbers
			// accepts, so later filtering and sorting work on numbered names.
			List<string> resourceNames = Repository.WithNumbers( Repository.GetResourceNames( gateway.DatabaseServer, this.folder, ".sql" ), this.folder );

			if ( this.numbers != null )
			{
				resourceNames = Repository.InList( resourceNames, this.folder, this.numbers );
			}
			else
			{
				switch ( this.range )
				{
					case ScriptNumbersRange.Less:
						// Single-bound modes use minValue only, with a missing value treated as 0.
						resourceNames = Repository.Less( resourceNames, this.folder, this.minValue.GetValueOrDefault( 0 ) );
						break;

					case ScriptNumbersRange.LessOrEqual:
						resourceNames = Repository.LessOrEqual( resourceNames, this.folder, this.minValue.GetValueOrDefault( 0 ) );
						break;

					case ScriptNumbersRange.Equal:
						resourceNames = Repository.InRange( resourceNames, this.folder, this.minValue.GetValueOrDefault( 0 ), this.minValue.GetValueOrDefault( 0 ), true, true );
						break;

					case ScriptNumbersRange.GreaterOrEqual:
						resourceNames = Repository.GreaterOrEqual( resourceNames, this.folder, this.minValue.GetValueOrDefault( 0 ) );
						break;

					case ScriptNumbersRange.Greater:
						resourceNames = Repository.Greater( resourceNames, this.folder, this.minValue.GetValueOrDefault( 0 ) );
						break;

					case ScriptNumbersRange.InRange:
						// InRange and its Include variants differ only in the two flags that tell
						// whether the min and max bounds are themselves included.
						resourceNames = Repository.InRange( resourceNames, this.folder, this.minValue.GetValueOrDefault( 0 ), this.maxValue.GetValueOrDefault( 0 ), false, false );
						break;

					case ScriptNumbersRange.InRangeIncludeMin:
						resourceNames = Repository.InRange( resourceNames, this.folder, this.minValue.GetValueOrDefault( 0 ), this.maxValue.GetValueOrDefault( 0 ), true, false );
						break;

					case ScriptNumbersRange.InRangeIncludeMax:
						resourceNames = Repository.InRange( resourceNames, this.folder, this.minValue.GetValueOrDefault( 0 ), this.maxValue.GetValueOrDefault( 0 ), false, true );
						break;

					case ScriptNumbersRange.InRangeIncludeBoth:
						resourceNames = Repository.InRange( resourceNames, this.folder, this.minValue.GetValueOrDefault( 0 ), this.maxValue.GetValueOrDefault( 0 ), true, true );
						break;
				}
			}

			// Only range-based selections are sorted with ResourceNamesComparer; a number list
			// keeps the order that InList returns.
			if ( this.numbers == null )
			{
				resourceNames.Sort( new Repository.ResourceNamesComparer( this.folder ) );
			}

			// This check runs after the selection, so a database without the ParameterGroups table
			// executes none of the chosen scripts.
			if ( !TableExistsQuery.TableExists( SystemTable.ParameterGroups.EnumToString(), session.Database, RDBMSItemType.IsTable ) )
			{
				return;
			}

			foreach ( string resourceName in resourceNames )
			{
				string sql = Repository.GetQuery( gateway.DatabaseServer, resourceName );

				// Each script gets its own FixValue scope on CommandTimeout with 3600, so every
				// execution runs inside it.
				using ( new FixValue<int>( gateway, "CommandTimeout", 3600 ) )
				{
					sql = gateway.Preprocessor.PreprocessSql( sql );

					gateway.ExecuteNonQuery( sql );
				}
			}
		}

		private string folder;
		private List<int> numbers;
		private ScriptNumbersRange range;
		private int? minValue;
		private int? maxValue;
	}
}
