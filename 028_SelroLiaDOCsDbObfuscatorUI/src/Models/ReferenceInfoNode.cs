/*
 * Node of the reference tree, holding identity, name, kind, parent and children, plus bindable
 * checked, truncate and forbidden states. ConnectToParent links a node into its parent's child
 * list, and CompareTo orders nodes by kind and then by name.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.DbObfuscatorUI.Common;
using SelroLia.DOCs.DbObfuscatorUI.Properties;

namespace SelroLia.DOCs.DbObfuscatorUI.Models
{
    using Resources = SelroLia.DOCs.DbObfuscatorUI.Properties.Resources;

    public class ReferenceInfoNode : PropertyChangedBase, IComparable<ReferenceInfoNode>
    {
        #region properties
        /// <summary>
        /// Nullable flags give a third, indeterminate state, which is typical of tree check boxes.
        /// </summary>
        private bool? _isChecked;
        private bool? _isTruncate;
        private bool _isForbidden;

        public int Id { get; set; }

        public Guid Guid { get; set; }

        public string Name { get; set; }

        public ReferenceInfoNode Parent { get; set; }

        public TreeNodeType TreeNodeType { get; set; }

        /// <summary>
        /// Null for link and parameter nodes built by the conversion extensions; container nodes
        /// get an empty list.
        /// </summary>
        public List<ReferenceInfoNode> Children { get; set; }

        public bool? IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    OnPropertyChanged(nameof(IsChecked));
                }
            }
        }

        public bool? IsTruncate
        {
            get => _isTruncate;
            set
            {
                if (_isTruncate != value)
                {
                    _isTruncate = value;
                    OnPropertyChanged(nameof(IsTruncate));
                }
            }
        }

        public bool IsForbidden
        {
            get => _isForbidden;
            set
            {
                if (_isForbidden != value)
                {
                    _isForbidden = value;
                    OnPropertyChanged(nameof(IsForbidden));
                }
            }
        }
        #endregion

        #region methods
        /// <summary>
        /// Adds this node to the parent's children and sets Parent, so both links are kept in step;
        /// calling it twice adds the node twice.
        /// </summary>
        public void ConnectToParent(ReferenceInfoNode parent)
        {
            if (parent == null)
                throw new ArgumentNullException(nameof(parent), Resources.ParentNodeNotSet);

            // Parameters and links are leaves and cannot take children; the parent must already
            // have a child list.
            if (parent.TreeNodeType == TreeNodeType.Parameter || parent.TreeNodeType == TreeNodeType.Link)
                throw new ArgumentException(string.Format(Resources.NodуCanNotIncludeChildrenErrorText, parent.TreeNodeType));

            parent.Children.Add(this);
            Parent = parent;
        }
        #endregion

        #region overrides
        public override string ToString()
            => Name;
        #endregion

        #region IComparable
        /// <summary>
        /// Orders first by node kind using the enum's numeric order, and only nodes of the same
        /// kind are compared by name.
        /// </summary>
        public int CompareTo(ReferenceInfoNode other)
        {
            if (other == null)
                throw new ArgumentNullException();

            if (TreeNodeType > other.TreeNodeType)
                return 1;

            if (TreeNodeType < other.TreeNodeType)
                return -1;

            // Uses string.CompareTo, which compares using the current culture.
            return Name.CompareTo(other.Name);
        }
        #endregion
    }
}
