/*
 * What a flowchart can take from a reference object: related objects (master, parents, children,
 * linked), child and parent hierarchy links, class, changing, author, check-out flags and
 * reference. Each of the 14 members has an attribute whose English and Russian labels both equal
 * the member name. Values are implicit, from MasterObject 0 to Reference 13.
 */
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Classes
{
	/// <summary>
	/// Тип действия для объекта справочника.
	/// </summary>
	public enum ObjectActionType
	{
		#region MasterObject
		[CodeDefaultInfoAttribute(Language.EN, @"MasterObject", Language.RU, @"MasterObject")]
		MasterObject,
		#endregion

		#region ParentObject

		/// <summary>
		/// Singular and plural forms are separate members: ParentObject (1) and ParentObjects (2),
		/// LinkedObject (4) and LinkedObjects (5).
		/// </summary>
		[CodeDefaultInfoAttribute(Language.EN, @"ParentObject", Language.RU, @"ParentObject")]
		ParentObject,
		#endregion

		#region ParentObjects

		[CodeDefaultInfoAttribute(Language.EN, @"ParentObjects", Language.RU, @"ParentObjects")]
		ParentObjects,
		#endregion

		#region ChildObjects

        [CodeDefaultInfoAttribute(Language.EN, @"ChildObjects", Language.RU, @"ChildObjects")]
		ChildObjects,
		#endregion

		#region LinkedObject

		[CodeDefaultInfoAttribute(Language.EN, @"LinkedObject", Language.RU, @"LinkedObject")]
        LinkedObject,
		#endregion

		#region LinkedObjects

		[CodeDefaultInfoAttribute(Language.EN, @"LinkedObjects", Language.RU, @"LinkedObjects")]
        LinkedObjects,
		#endregion

        #region ChildHierarchyLinks

        /// <summary>
        /// ChildHierarchyLinks (6) and ParentHierarchyLinks (7) come before Class (8), so moving
        /// them would shift every later implicit value.
        /// </summary>
        [CodeDefaultInfoAttribute(Language.EN, @"ChildHierarchyLinks", Language.RU, @"ChildHierarchyLinks")]
        ChildHierarchyLinks,
        #endregion

        #region ParentHierarchyLinks

        [CodeDefaultInfoAttribute(Language.EN, @"ParentHierarchyLinks", Language.RU, @"ParentHierarchyLinks")]
        ParentHierarchyLinks,
        #endregion

        #region Class

        [CodeDefaultInfoAttribute(Language.EN, @"Class", Language.RU, @"Class")]
		Class,
		#endregion

		#region Changing

		[CodeDefaultInfoAttribute(Language.EN, @"Changing", Language.RU, @"Changing")]
		Changing,
		#endregion

		#region Author

		[CodeDefaultInfoAttribute(Language.EN, @"Author", Language.RU, @"Author")]
		Author,
		#endregion

		#region IsCheckedOut

		/// <summary>
		/// IsCheckedOut (11) and IsCheckedOutByCurrentUser (12) are adjacent; Reference (13) is the
		/// last member.
		/// </summary>
		[CodeDefaultInfoAttribute(Language.EN, @"IsCheckedOut", Language.RU, @"IsCheckedOut")]
		IsCheckedOut,
		#endregion

		#region IsCheckedOutByCurrentUser

		[CodeDefaultInfoAttribute(Language.EN, @"IsCheckedOutByCurrentUser", Language.RU, @"IsCheckedOutByCurrentUser")]
		IsCheckedOutByCurrentUser,

		#endregion

		#region Reference

		[CodeDefaultInfoAttribute(Language.EN, @"Reference", Language.RU, @"Reference")]
		Reference,

		#endregion
	}
}
