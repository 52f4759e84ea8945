/*
 * Action data for a standby step. It adds no fields to ActiveActionData and only supplies copy and
 * conversion constructors. CopyNew ignores its context and state and binds to the public
 * constructor taking this exact type. CreateFrom converts any other action data into standby data.
 */
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.References.ActiveActions
{
    public class ActiveActionStandbyData : ActiveActionData
    {
        #region Конструкторы

        public ActiveActionStandbyData()
        {
        }

        public ActiveActionStandbyData( ServerConnection connection )
            : base( connection )
        {
        }

        public ActiveActionStandbyData( ActiveActionStandbyData data )
            : base( data )
        {
        }

        protected ActiveActionStandbyData( ActiveActionData data )
            : base( data )
        {
        }

        #endregion

        #region Методы

        public override ActiveActionData CopyNew( EventContext context, StateObject state )
        {
            return new ActiveActionStandbyData( this );
        }

        public static ActiveActionStandbyData CreateFrom( ActiveActionData data )
        {
            return new ActiveActionStandbyData( data );
        }

        #endregion
    }
}
