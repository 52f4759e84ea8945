/*
 * Describes an object link change once it has happened: it marks the change as the After phase and
 * sends itself to a reference under the link-changed event.
 */
using SelroLia.DOCs.Model.References.Events;
using SelroLia.DOCs.Model.References.Links;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// Changed object link event details.
	/// </summary>
	public sealed class ObjectLinkChangedEventArgs : ObjectLinkChangedEventArgsBase
	{
		internal ObjectLinkChangedEventArgs( DesktopObject desktopObject, LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject ) :
			base( desktopObject, link, addedObject, removedObject )
		{
		}

		#region Base class overrides

		/// <summary>
		/// After, as opposed to Before in the changing variant, tells the shared base which phase
		/// this argument object reports.
		/// </summary>
		internal override TypeOfLinkChange TypeOfChange
		{
			get
			{
				return TypeOfLinkChange.After;
			}
		}

		internal override bool CanRaiseObjectChanged( Reference reference )
		{
			return reference.CanRaiseEvent( ParameterGroupEvent.ReferenceObjectLinkChanged, this );
		}

		internal override void RaiseObjectChanged( Reference reference )
		{
			reference.RaiseEvent( ParameterGroupEvent.ReferenceObjectLinkChanged, this );
		}

		#endregion
	}
}
