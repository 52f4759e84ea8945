/*
 * Hidden setup action that loads a parameter group by GUID, finds among its user events the one
 * with the given event GUID, and deletes that event by its id. If either the group or the event is
 * missing, it returns without changing anything.
 */
using System;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Действие, удаляющее событие
	/// </summary>
	class DeleteEventAction : SetupAction
	{
		#region Конструкторы

		public DeleteEventAction(Guid eventGuid, Guid groupGuid)
		{
			_eventGuid = eventGuid;
			_groupGuid = groupGuid;
		}

		#endregion

		#region Свойства

		public override bool Visible
		{
			get { return false; }
		}

		public override string ActionComment
		{
			get { return SelroLia.DOCs.ServerResources.Strings.Texts.RemoveEventHandlerCommandDescriptionText; }
		}

		#endregion

		#region Методы

		protected override void Run(SelroLia.DOCs.Database.DatabaseSession session)
		{
			var parameterGroupsGateway = new ParameterGroupsGateway(Database, DefaultSession);

			var pg = parameterGroupsGateway.GetParameterGroup(_groupGuid, true, true, true, false);

			if (pg == null)
				return;

			// A group with no UserEvents list yields null here, which is treated the same as the
			// event not being found.
			var pge = pg.UserEvents?.Find(e => e.Key.Guid == _eventGuid);

			if (pge == null)
				return;

			var eventsGateway = new EventHandlersGateway(Database, DefaultSession);
			eventsGateway.DeleteEvent(pge.Key.Id);
		}
		
		#endregion

		#region Данные

		private readonly Guid _eventGuid;
		private readonly Guid _groupGuid;
		
		#endregion
	}
}
