/*
 * Base view model for tree nodes. It keeps the parent link, the child collection, and the
 * expanded, checked, selected and enabled states, raising change notices for binding. Setting a
 * definite checked value pushes it down to all descendants, then each ancestor recomputes a
 * three-state value from its children. Selection is reported up the parent chain to a
 * TreeViewRootViewModel, which holds SelectedTreeNode. Children are added through AppendChild or
 * InsertChild, which also set the child's parent. Nodes leave through Remove, which calls
 * OnNodeRemoved for subclasses.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace WpfVisualLib
{
    public abstract class TreeViewItemViewModel : WpfVisualLibViewModelBase
    {
        private TreeViewItemViewModel parent;
        private bool isExpanded = true;
        private bool isCheckable = true;
        /// <summary>
        /// Three-state: null means the children are mixed or one of them is itself null, as
        /// UpdateIsChecked computes it.
        /// </summary>
        private bool? isChecked = false;
        private bool isSelected = false;
        private bool isEnabled = true;
        protected string icon;
        private ImageSource iconSourceCache;
        private readonly ObservableCollection<TreeViewItemViewModel> children;
        private bool grouped;
        protected string typeKey;
        private string name;
        /// <summary>
        /// Identity string, set to a new GUID in the constructor.
        /// </summary>
        private string hash;
        /// <summary>
        /// Subclass constructors replace this empty default with their own menu entries.
        /// </summary>
        protected ObservableCollection<TreeViewContextMenuItemViewModel> contextMenuMap = new System.Collections.ObjectModel.ObservableCollection<TreeViewContextMenuItemViewModel>();

        public TreeViewItemViewModel Parent
        {
            get { return parent; }
        }
        public ObservableCollection<TreeViewItemViewModel> Children
        {
            get { return children; }
        }
        public bool IsExpanded
        {
            get
            {
                return isExpanded;
            }
            set
            {
                // The upward step below runs even when the value is unchanged, so setting true on
                // an already expanded node still expands collapsed ancestors.
                if (value != isExpanded)
                {
                    isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }

                // Expand all the way up to the root.
                if (isExpanded && parent != null)
                {
                    parent.IsExpanded = true;
                }
            }
        }
        public bool IsCheckable
        {
            get
            {
                return isCheckable;
            }
            set
            {
                isCheckable = value;
                OnPropertyChanged("IsCheckable");
            }
        }
        public bool? IsChecked
        {
            get
            {
                return isChecked;
            }
            set
            {
                // An unchanged value raises no notice and does not propagate.
                if (value == isChecked) return;
                isChecked = value;

                // Each child's setter calls UpdateIsChecked on this node, so this value passes
                // through intermediate states during the loop. For example, with children A and B
                // both false and true set here, the value becomes null after A and true again
                // after B.
                PropagateChecked(isChecked);

                // Ancestors recompute from their children rather than being assigned, so their
                // other children are not touched.
                if (parent != null)
                    parent.UpdateIsChecked();

                OnPropertyChanged("IsChecked");
            }
        }
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;
                OnPropertyChanged("IsSelected");
                // A select reports to the root. A deselect clears the root's SelectedTreeNode only
                // while it holds this node, since the old node may be deselected after the new one
                // is selected.
                if (isSelected) { UpdateSelectedNode(this); }
                else
                {
                    // Walks up to the nearest TreeViewRootViewModel ancestor. If there is none,
                    // which includes the root itself, nothing is cleared.
                    var root = parent;
                    while (root != null && !(root is TreeViewRootViewModel)) root = root.parent;
                    if (root is TreeViewRootViewModel rootNode && rootNode.SelectedTreeNode == this) rootNode.SelectedTreeNode = null;
                }
            }
        }
        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                if (value != isEnabled)
                {
                    isEnabled = value;
                    OnPropertyChanged("IsEnabled");
                }
            }
        }
        /// <summary>
        /// Uses the same lookup as the context-menu icon: a found resource is cached, and any miss
        /// or exception returns null and is retried on the next read.
        /// </summary>
        public ImageSource Icon
        {
            get
            {
                if (iconSourceCache != null)
                {
                    return iconSourceCache;
                }

                if (string.IsNullOrEmpty(icon))
                {
                    return null;
                }

                try
                {
                    var source = (ImageSource)System.Windows.Application.Current.FindResource(icon);
                    if (source != null)
                    {
                        iconSourceCache = source;
                        return source;
                    }
                    iconSourceCache = null;
                    return null;
                }
                catch (Exception)
                {
                    iconSourceCache = null;
                    return null;
                }
            }
        }
        public bool Grouped
        {
            get
            {
                return grouped;
            }
            set
            {
                if (grouped != value)
                {
                    grouped = value;
                    OnPropertyChanged("Grouped");
                    // Runs after the notice and only on a real change, so subclasses regroup once
                    // per toggle.
                    OnGroupedChanged();
                }
            }
        }
        public string TypeKey
        {
            get
            {
                return typeKey;
            }
            set
            {
                typeKey = value;
                OnPropertyChanged("TypeKey");
            }
        }
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }
        public string Hash
        {
            get { return hash; }
            set
            {
                hash = value;
                OnPropertyChanged("Hash");
            }
        }
        public ObservableCollection<TreeViewContextMenuItemViewModel> ContextMenuMap
        {
            get
            {
                return contextMenuMap;
            }
        }

        protected TreeViewItemViewModel()
        {
            children = new ObservableCollection<TreeViewItemViewModel>();

            // The field starts as true, and this setter turns it false. The parent is still null
            // here, so no ancestor is affected.
            this.IsExpanded = false;
            Hash = System.Guid.NewGuid().ToString();
        }

        protected TreeViewItemViewModel(string name) : this()
        {
            Name = name;
        }

        /// <summary>
        /// Only rewrites the parent link. It neither takes the node out of the old parent's
        /// Children nor adds it to the new one, so callers must keep both in step.
        /// </summary>
        public void Relocate(TreeViewItemViewModel newparent)
        {
            parent = newparent;
        }

        /// <summary>
        /// Appends at the end without sorting and ignores null. When muted is false, this node and,
        /// through IsExpanded, all its ancestors are expanded.
        /// </summary>
        public virtual void AppendChild(TreeViewItemViewModel child, bool muted = true)
        {
            if (child != null)
            {
                child.Relocate(this);
                Children.Add(child);
                if (!muted)
                    IsExpanded = true;
            }
        }

        public virtual void InsertChild(TreeViewItemViewModel child, bool muted = true)
        {
            if (child != null)
            {
                // Rebuilds Children sorted by Name. For existing B and D and a new C, the
                // collection is cleared and refilled as B, C, D. OrderBy is stable, so a new child
                // with an equal name lands after the existing ones.
                List<TreeViewItemViewModel> buffer = Children.ToList();
                child.Relocate(this);
                buffer.Add(child);

                Children.Clear();
                var orderedItem = buffer.OrderBy(item => item.Name);

                foreach (var item in orderedItem)
                {
                    Children.Add(item);
                }

                if (!muted)
                    IsExpanded = true;
            }
        }

        public virtual void RemoveChild(TreeViewItemViewModel child)
        {
            if (child != null && Children.Contains(child))
            {
                // If the removed child is selected, the root's SelectedTreeNode is cleared through
                // this node's parent chain. A child not in Children is ignored.
                if (child.IsSelected) UpdateSelectedNode(null);
                Children.Remove(child);
            }
        }

        public void Remove()
        {
            // OnNodeRemoved runs whether or not there is a parent.
            if (parent != null) parent.RemoveChild(this);
            OnNodeRemoved();
        }

        protected virtual void OnNodeRemoved()
        {
        }

        protected virtual void OnGroupedChanged()
        {
        }

        /// <summary>
        /// Derives the value from the direct children. Any null child, or a mix of true and false,
        /// gives null. No children gives false. Otherwise the shared value is used, so true, true,
        /// false gives null and true, true gives true. The field is written directly, so
        /// PropagateChecked does not run. The notice and the recompute of the parent happen even
        /// when nothing changed, and they continue up to the root.
        /// </summary>
        protected void UpdateIsChecked()
        {
            int isTrueCount = 0, isFalseCount = 0, isNullCount = 0;

            foreach (var item in Children)
            {
                if (item.IsChecked == true)
                {
                    isTrueCount++;
                }
                else if (item.IsChecked == false)
                {
                    isFalseCount++;
                }
                else
                {
                    isNullCount++;
                }
            }

            if (isNullCount > 0)
            {
                isChecked = null;
            }
            else
            {
                if (isTrueCount > 0 && isFalseCount > 0)
                {
                    isChecked = null;
                }
                else if (isTrueCount == 0 && isFalseCount == 0)
                {
                    isChecked = false;
                }
                else if (isTrueCount > 0)
                {
                    isChecked = true;
                }
                else if (isFalseCount > 0)
                {
                    isChecked = false;
                }
            }

            OnPropertyChanged("IsChecked");

            if (parent != null)
                parent.UpdateIsChecked();
        }

        protected void PropagateChecked(bool? value)
        {
            // Only a definite true or false is copied down; null leaves the children as they are.
            if (value == true || value == false)
            {
                foreach (var item in Children)
                {
                    item.IsChecked = value;
                }
            }
        }

        /// <summary>
        /// Depth-first pre-order: this node comes before its descendants, and children follow
        /// collection order.
        /// </summary>
        public List<TreeViewItemViewModel> FindSelected()
        {
            List<TreeViewItemViewModel> selectedItems = new List<TreeViewItemViewModel>();

            if (IsSelected)
                selectedItems.Add(this);

            foreach (var child in Children)
            {
                selectedItems.AddRange(child.FindSelected());
            }

            return selectedItems;
        }

        /// <summary>
        /// Only nodes whose value is exactly true are collected, so a partly checked node is
        /// skipped while its checked descendants are still included.
        /// </summary>
        public List<TreeViewItemViewModel> FindChecked()
        {
            List<TreeViewItemViewModel> result = new List<TreeViewItemViewModel>();

            if (IsChecked == true)
                result.Add(this);

            foreach (var child in Children)
            {
                result.AddRange(child.FindChecked());
            }

            return result;
        }

        /// <summary>
        /// Climbs until the direct parent is a TreeViewRootViewModel and stores the node there. A
        /// node with no parent, the root included, changes nothing. Passing null clears the
        /// selection.
        /// </summary>
        public void UpdateSelectedNode(TreeViewItemViewModel selectedNode)
        {
            if (parent is TreeViewRootViewModel root)
            {
                root.SelectedTreeNode = selectedNode;
            }
            else if (parent != null)
            {
                parent.UpdateSelectedNode(selectedNode);
            }
        }

        /// <summary>
        /// With null, every node in this subtree is deselected. With a node, only that node is set
        /// selected and the others keep their state. Each write also goes through the IsSelected
        /// setter's root reporting.
        /// </summary>
        public void PropagateSelected(TreeViewItemViewModel selectedNode)
        {
            if (selectedNode == null)
            {
                IsSelected = false;
            }
            else if (selectedNode == this)
            {
                IsSelected = true;
            }

            foreach (var child in Children)
            {
                child.PropagateSelected(selectedNode);
            }
        }

        protected virtual bool CanAdd(object parameter) { return true; }

        /// <summary>
        /// Adds a node named "New Node" with type key "New". InsertChild is virtual, so a grouping
        /// subclass files it in a folder.
        /// </summary>
        protected virtual void OnAdd(object parameter)
        {
            InsertChild(new TreeViewNodeViewModel("New Node", "New"), true);
        }

        protected virtual bool CanRemove(object parameter) { return true; }

        /// <summary>
        /// Removes only this node; TreeViewCategoryViewModel overrides this to confirm first and
        /// remove the children too.
        /// </summary>
        protected virtual void OnRemove(object parameter)
        {
            Remove();
        }
    }
}
