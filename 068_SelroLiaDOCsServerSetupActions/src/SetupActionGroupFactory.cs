/*
 * Builds a group of create or update steps from the values 0 to count-1 of an enum, keeping only
 * those AutoCreationHelper allows for the engine. When databaseVersion is non-zero, each value's
 * name must end in "_" plus a version number. Only versions newer than the database are kept, and
 * UpdateDatabaseObjectAction steps are made; otherwise CreateDatabaseObjectAction steps are made
 * from the resource.
 */
using System;
using System.Linq;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Objects;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public static class SetupActionGroupFactory
	{
		public static SetupActionGroup CreateSetupActionGroup<TActionEnum>(int count, string resource, DatabaseEngine engine, bool checkExistence = false)
		{
			// This overload builds a hidden group with version 0, so only create steps are
			// produced.
			return CreateSetupActionGroup<TActionEnum>(Strings.Texts.CreatingSystemObjects, false, count, resource, engine, 0, checkExistence);
		}

		public static SetupActionGroup CreateSetupActionGroup<TActionEnum>(string name, bool visible, int count, string resource, DatabaseEngine engine, int databaseVersion, bool checkExistence = false)
		{
			var group = new SetupActionGroup(name, visible);
			for (int i = 0; i < count; i++)
			{
				// Unboxing a boxed int to TActionEnum works only for an int-based enum; other
				// types throw InvalidCastException.
				var value = (TActionEnum)(object)i;

				if (!AutoCreationHelper.CanAutoCreate(value) || !AutoCreationHelper.Supports(value, engine))
				{
					continue;
				}

				if (databaseVersion != 0)
				{
					// For example, a value named X_180002000 against database version 180001000 is
					// kept. A last segment that is not a number throws FormatException.
					int itemVersion = int.Parse(value.ToString().Split('_').Last());
					if (itemVersion <= databaseVersion)
					{
						continue;
					}

					if (itemVersion > 180003000)
					{
						// An item newer than the built-in maximum version aborts building the
						// whole group.
						throw new InvalidOperationException(string.Format(Strings.Texts.UpdatingGreaterVersionError, value, 180003000));
					}
				}

				var type = RDBMSItemType.UnknownRDBMSItem;
				var name2 = string.Empty;
				if (checkExistence)
				{
					// Name and object type are filled only for the existence check; otherwise they
					// stay empty and unknown.
					name2 = value.ToString();
					type = GetRdbmsItemType(value);
				}

				CreateDatabaseObjectAction<TActionEnum> action = databaseVersion != 0
					? new UpdateDatabaseObjectAction<TActionEnum>(value, engine)
					{
						SkipActionIfItemExists = checkExistence,
					}
					: new CreateDatabaseObjectAction<TActionEnum>(value, resource, engine, name2, type)
					{
						SkipActionIfItemExists = checkExistence,
					};
				group.Add(action);
			}

			return group;
		}

		private static RDBMSItemType GetRdbmsItemType<TActionEnum>(TActionEnum value)
		{
			// The type patterns match only when TActionEnum is one of these three enum types.
			return value switch
			{
				ScalarFunctions _ => RDBMSItemType.IsScalarFunction,
				TableFunctions _ => RDBMSItemType.IsTableFunction,
				StoredProcedures _ => RDBMSItemType.IsProcedure,
				_ => RDBMSItemType.UnknownRDBMSItem,
			};
		}
	}
}
