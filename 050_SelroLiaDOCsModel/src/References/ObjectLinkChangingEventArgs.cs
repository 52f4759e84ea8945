/*
 * Describes an object link change that is about to happen: it marks the change as the Before phase
 * and sends itself to a reference under the link-changing event.
 */
using SelroLia.DOCs.Model.References.Events;
using SelroLia.DOCs.Model.References.Links;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// Changing object link event details.
	/// </summary>
	public sealed class ObjectLinkChangingEventArgs : ObjectLinkChangedEventArgsBase
	{
		internal ObjectLinkChangingEventArgs( DesktopObject desktopObject, LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject ) :
			base( desktopObject, link, addedObject, removedObject )
		{
		}

		#region Base class overrides

		internal override TypeOfLinkChange TypeOfChange
		{
			get
			{
				return TypeOfLinkChange.Before;
			}
		}

		/// <summary>
		/// The check and the raise use the same ReferenceObjectLinkChanging event key, so a pass
		/// here matches the event that RaiseObjectChanged fires.
		/// </summary>
		internal override bool CanRaiseObjectChanged( Reference reference )
		{
			return reference.CanRaiseEvent( ParameterGroupEvent.ReferenceObjectLinkChanging, this );
		}

		internal override void RaiseObjectChanged( Reference reference )
		{
			reference.RaiseEvent( ParameterGroupEvent.ReferenceObjectLinkChanging, this );
		}

		#endregion
	}
}
