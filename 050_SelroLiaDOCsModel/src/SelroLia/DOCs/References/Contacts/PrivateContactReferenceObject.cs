/*
 * A private contact that, when newly added, takes the current user's id as owner before base
 * change processing runs.
 */
namespace SelroLia.DOCs.References.Contacts
{
	public class PrivateContactReferenceObject : ContactReferenceObject
	{
		protected override bool OnApplyingChanges(bool endChanges)
		{
			if (IsAdded)
				OwnerID.Value = Reference.Connection.ClientView.UserId;
			
			return base.OnApplyingChanges(endChanges);
		}
        internal PrivateContactReferenceObject(ContactsReference reference) : base(reference)
        {
        }
    }
}
