/*
 * Indexer-based accessors let macro code read an object's links to complex hierarchies by link
 * name, and the single-link accessor can also set them. Each accessor registers itself with the
 * owner's MacroContext when it is built. InitializeLifetimeService returns null, so under .NET
 * remoting its lease never expires. The single-link accessor wraps a found link with the supplied
 * creation delegate and writes through the owner's class parameter. The list accessor keeps only
 * the hierarchy links in a collection value and builds a TList from them.
 */
using System;
using System.Linq;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	#region LinkedHiearchyLinkAccessor

	public class LinkedHiearchyLinkAccessor<T> : MarshalByRefObject where T : HierarchyLinkAccessor
    {
        private readonly ObjectAccessor _objectOwner;
		private readonly HierarchyLinkAccessor.CreateInstanceDelegate<T> _objectCreator;

        /// <summary>
        /// This constructor is reached only through the internal constructor, which chains here, so
        /// registration with the context happens before _objectOwner is assigned.
        /// </summary>
        private LinkedHiearchyLinkAccessor(MacroContext context, HierarchyLinkAccessor.CreateInstanceDelegate<T> objectCreator)
        {
			_objectCreator = objectCreator;
            context.Register( this );
        }

        internal LinkedHiearchyLinkAccessor(ObjectAccessor owner, HierarchyLinkAccessor.CreateInstanceDelegate<T> objectCreator)
            : this( owner.Context, objectCreator )
        {
            _objectOwner = owner;
        }

        public T this[string linkName]
        {
            get
            {
                if( _objectOwner == null )
                	return null;

                // Static references are left out of path calculation. Any value that is not a
                // hierarchy link yields null rather than an exception.
                var linkValue = _objectOwner.Object.GetObjectValue( linkName, new PathCalculationSettings(){ WithStaticReference = false }, false );
                if( !linkValue.IsHierarchyLink )
                    return null;

                return _objectCreator(((ComplexHierarchyLinkValue)linkValue).Link, _objectOwner.Context );
            }
            set
            {
                if( _objectOwner != null )
                {
                    // An unknown link name throws ArgumentException naming the link and the class.
                    // OnChanging runs before the link is written, and a null value passes a null
                    // link through.
                    ParameterGroup parameter = _objectOwner.Object.Class.OneToOneLinksToComplexHierarchy.Find( linkName ) ??
                                               throw new ArgumentException( String.Format( Strings.Messages.ClassDoesNotContainLinkError, linkName, _objectOwner.Object.Class ), "linkName" );

                    _objectOwner.OnChanging();
                    _objectOwner.Object.Links.ToOneToComplexHierarchy[parameter].SetLinkedComplexLink( value?.HierarchyLink );
                }
            }
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
	#endregion

	#region LinkedHierarchyLinksAccessor

	public class LinkedHierarchyLinksAccessor<T, TList> : MarshalByRefObject 
    	where T : HierarchyLinkAccessor
        where TList : HierarchyLinkAccessorList<T>, new()
    {
        private readonly ObjectAccessor _objectOwner;

        internal LinkedHierarchyLinksAccessor( ObjectAccessor owner )
        {
            _objectOwner = owner;
            owner.Context.Register( this );
        }

        public TList this[string linkName]
        {
            get
            {
                if( _objectOwner == null )
					return null;

                var collection = _objectOwner.Object.GetObjectValue( linkName, new PathCalculationSettings(){ WithStaticReference = false }, false );

                // A non-collection value or an empty collection yields an empty TList, not null.
                // Otherwise only the hierarchy-link elements are kept, so three values with one
                // non-link give a two-element list.
                if( !collection.IsCollection || ((ObjectValueCollection)collection).Count == 0 )
					return new TList();

                var list = ((ObjectValueCollection)collection).Where( val => val.IsHierarchyLink ).Select( val => ((ComplexHierarchyLinkValue)val).Link );

                var links = new TList();
                links.Initialize(list, _objectOwner.Context );
                return links;
            }
        }
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
	#endregion
}
