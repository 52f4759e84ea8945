/*
 * Fetches icon bytes from the server for a batch of objects of one IconType, keyed either by
 * integer id or by Guid, and converts them to IconImage values. Each public method fixes the
 * IconType and forwards to one of four private loaders: Load or LoadAsync, each with an int and a
 * Guid overload. These loaders skip the server call when the key collection is empty. Otherwise
 * they call connection.Server and build a new dictionary in which null or empty byte data becomes
 * a null image. The synchronous and asynchronous paths apply the same conversion rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Model.Connection
{
	/// <summary>
	/// Holds no state; each call receives the connection it should use.
	/// </summary>
	public static class IconsLoader
	{
		// Синхронные методы

		#region Загрузка иконок объектов, расширяющих функциональность КД

		public static Dictionary<int, IconImage> LoadParameterGroupIcons( ServerConnection connection, ICollection<int> objectIds )
		{
			// These integer-id wrappers differ only in the IconType passed to Load. Callers must
			// supply a non-null collection, because Load reads objectIds.Count before anything
			// else.
			return Load( connection, IconType.ParameterGroup, objectIds );
		}

		public static Dictionary<int, IconImage> LoadClassObjectIcons( ServerConnection connection, ICollection<int> objectIds )
		{
			return Load( connection, IconType.ClassObject, objectIds );
		}

		public static Dictionary<int, IconImage> LoadCatalogFolderIcons( ServerConnection connection, ICollection<int> objectIds )
		{
			return Load( connection, IconType.CatalogFolder, objectIds );
		}

		public static Dictionary<int, IconImage> LoadDialogGroupIcons( ServerConnection connection, ICollection<int> objectIds )
		{
			return Load( connection, IconType.DialogGroup, objectIds );
		}

		public static Dictionary<int, IconImage> LoadDialogPageIcons( ServerConnection connection, ICollection<int> objectIds )
		{
			return Load( connection, IconType.DialogPage, objectIds );
		}

		public static Dictionary<int, IconImage> LoadWorkingPageIcons( ServerConnection connection, ICollection<int> objectIds )
		{
			return Load( connection, IconType.WorkingPage, objectIds );
		}

		#endregion

		#region Загрузка иконок объектов, расширяющих функциональность КД по их глобальным идентификаторам

		/// <summary>
		/// The Guid overloads mirror the integer ones. Overload resolution on the key type sends
		/// them to the Guid Load, which queries GetIconsByGuid instead of GetIcons.
		/// </summary>
		public static Dictionary<Guid, IconImage> LoadParameterGroupIcons( ServerConnection connection, ICollection<Guid> objectGuids )
		{
			return Load( connection, IconType.ParameterGroup, objectGuids );
		}

		public static Dictionary<Guid, IconImage> LoadClassObjectIcons( ServerConnection connection, ICollection<Guid> objectGuids )
		{
			return Load( connection, IconType.ClassObject, objectGuids );
		}

		public static Dictionary<Guid, IconImage> LoadCatalogFolderIcons( ServerConnection connection, ICollection<Guid> objectGuids )
		{
			return Load( connection, IconType.CatalogFolder, objectGuids );
		}

		public static Dictionary<Guid, IconImage> LoadDialogGroupIcons( ServerConnection connection, ICollection<Guid> objectGuids )
		{
			return Load( connection, IconType.DialogGroup, objectGuids );
		}

		public static Dictionary<Guid, IconImage> LoadDialogPageIcons( ServerConnection connection, ICollection<Guid> objectGuids )
		{
			return Load( connection, IconType.DialogPage, objectGuids );
		}

		public static Dictionary<Guid, IconImage> LoadWorkingPageIcons( ServerConnection connection, ICollection<Guid> objectGuids )
		{
			return Load( connection, IconType.WorkingPage, objectGuids );
		}

		#endregion

		/// <summary>
		/// This is the shared integer-key loader behind all six synchronous id wrappers.
		/// </summary>
		private static Dictionary<int, IconImage> Load( ServerConnection connection, IconType type, ICollection<int> objectIds )
		{
			// An empty request returns an empty dictionary with no server round trip. Otherwise
			// the result holds exactly the keys present in the dictionary the server returned.
			Dictionary<int, byte[]> icons = objectIds.Count == 0 ? new Dictionary<int, byte[]>() : connection.Server.GetIcons( type, objectIds );

			// Null or zero-length bytes become a null image instead of reaching GetIconImage. For
			// example, server data {5: icon bytes, 7: empty array} yields {5: IconImage, 7: null}.
			// The keys come from a dictionary, so ToDictionary cannot hit a duplicate key.
			return icons.ToDictionary( k => k.Key, k => ( k.Value == null || k.Value.Length == 0 ) ? null : IconImage.GetIconImage( k.Value ) );
		}

		/// <summary>
		/// This follows the same steps as the integer loader, but it is keyed by Guid.
		/// </summary>
		private static Dictionary<Guid, IconImage> Load( ServerConnection connection, IconType type, ICollection<Guid> objectGuids )
		{
			Dictionary<Guid, byte[]> icons = objectGuids.Count == 0 ? new Dictionary<Guid, byte[]>() : connection.Server.GetIconsByGuid( type, objectGuids );

			return icons.ToDictionary( k => k.Key, k => ( k.Value == null || k.Value.Length == 0 ) ? null : IconImage.GetIconImage( k.Value ) );
		}

		#region Асинхронные методы

		#region Загрузка иконок объектов, расширяющих функциональность КД

		/// <summary>
		/// The asynchronous wrappers return LoadAsync's task without awaiting it. Because LoadAsync
		/// is async, even a null collection surfaces as a faulted task when the caller awaits it.
		/// </summary>
		public static Task<Dictionary<int, IconImage>> LoadParameterGroupIconsAsync( ServerConnection connection, ICollection<int> objectIds )
		{
			return LoadAsync( connection, IconType.ParameterGroup, objectIds );
		}

		public static Task<Dictionary<int, IconImage>> LoadClassObjectIconsAsync( ServerConnection connection, ICollection<int> objectIds )
		{
			return LoadAsync( connection, IconType.ClassObject, objectIds );
		}

		public static Task<Dictionary<int, IconImage>> LoadCatalogFolderIconsAsync( ServerConnection connection, ICollection<int> objectIds )
		{
			return LoadAsync( connection, IconType.CatalogFolder, objectIds );
		}

		public static Task<Dictionary<int, IconImage>> LoadDialogGroupIconsAsync( ServerConnection connection, ICollection<int> objectIds )
		{
			return LoadAsync( connection, IconType.DialogGroup, objectIds );
		}

		public static Task<Dictionary<int, IconImage>> LoadDialogPageIconsAsync( ServerConnection connection, ICollection<int> objectIds )
		{
			return LoadAsync( connection, IconType.DialogPage, objectIds );
		}

		public static Task<Dictionary<int, IconImage>> LoadWorkingPageIconsAsync( ServerConnection connection, ICollection<int> objectIds )
		{
			return LoadAsync( connection, IconType.WorkingPage, objectIds );
		}

		#endregion

		#region Загрузка иконок объектов, расширяющих функциональность КД по их глобальным идентификаторам

		/// <summary>
		/// These asynchronous Guid wrappers forward to the Guid overload of LoadAsync.
		/// </summary>
		public static Task<Dictionary<Guid, IconImage>> LoadParameterGroupIconsAsync( ServerConnection connection, ICollection<Guid> objectGuids )
		{
			return LoadAsync( connection, IconType.ParameterGroup, objectGuids );
		}

		public static Task<Dictionary<Guid, IconImage>> LoadClassObjectIconsAsync( ServerConnection connection, ICollection<Guid> objectGuids )
		{
			return LoadAsync( connection, IconType.ClassObject, objectGuids );
		}

		public static Task<Dictionary<Guid, IconImage>> LoadCatalogFolderIconsAsync( ServerConnection connection, ICollection<Guid> objectGuids )
		{
			return LoadAsync( connection, IconType.CatalogFolder, objectGuids );
		}

		public static Task<Dictionary<Guid, IconImage>> LoadDialogGroupIconsAsync( ServerConnection connection, ICollection<Guid> objectGuids )
		{
			return LoadAsync( connection, IconType.DialogGroup, objectGuids );
		}

		public static Task<Dictionary<Guid, IconImage>> LoadDialogPageIconsAsync( ServerConnection connection, ICollection<Guid> objectGuids )
		{
			return LoadAsync( connection, IconType.DialogPage, objectGuids );
		}

		public static Task<Dictionary<Guid, IconImage>> LoadWorkingPageIconsAsync( ServerConnection connection, ICollection<Guid> objectGuids )
		{
			return LoadAsync( connection, IconType.WorkingPage, objectGuids );
		}

		#endregion

		/// <summary>
		/// This is the async counterpart of the integer Load, with the same empty-input shortcut
		/// and null-for-empty conversion.
		/// </summary>
		private static async Task<Dictionary<int, IconImage>> LoadAsync( ServerConnection connection, IconType type, ICollection<int> objectIds )
		{
			// ConfigureAwait(false) lets the conversion after the server call continue without
			// returning to the caller's synchronization context. The caller's own await of the
			// returned task still follows the caller's context.
			Dictionary<int, byte[]> icons = ( objectIds.Count == 0 ) ? new Dictionary<int, byte[]>() : await connection.Server.GetIconsAsync( type, objectIds ).ConfigureAwait( false );

			// This runs on whichever thread resumed after the server call, and it calls
			// GetIconImage there for every non-empty entry.
			return icons.ToDictionary( k => k.Key, k => ( k.Value == null || k.Value.Length == 0 ) ? null : IconImage.GetIconImage( k.Value ) );
		}

		/// <summary>
		/// This is the async Guid loader; it fetches through GetIconsByGuidAsync.
		/// </summary>
		private static async Task<Dictionary<Guid, IconImage>> LoadAsync( ServerConnection connection, IconType type, ICollection<Guid> objectGuids )
		{
			Dictionary<Guid, byte[]> icons = ( objectGuids.Count == 0 ) ? new Dictionary<Guid, byte[]>() : await connection.Server.GetIconsByGuidAsync( type, objectGuids ).ConfigureAwait( false );

			return icons.ToDictionary( k => k.Key, k => ( k.Value == null || k.Value.Length == 0 ) ? null : IconImage.GetIconImage( k.Value ) );
		}

		#endregion
	}
}
