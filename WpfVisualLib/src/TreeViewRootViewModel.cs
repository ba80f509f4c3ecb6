/*
 * The top node of a tree: a grouping node that also holds the currently selected descendant, set
 * through its children's UpdateSelectedNode and IsSelected setters.
 */
namespace WpfVisualLib
{
    public class TreeViewRootViewModel : TreeViewNodeViewModel
    {
        TreeViewItemViewModel selectedTreeNode;
        public TreeViewItemViewModel SelectedTreeNode
        { 
            get { return selectedTreeNode; }
            set
            {
                selectedTreeNode = value;

                OnPropertyChanged("SelectedTreeNode");
            }
        }
        public TreeViewRootViewModel() : this("Root") {}
        public TreeViewRootViewModel(string name) : base(name) {}
    }
}
