/*
 * Holds a replaceable cancellation source for loading and lets outside tokens be linked to it, so
 * that canceling any linked token cancels the current loading token and swaps in a fresh source.
 * Cancel always fires the old token, which clears every existing link. Each link is also removed
 * when it is disposed.
 */
using System;
using System.Threading;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
	internal sealed class LoadingCancellationHelper : IDisposable
	{
		private CancellationTokenSource _loadingCTS = new CancellationTokenSource();

		public CancellationToken LoadingCt
		{
			get
			{
				return this._loadingCTS.Token;
			}
		}
		
		public IDisposable AddToken(CancellationToken token)
		{
			return new CtsSubscriber(this.LoadingCt, token, this);
		}

		public void Cancel()
		{
			this._loadingCTS.Cancel();
			this._loadingCTS.Dispose();
			// Callers that read LoadingCt before Cancel keep the canceled token; later reads
			// return the new one.
			this._loadingCTS = new CancellationTokenSource();
		}

		public void Dispose()
		{
			this._loadingCTS?.Dispose();

			GC.SuppressFinalize(this);
		}

		private class CtsSubscriber : IDisposable
		{
			private bool _isSubscribed;
			private readonly CancellationTokenRegistration _registration;
			private readonly CancellationTokenRegistration _mainRegistration;
			private readonly LoadingCancellationHelper _helper;
			private readonly object _locker = new object();
			public CtsSubscriber(CancellationToken main, CancellationToken additional, LoadingCancellationHelper helper)
			{
				this._helper = helper;
				this._mainRegistration = main.Register(this.OnMainCanceled);
				this._registration = additional.Register(this.OnAdditionalCanceled);
				this._isSubscribed = true;
			}

			private void OnMainCanceled()
			{
				this.ClearSubscriptions();
			}

			private void ClearSubscriptions()
			{
				lock (this._locker)
				{
					if (!this._isSubscribed)
					{
						return;
					}
					// The flag is cleared under the lock, so the registrations are disposed only
					// once even if Dispose and main cancellation race.
					this._isSubscribed = false;
				}
			
				new IDisposable[] { this._registration, this._mainRegistration }.SafeDisposeMany();
			}

			private void OnAdditionalCanceled()
			{
				lock (this._locker)
				{
					if (!this._isSubscribed)
					{
						return;
					}
				}
				
				this._helper.Cancel();
			}

			public void Dispose()
			{
				this.ClearSubscriptions();	
			}
		}	
	}
}
