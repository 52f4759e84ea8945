/*
 * Holds the accessor classes for the built-in default tags in static readonly fields. Each field
 * is computed once, when the class is first initialised, so any later change in what
 * AccessorManager.GetDefaultTypeClass returns is not reflected here.
 */
using System;

namespace SelroLia.DOCs.Model.Macros.ObjectModel.Types
{
	public static class AccessorTypes
	{
		public readonly static Type DefaultReferenceObjectType = Helpers.AccessorManager.GetDefaultTypeClass(DefaultSupportedType.ReferenceObject);
		public readonly static Type DefaultReferenceObjectListType = Helpers.AccessorManager.GetDefaultTypeClass(DefaultSupportedType.ReferenceObjectList);
		public readonly static Type DefaultHierarchyLinkType = Helpers.AccessorManager.GetDefaultTypeClass(DefaultSupportedType.HierarchyLink);
		public readonly static Type DefaultHierarchyLinkListType = Helpers.AccessorManager.GetDefaultTypeClass(DefaultSupportedType.HierarchyLinkList);
		public readonly static Type DefaultInputDialogType = Helpers.AccessorManager.GetDefaultTypeClass(DefaultSupportedType.InputDialog);
		public readonly static Type DefaultSignatureObjectType = Helpers.AccessorManager.GetDefaultTypeClass(DefaultSupportedType.SignatureObject);
		public readonly static Type DefaultSignatureObjectListType = Helpers.AccessorManager.GetDefaultTypeClass(DefaultSupportedType.SignatureObjectList);
	}
}
