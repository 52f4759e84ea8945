/*
 * Describes a handler with display text and an object type GUID, sortable by text. The generic
 * subclass wraps a handler taking a typed event context and its data into the untyped MacroContext
 * handler the base stores, and reports both types through ContextType and DataType.
 */
using System;

using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;

namespace SelroLia.DOCs.Model.Processes.Objects
{
	public abstract class DelegateInfo
	{
		public abstract Type ContextType { get; }
		public abstract Type DataType { get; }

		public delegate void Handler( MacroContext context );

		#region Конструктор

		public DelegateInfo( Handler handler, string text, Guid objectType )
		{
			Method = handler;
			Text = text;
			ObjectType = objectType;
		}

		#endregion

		#region Свойства открытые

		public string Text { get; }

		public Handler Method { get; }

		public Guid ObjectType { get; }

		#endregion

		#region Методы открытые статические

		/// <summary>
		/// Orders by Text with nulls last: (null, a) gives 1, (a, null) gives -1, two nulls are
		/// equal.
		/// </summary>
		public static int Compare( DelegateInfo x, DelegateInfo y )
		{
			int result;

			if ( x == null && y == null )
				result = 0;
			else if ( x == null )
				result = 1;
			else if ( y == null )
				result = -1;
			else
				result = String.Compare( x.Text, y.Text );

			return result;
		}

		#endregion
	}

	public class DelegateInfo<TContext, TData> : DelegateInfo
		where TContext : EventContext
		where TData : EventContextData
	{
		/// <summary>
		/// Static per closed generic type, so each TContext and TData pair resolves its types once.
		/// </summary>
		private static readonly Type _contextType = typeof( TContext );
		private static readonly Type _dataType = typeof( TData );

		public new delegate void Handler( TContext context, TData data );

		/// <summary>
		/// Captures the typed handler so Handle can serve as the untyped delegate; Handle casts the
		/// context to TContext and its Data to TData, throwing InvalidCastException if either does
		/// not match.
		/// </summary>
		private class HandlerKeeper
		{
			public HandlerKeeper( Handler handler )
			{
				Handler = handler;
			}

			public Handler Handler { get; }

			public void Handle( MacroContext macroContext )
			{
				var context = ( TContext )macroContext;
				Handler( context, ( TData )context.Data );
			}
		}

		#region Конструктор

		public DelegateInfo( Handler handler, string text, Guid objectType )
			: base( new DelegateInfo.Handler( new HandlerKeeper( handler ).Handle ), text, objectType )
		{
		}

		#endregion

		public override Type ContextType => _contextType;
		public override Type DataType => _dataType;
	}
}
