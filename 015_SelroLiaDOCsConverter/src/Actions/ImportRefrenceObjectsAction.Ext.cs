/*
 * Defines two helper types nested in the import action. The first is a composite integer key that
 * pairs an id with a second number. The second is a record that ties a hierarchy link to the
 * source GUIDs of its object and its parent, which the action collects before resolving them to
 * destination ids.
 */
using System;
using System.Data.Common;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Converter.Legacy;
using SelroLia.DOCs.Converter.OldDatabaseMetods;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Converter.Actions
{
    partial class ImportRefrenceObjectsAction
    {
        #region Служебные структуры
        public class IntKey : PrimaryKey
        {
            public int MasterID { get; set; }

            public IntKey()
            {
                MasterID = 0;
            }

            public IntKey(int id, int masterId)
                : base(id)
            {
                MasterID = (int)masterId;
            }

            public void Set(int id, int masterId)
            {
                Id = id;
                MasterID = (int)masterId;
            }

            /// <summary>
            /// Two IntKey values are equal only when MasterID matches and the base key comparison
            /// also holds. For an argument that is not an IntKey, only the base comparison decides.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is IntKey)
                {
                    if (MasterID != ((IntKey)obj).MasterID)
                    {
                        return false;
                    }
                }

                return base.Equals(obj);
            }

            public override int GetHashCode()
            {
                return MasterID ^ base.GetHashCode();
            }

            /// <summary>
            /// Example: Id 0 with MasterID 7 gives "7"; Id 5 with MasterID 0 gives the base text;
            /// both nonzero give the base text, a space, then MasterID.
            /// </summary>
            public override string ToString()
            {
                if (IsEmpty)
                {
                    return "empty";
                }

                if (Id == 0)
                {
                    return MasterID.ToString();
                }

                if (MasterID == 0)
                {
                    return base.ToString();
                }
                return string.Format("{0} {1}", base.ToString(), MasterID);
            }

            public bool IsEmpty
            {
                get { return Id == 0 && MasterID == 0; }
            }
        }

        public class GuidLinkInfo
        {
            public Guid Guid;
            public Guid ParentGuid;
            public HierarchyLinkData Link;

            public GuidLinkInfo(Guid guid, Guid parentGuid, HierarchyLinkData link)
            {
                Guid = guid;
                ParentGuid = parentGuid;
                Link = link;
            }

        }
        #endregion
    }
}
