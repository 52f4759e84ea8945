/*
 * Reads query results in pages through the IEnumerator pattern, and can also just count rows
 * instead of loading them. MoveNext opens a database session and runs the built select query,
 * either through a count-only path or by opening a data reader. It then fills one collection of up
 * to PageSize accepted rows per call. When the reader runs out, the ExecuteNextQuery override or
 * the else-group index decides whether another query follows. When no reader stays open,
 * post-queries run, state is cleared and the session ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	public abstract class PageReader<TCollection> : Gateway, IEnumerator<TCollection> where TCollection : class
	{
		private DbDataReader _reader;
		private TCollection _objects;
		/// <summary>
		/// Starts true so that the first MoveNext runs the query; it stays false while an open
		/// reader is still being paged.
		/// </summary>
		private bool _executeNextQuery = true;
		protected bool _returnEmpty;
		private bool _continueReader;

		protected abstract SelectQueryBuilder BuildSelectQuery();
		protected abstract TCollection CreateCollection( int size );
		protected abstract bool ReadRow( DbDataReader reader, TCollection objects );
		protected virtual void ReleaseReader()
		{
			if(_reader == null)
				return;

			_reader.Dispose();
			_reader = null;
		}

		protected PageReader( DatabaseGateway database, ClientSessionData session ) : base( database, session )
		{
		}

		protected PageReader( Gateway gateway ) : base( gateway )
		{
		}

		public int ElseItemIndex { get; set; }
		public TermGroup ElseGroup { get; set; }
		public TermGroup ElseGroupInFilter { get; set; }

		public bool CountOnlyMode { get; set; }
		public int TotalCount { get; set; }

		/// <summary>
		/// Количество объектов в одной порции.
		/// </summary>
		public virtual int PageSize => 1000;

		/// <summary>
		/// Начальная ёмкость коллекции объектов (может применяться не во всех наследниках).
		/// </summary>
		public virtual int Capacity => 64;

		/// <summary>
		/// Calls MoveNext recursively until it returns false, one stack frame per step. TotalCount
		/// only grows on the count-only path, so without CountOnlyMode this returns whatever
		/// TotalCount already held.
		/// </summary>
		public int ReadCount()
		{
			var hasPages = this.MoveNext();

			return !hasPages
				? this.TotalCount
				: this.ReadCount();
		}

		protected virtual void BeforeCreateReader()
		{
		}

		#region IEnumerator
		public TCollection Current => this._objects;

		public void Dispose()
		{
			this.Dispose( true );
			GC.SuppressFinalize( this );
		}

		protected virtual void Dispose( bool disposing )
		{
			if(disposing)
			{
				this.ReleaseReader();
				this._reader?.Dispose();
			}
		}

		object IEnumerator.Current => this.Current;

		public bool MoveNext()
		{
			// Once set, whether before the call or by BuildSelectQuery, every call yields an empty
			// collection and false without touching the database.
			if(this._returnEmpty)
			{
				this._objects = this.CreateCollection( 0 );
				return false;
			}

			if(!this._continueReader && !this._executeNextQuery)
				return false;

			try
			{
				if(this._executeNextQuery)
				{
					this.Database.BeginSession();

					if(!this.ExecuteQuery())
						return false;
				}

				// Paging an already open reader skips the query step and only reads the next page.
				if(this._continueReader && this.ReadObjects())
					return true;
			}
			catch
			{
				this._continueReader = false;
				this.ReleaseReader();
				throw;
			}
			finally
			{
				// Also runs on the call that returned the last page, because ReadObjects clears
				// _continueReader once the reader has been released.
				if(!this._continueReader)
				{
					this.ExecutePostQueries();
					this.ClearState();
					this.Database.EndSession();
				}
			}

			// Reached when no rows were read, or on the count-only path. True means another query
			// is pending, even though Current may then be empty.
			return this._executeNextQuery;
		}
		#endregion

		internal virtual bool ExecuteNextQuery()
		{
			return false;
		}

		private bool ExecuteQuery()
		{
			if(!this.OnReaderOpening())
				return false;

			var query = this.BuildSelectQuery();
			if(this._returnEmpty)
			{
				this._objects = this.CreateCollection( 0 );
				return false;
			}

			// For example, 45 fields with a CommandTimeout of 30 gives 3 × 30 = 90, capped to 60
			// if the session timeout is 60. With 10 fields, 10 / 15 is 0, raised to 1, which gives
			// 30.
			var currentTimeout = Math.Max( query.FieldCount / 15, 1 ) * this.Database.CommandTimeout;
			var sessionTimeout = (int)this.Session.OperationTimeout.TotalSeconds;
			var timeout = sessionTimeout > 0
				? Math.Min( sessionTimeout, currentTimeout )
				: currentTimeout;
			using(new FixValue<int>( this.Database, "CommandTimeout", timeout, true ))
			{
				var compositeQuery = query.TopParent as NonRecursiveCompositeQueryBuilder;

				this.BeforeExecutePreQueries();
				this.ExecutePreQueries();

				if(this.CountOnlyMode)
				{
					// Any query other than a single MAX(...) field is switched to an existence
					// check before its integer results are summed into TotalCount.
					if(query.FieldCount != 1 || !(query.Fields[0].Name.StartsWith( "MAX(", StringComparison.OrdinalIgnoreCase )))
						query.SelectMode = SelectMode.CheckExistence;

					this._objects = this.CreateCollection( 0 );
					var totalRowCount = compositeQuery != null
						? compositeQuery.ExecuteList<int>().Sum()
						: query.ExecuteList<int>().Sum();

					this.TotalCount += totalRowCount;

					this._executeNextQuery = this.ExecuteNextQuery()
						|| this.ElseItemIndex > 0 && this.ElseItemIndex < this.ElseGroup.Items.Count;
					this._continueReader = false;
					return this._executeNextQuery;
				}

				this.BeforeCreateReader();
				this._reader = compositeQuery != null
					? compositeQuery.ExecuteReader()
					: query.ExecuteReader();


				this._continueReader = true;
				this._executeNextQuery = false;
				return true;
			}
		}

		private bool ReadObjects()
		{
			this._objects = this.ReadPage( out var count );
			if(count > 0)
			{
				ProcessPage( this._objects );

				// ReadPage releases the reader when Read returns false, so a null reader means
				// this page was the last from this query.
				this._continueReader = this._reader != null;
				if(this._continueReader)
				{
					this._executeNextQuery = false;
				}
				else
				{
					this._executeNextQuery = this.ExecuteNextQuery()
						|| this.ElseItemIndex > 0 && this.ElseItemIndex < this.ElseGroup.Items.Count;
					if(!this._executeNextQuery)
						this.AfterReadPage();
				}
				return true;
			}

			this._continueReader = false;
			this._executeNextQuery = this.ExecuteNextQuery()
				|| this.ElseItemIndex > 0 && this.ElseItemIndex < this.ElseGroup.Items.Count;

			if(!this._executeNextQuery)
				this.AfterReadPage();

			return false;
		}

		protected virtual void ProcessPage<T>( T collection ) where T : TCollection
		{
		}

		protected virtual void AfterReadPage()
		{
		}

		public virtual void Reset()
		{
			this.ReleaseReader();
			this._objects = default;
		}

		protected virtual bool OnReaderOpening()
		{
			return true;
		}

		protected virtual TCollection ReadPage( out int count )
		{
			count = 0;

			try
			{
				var progress = CreateCollection( Capacity );

				var pageSize = this.PageSize;
				// Only rows that ReadRow accepts count toward the page, so one page may consume
				// more than PageSize reader rows.
				while(count < pageSize)
				{
					if(!this._reader.Read())
					{
						this.ReleaseReader();

						break;
					}

					if(ReadRow( this._reader, progress ))
						count++;
				}

				return progress;
			}
			catch(Exception exception)
			{
				// Logs the source query text only when the reader exposes one, then rethrows the
				// original exception.
				var sourceQuery = ( this._reader as SelroLia.DOCs.Database.DataRead.DocsDbDataReader )?.SourceQuery?.ToString();
				if(!string.IsNullOrEmpty( sourceQuery ))
					SelroLia.DOCs.NLog.Extensions.NLogHelper.Log.Error( exception, string.Format( Texts.SourceQueryText, sourceQuery ) );

				throw;
			}
		}

		protected virtual void BeforeExecutePreQueries()
		{
		}

		protected virtual void ExecutePreQueries()
		{
		}

		protected virtual void ExecutePostQueries( bool safeExecute = true )
		{
		}

		protected virtual void ClearState()
		{
		}
	}
}
