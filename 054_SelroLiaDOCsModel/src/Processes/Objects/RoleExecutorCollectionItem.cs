/*
 * Pairs a role reference with a user and raises Changed when either property is given a value that
 * differs by ==. Equality and hashing go by Role alone, so User never affects comparison. The ==
 * and != operators and the Equals override all route through the public static Equals, which
 * accepts either another item or a bare UserReferenceObject.
 */
using System;
using System.Xml.Serialization;

using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Processes.Objects
{
	public class RoleExecutorCollectionItem
	{
		#region Role : UserReferenceObject property

        private User _user;

        public RoleExecutorCollectionItem()
        {
        }

        public RoleExecutorCollectionItem(UserReferenceObject role, User user)
		{
			Role = role;
            User = user;
        }

        private UserReferenceObject _role;
		public UserReferenceObject Role
		{
			get 
			{
				return _role;
			}
			set
			{
				// Assigning an equal role returns early, so Changed fires only on a real change.
				if (_role == value)
				    return;
				_role = value;

                OnChanged();
			}
		}

        public User User
        {
            get
            { 
                return _user;
            }
            set
            {
                // Same guard as Role: an equal user raises no Changed event.
                if (_user == value)
                    return;
                _user = value;

                OnChanged();
            }
        }
		#endregion

		#region Event Changed : EventHandler

		public event EventHandler Changed;

		#endregion

        public static bool operator ==( RoleExecutorCollectionItem left, object obj )
        {
            return Equals( left, obj );
        }

        public static bool operator !=( RoleExecutorCollectionItem left, object obj )
        {
            return !( left == obj );
        }

        protected void OnChanged()
        {
            // Checking for null avoids an exception when no handler is attached.
            if( Changed != null )
                Changed( this, new EventArgs() );
        }

        public static bool Equals( RoleExecutorCollectionItem left, object obj )
        {
            // Object.Equals is used here because the overloaded == would call back into this
            // method.
            if ( !Object.Equals( left, null ) )
            {
                // Comparing against a plain UserReferenceObject matches it to this item's Role, so
                // an item can be found by its role alone.
                if ( obj is UserReferenceObject )
                {
                    return Equals( left, obj as UserReferenceObject );
                }
                else
                    if ( obj is RoleExecutorCollectionItem )
                    {
                        return Equals( left, obj as RoleExecutorCollectionItem );
                    }
            }

            return Object.Equals( left, obj );
        }

        private static bool Equals( RoleExecutorCollectionItem left, UserReferenceObject role )
        {
            return Equals( left.Role, role );
        }

        private static bool Equals( RoleExecutorCollectionItem left, RoleExecutorCollectionItem right )
        {
            return right != null && Equals( left.Role, right.Role );
        }

        public override bool Equals( object obj )
        {
            return Equals( this, obj );
        }

        public override int GetHashCode()
        {
            // The hash comes from Role to agree with Role-based equality, and the base hash is
            // used when Role is null.
            return Role?.GetHashCode() ?? base.GetHashCode();
        }

        public override string ToString()
        {
            return String.Format("Role: {0} User: {1}", Role, User);
        }
    }
}
