/*
 * Keeps a back-reference from every item to the list's owner. Items that enter the list through
 * Add, Insert or the indexer setter get MasterObject, and items that leave through Remove,
 * RemoveAt, Clear or replacement get the default value. Subclasses decide how the link is stored
 * by implementing SetMasterObjectToItem. Assigning MasterObject or replacing InnerList relinks
 * every current item, so the owner and the items can be set in either order.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using SelroLia.DOCs.Model.ObjectModel;

namespace SelroLia.Reporting.Bom
{
    public abstract class MasterObjectList<TMasterObject, TItem> : CustomList<TItem>
    {
        TMasterObject _masterObject;
        
        protected abstract void SetMasterObjectToItem(TItem item, TMasterObject masterObject);
        
        [XmlIgnore]
        public TMasterObject MasterObject
        {
            get { return _masterObject; }
            set
            {
                _masterObject = value;
                RefreshMasterobject();
            }
        }
        
        /// <summary>
        /// Возвращает или задает все элементы списка.
        /// </summary>
        [XmlArray, XmlArrayItem("Rule")]
        public override List<TItem> InnerList
        {
            get { return base.InnerList; }
            set
            {
                base.InnerList = value;
                RefreshMasterobject();
            }
        }
        
        void RefreshMasterobject()
        {
            InnerList.ForEach(i => SetMasterObjectToItem(i, MasterObject));
        }
        
        public override void Add(TItem item)
        {
            base.Add(item);
            SetMasterObjectToItem(item, MasterObject);
        }

        public override bool Remove(TItem item)
        {
            // An item that is not found in the list keeps whatever owner it already had.
            if (!base.Remove(item))
                return false;
            if (item != null)
                SetMasterObjectToItem(item, default(TMasterObject));
            return true;
        }

        protected override void SetValue(int index, TItem value)
        {
            // The old item is read before the replacement, because afterwards this index holds the
            // new value.
            TItem oldItem = this[index];
            base.SetValue(index, value);
            if (oldItem != null)
                SetMasterObjectToItem(oldItem, default(TMasterObject));
            if (value != null)
                SetMasterObjectToItem(value, MasterObject);
        }

        public override void Insert(int index, TItem item)
        {
            base.Insert(index, item);
            if (item != null)
                SetMasterObjectToItem(item, MasterObject);
        }

        public override void RemoveAt(int index)
        {
            // The item is read before removal, since afterwards the index points at the next item
            // or past the end.
            TItem item = this[index];
            base.RemoveAt(index);
            SetMasterObjectToItem(item, default(TMasterObject));
        }
        
        public override void Clear()
        {
            InnerList.ForEach(i => SetMasterObjectToItem(i, default(TMasterObject)));
            
            base.Clear();
        }
    }
}
