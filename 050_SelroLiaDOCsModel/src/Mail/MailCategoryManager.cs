/*
 * Caches the mail categories fetched from the connection's mail server and stages local edits
 * until Save sends them. The list loads lazily on the first read of Categories or
 * GetCategoriesAsync. The add, remove and save methods use the field directly, so one of those
 * must be read first. Removed categories that already have a server Id wait in a deleted list.
 * Save sends the modified categories, plus the deleted ones flagged Deleted, and then Reload
 * merges fresh server data by Guid into the existing instances. The per-item methods call the
 * server at once, sending one request per item type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Resources.Strings;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Mail
{
	public class MailCategoryManager
	{
		private ServerConnection connection;
		private List<MailCategory> categories;
		/// <summary>
		/// Holds categories with a server Id that were removed locally and not yet saved. It is
		/// created on the first such removal and emptied by Reload.
		/// </summary>
		private List<MailCategory> deletedCategories;

		internal MailCategoryManager( ServerConnection connection )
		{
			this.connection = connection;
		}

		public ServerConnection Connection
		{
			get { return connection; }
		}

		public ReadOnlyCollection<MailCategory> Categories
		{
			get
			{
				// The sync and async getters share this field, so whichever runs first loads the
				// data and later calls reuse it.
				if( categories == null )
					categories = LoadCategories();
				// The wrapper is a view over the live list, so later adds and removes show through
				// it.
				return categories.AsReadOnly();
			}
		}

		public async Task<ReadOnlyCollection<MailCategory>> GetCategoriesAsync( CancellationToken cancellationToken )
		{
			if( categories == null )
				categories = await LoadCategoriesAsync( cancellationToken ).ConfigureAwait( false );
			return categories.AsReadOnly();
		}

		public MailCategory Find( int categoryId )
		{
			// Returns the first match, or null when nothing matches.
			return Categories.FirstOrDefault( c => c.Id == categoryId );
		}

		public MailCategory Find( Guid categoryId )
		{
			return Categories.FirstOrDefault( c => c.Guid == categoryId );
		}

		public MailCategory Find( string categoryName )
		{
			return Categories.FirstOrDefault( c => c.Name == categoryName );
		}

		#region Load

		private List<MailCategory> LoadCategories()
		{
			List<SelroLia.DOCs.Data.Mail.MailCategory> data = RequestProcessor.Handle<SelroLia.DOCs.Data.Mail.MailCategoryCollectionRequestResult>( connection.MailServer.GetCategories() ).Objects;
			return LoadCategoriesCore( data );
		}

		private async Task<List<MailCategory>> LoadCategoriesAsync( CancellationToken cancellationToken )
		{
			List<SelroLia.DOCs.Data.Mail.MailCategory> data = RequestProcessor.Handle<SelroLia.DOCs.Data.Mail.MailCategoryCollectionRequestResult>( await connection.MailServer.GetCategoriesAsync( cancellationToken ).ConfigureAwait( false ) ).Objects;
			return LoadCategoriesCore( data );
		}

		/// <summary>
		/// Wraps each server record in a model category bound to this connection, keeping the
		/// server's order.
		/// </summary>
		private List<MailCategory> LoadCategoriesCore( List<SelroLia.DOCs.Data.Mail.MailCategory> data )
		{
			List<MailCategory> list = new List<MailCategory>( data.Count );
			data.ForEach( d => list.Add( new MailCategory( connection, d ) ) );
			return list;
		}

		#endregion
		//-------------------------------------------------------------------------------------------------------------
		#region Edit

		public MailCategory CreateCategory()
		{
			return new MailCategory( connection ) { Name = Strings.Texts.NewCategory };
		}

		public bool AddCategory( MailCategory category )
		{
			// An Id above zero means the server already has the category. A new category with the
			// same name and colour as an existing one is also rejected.
			if( category.Id > 0 )
				return false;

			var existingCategory = categories.FirstOrDefault( o => o.Name == category.Name && o.Color == category.Color );
			if( existingCategory != null )
				return false;

			categories.Add( category );
			return true;
		}

		public MailCategory AddCategory( string name, int? color )
		{
			// An existing category with this name and colour is returned as is, so no duplicate is
			// made. For example, name "Work" with a null colour matches a stored "Work" whose
			// colour is null.
			var existingCategory = categories.FirstOrDefault( o => o.Name == name && o.Color == color );
			if( existingCategory != null )
				return existingCategory;

			// Restoring a pending deletion takes the category off the deleted list, so Save no
			// longer deletes it, and its Id is kept.
			if( deletedCategories != null )
				existingCategory = deletedCategories.FirstOrDefault( o => o.Name == name && o.Color == color );
			if( existingCategory != null )
			{
				deletedCategories.Remove( existingCategory );
				categories.Add( existingCategory );
				return existingCategory;
			}

			MailCategory category = new MailCategory( connection ) { Name = name, Color = color };
			categories.Add( category );

			return category;
		}

		private void RemoveCategory( MailCategory category )
		{
			// Unsaved categories, with Id zero or less, are simply dropped, because the server has
			// nothing to delete.
			if( categories.Remove( category ) && category.Id > 0 )
			{
				if( deletedCategories == null )
					deletedCategories = new List<MailCategory> { category };
				else
					deletedCategories.Add( category );
			}
		}

		public void RemoveCategories( IEnumerable<MailCategory> categories )
		{
			// The check runs before any removal, so either every category is removed or none is.
			if( !connection.IsAdministrator && categories.Any( c => c.IsPublic ) )
				throw new InvalidOperationException( Strings.Messages.AdministratorsOnlyDeleteCommonCategories );

			// Copying first lets callers pass a sequence backed by the cached list without
			// breaking the loop.
			foreach( var category in categories.ToList() )
				RemoveCategory( category );
		}

		public bool Save()
		{
			List<SelroLia.DOCs.Data.Mail.MailCategory> list = new List<SelroLia.DOCs.Data.Mail.MailCategory>();

			foreach( var category in categories )
			{
				if( category.IsModified )
					list.Add( category.ToServer() );
			}

			if( deletedCategories != null )
			{
				foreach( var category in deletedCategories )
				{
					SelroLia.DOCs.Data.Mail.MailCategory mailCategory = category.ToServer();
					mailCategory.Deleted = true;
					list.Add( mailCategory );
				}
			}

			// Reload follows the request to pick up server-assigned Ids and drop pending
			// deletions. The server's boolean is returned.
			SelroLia.DOCs.Data.Mail.BooleanRequestResult result = RequestProcessor.Handle<SelroLia.DOCs.Data.Mail.BooleanRequestResult>( connection.MailServer.SaveCategories( list ) );
			Reload();
			return result.Value;
		}

		public void AddCategory( MailCategory category, List<MailItem> items )
		{
			// A category needs a server Id before items can be tagged, so unsaved categories are
			// ignored silently.
			if( category.Id <= 0 )
				return;

			// Items are grouped by type, so three messages and two tasks make two requests.
			var groups = items.GroupBy( i => i.ItemType );
			foreach( var group in groups )
				RequestProcessor.Handle<SelroLia.DOCs.Data.Mail.RequestResult>( connection.MailServer.AddCategory( category.Id, group.Select( i => i.Id ).ToList(), group.Key ) );

			// Local item state changes only after every request has been handled.
			items.ForEach( i => i.Categories.Add( category ) );
		}

		public void RemoveCategory( MailCategory category, List<MailItem> items )
		{
			var groups = items.GroupBy( i => i.ItemType );
			foreach( var group in groups )
				RequestProcessor.Handle<SelroLia.DOCs.Data.Mail.RequestResult>( connection.MailServer.RemoveCategory( category.Id, group.Select( i => i.Id ).ToList(), group.Key ) );

			items.ForEach( i => i.Categories.Remove( category ) );
		}

		public void ClearCategories( List<MailItem> items )
		{
			var groups = items.GroupBy( i => i.ItemType );
			foreach( var group in groups )
				RequestProcessor.Handle<SelroLia.DOCs.Data.Mail.RequestResult>( connection.MailServer.ClearCategories( group.Select( i => i.Id ).ToList(), group.Key ) );

			items.ForEach( i => i.ClearCategories() );
		}

		#endregion
		//-------------------------------------------------------------------------------------------------------------
		#region Reload

		public void Reload()
		{
			// Pending deletions are discarded, so calling Reload before Save loses them.
			deletedCategories?.Clear();

			var categories = LoadCategories();
			var currentCategories = this.categories.ToArray();
			foreach( var category in currentCategories )
			{
				// Local categories the server does not return are removed, including unsaved new
				// ones.
				if( !categories.Any( c => c.Guid == category.Guid ) )
					this.categories.Remove( category );
			}

			foreach( var category in categories )
			{
				var currentCategory = this.categories.FirstOrDefault( c => c.Guid == category.Guid );
				// Matched instances are updated in place rather than replaced, so references held
				// elsewhere keep pointing at the current data.
				if( currentCategory != null )
					currentCategory.Update( category );
				else
					this.categories.Add( category );
			}
		}

		#endregion
	}
}
