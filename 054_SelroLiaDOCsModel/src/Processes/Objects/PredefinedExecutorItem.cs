/*
 * Pairs a procedure state with the user assigned to it by default, and raises Changed whenever
 * either value is replaced by a different one. Identity rests on State alone, so a hash set holds
 * at most one item per state.
 */
using System;

using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Processes.Objects
{
	public class PredefinedExecutorItem
	{
		private StateObject _state;
		private UserReferenceObject _executor;

		public PredefinedExecutorItem()
		{
		}

		public PredefinedExecutorItem(StateObject state)
		{
			State = state;
		}

		public PredefinedExecutorItem(StateObject state, UserReferenceObject executor)
			: this(state)
		{
			Executor = executor;
		}


		public StateObject State
		{
			get { return _state; }
			set
			{
				if (_state == value)
					return;
				_state = value;
				OnChanged();
			}
		}

		public UserReferenceObject Executor
		{
			get { return _executor; }
			set
			{
				if (_executor == value)
					return;
				_executor = value;
				OnChanged();
			}
		}

		public event EventHandler Changed;

		protected void OnChanged()
		{
			Changed?.Invoke(this, new EventArgs());
		}

		public override Int32 GetHashCode()
		{
			// Only State feeds the hash; an item without a State falls back to reference identity.
			var v = (Object)State;
			return v == null ? base.GetHashCode() : v.GetHashCode();
		}

		public override Boolean Equals(Object obj)
		{
			var other = obj as PredefinedExecutorItem;
			return other == null ? base.Equals(obj) : other.State == State;
		}

		public override String ToString()
		{
			return $"State: {State} Executor: {Executor}";
		}
	}
}
