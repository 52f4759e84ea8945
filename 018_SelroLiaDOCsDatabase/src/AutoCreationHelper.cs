using System;

using SelroLia.DOCs.Database.Extensions;

namespace SelroLia.DOCs.Database
{
	/// <summary>
	/// Provides methods for working with <see cref="AutoCreationAttribute"/>.
	/// </summary>
	public static class AutoCreationHelper
	{
		/// <summary>
		/// Checks whether automatic object creation.
		/// </summary>
		/// <param name="objectDescription">Object to check.</param>
		public static bool CanAutoCreate(object objectDescription)
		{
			// Null counts as creatable; without an attribute creation is also allowed.
			if (objectDescription == null)
				return true;

			// Enums are checked on the field of their value; other objects on their type.
			if (!(objectDescription is Enum val))
			{
				var attrs = (AutoCreationAttribute[])objectDescription.GetType().
					GetCustomAttributes(typeof(AutoCreationAttribute), false);

				return attrs.Length == 0 || attrs[0].AutoCreate;
			}
			// Flags combinations or undefined values give a name with no field, and GetField
			// returns null here.
			var attributes = (AutoCreationAttribute[])val.GetType().GetField(val.ToString()).
				GetCustomAttributes(typeof(AutoCreationAttribute), false);

			return attributes.Length == 0 || attributes[0].AutoCreate;
		}

		/// <summary>
		/// Supports the specified elements.
		/// </summary>
		/// <param name="val">Element.</param>
		/// <param name="databaseServerType">Database type to check.</param>
		/// <returns><c>true</c> if the database supports the specified element; otherwise, <c>false</c>.</returns>
		public static bool Supports(object val, DatabaseEngine databaseServerType)
		{
			// Null and objects without the attribute are treated as supported on every engine.
			if (val == null)
				return true;

			if (!(val is Enum enumVal))
			{
				var attrs = (DatabasePlatformAttribute[])val.GetType().
					GetCustomAttributes(typeof(DatabasePlatformAttribute), false);

				// Only the first attribute is consulted even though multiple are allowed.
				return attrs.Length == 0 || attrs[0].Supports(databaseServerType);
			}

			var attributes = (DatabasePlatformAttribute[])enumVal.GetType().GetField(enumVal.ToString()).
				GetCustomAttributes(typeof(DatabasePlatformAttribute), false);

			return attributes.Length == 0 || attributes[0].Supports(databaseServerType);
		}
	}
}
