/*
 * Named class definition holding a description, base class, icon, group, system type, display and
 * index settings, scheme and default stage ids, and boolean flags such as Sealed, Abstract and
 * Hidden. Four Guid lists are private and exposed as read-only views made in the constructor:
 * parameter groups, child classes, master classes and parameter groups swapped to self. Code in
 * the assembly populates them through the internal Get methods, which return the backing lists, so
 * the views reflect the contents. The class is not sealed, so the nomenclature class object
 * inherits all of it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.DataExchange
{
    public class DataExchangeClassObject : DataExchangeNameObject, IDataExchangeObjectWithIcon
    {
        private readonly List<Guid> _parameterGroups = new List<Guid>();
        private readonly List<Guid> _childObjectClasses = new List<Guid>();
        private readonly List<Guid> _masterObjectClasses = new List<Guid>();
        private readonly List<Guid> _swappedToSelfParameterGroups = new List<Guid>();

        /// <summary>
        /// Each view is built once over its list; the lists are readonly fields and are never
        /// replaced, so each initial view keeps following its list.
        /// </summary>
        internal DataExchangeClassObject()
        {
            ParameterGroups = _parameterGroups.AsReadOnly();
            ChildObjectClasses = _childObjectClasses.AsReadOnly();
            MasterObjectClasses = _masterObjectClasses.AsReadOnly();
            SwappedToSelfParameterGroups = _swappedToSelfParameterGroups.AsReadOnly();
        }

        public string Description { get; internal set; }

        public int BaseClassId { get; internal set; }

        public byte[] Icon { get; internal set; }

        public int GroupId { get; internal set; }

        public SystemObjectType SystemType { get; internal set; }

        public PropertiesDisplayType PropertiesDisplayType { get; internal set; }

        public int UniqueIndexId { get; internal set; }

        public int SchemeId { get; internal set; }

        public int DefaultStageId { get; internal set; }

        public int LinkedClassId { get; internal set; }

        public string CanChange { get; internal set; }

        public System.Collections.ObjectModel.ReadOnlyCollection<Guid> ParameterGroups { get; }

        public System.Collections.ObjectModel.ReadOnlyCollection<Guid> ChildObjectClasses { get; }

        public System.Collections.ObjectModel.ReadOnlyCollection<Guid> MasterObjectClasses { get; }

        public string SigningParametersData { get; internal set; }

        public string ObjectFormat { get; internal set; }

        /// <summary>
        /// Nullable, so null is a third state alongside true and false.
        /// </summary>
        public bool? ShowChangeCommandInObjectProperties { get; internal set; }

        /// <summary>
        /// Starts as the view over _swappedToSelfParameterGroups. Its internal setter lets assembly
        /// code assign a different collection, after which items added through
        /// GetSwappedToSelfParameterGroups no longer show here.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<Guid> SwappedToSelfParameterGroups { get; internal set; }

        public bool CanCreateInRoot { get; internal set; }

        public bool UseBaseClassIcon { get; internal set; }

        public bool Sealed { get; internal set; }

        public bool Abstract { get; internal set; }

        public bool CreateFromPrototype { get; internal set; }

        public bool SupportsSaveAndCreate { get; internal set; }

        public string Attributes { get; internal set; }
        
        public bool SupportMultiAttachment { get; internal set; }

        public bool InheritMasterObjectClasses { get; internal set; }

        public bool Hidden { get; internal set; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<Guid> GetParameterGroups() => _parameterGroups;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<Guid> GetChildObjectClasses() => _childObjectClasses;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<Guid> GetMasterObjectClasses() => _masterObjectClasses;

        /// <summary>
        /// Returns the list behind the initial SwappedToSelfParameterGroups view.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<Guid> GetSwappedToSelfParameterGroups() => _swappedToSelfParameterGroups;
    }
}
