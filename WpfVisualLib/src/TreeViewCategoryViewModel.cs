/*
 * A folder node that TreeViewNodeViewModel creates when it groups children by TypeKey. Its one
 * menu entry, Remove, asks for confirmation and then removes every child and the folder itself.
 */
using System.Windows;

namespace WpfVisualLib
{
    public class TreeViewCategoryViewModel : TreeViewItemViewModel
    {
        public TreeViewCategoryViewModel()
        {
            icon = "icon_folder";
            contextMenuMap = new System.Collections.ObjectModel.ObservableCollection<TreeViewContextMenuItemViewModel>
            {
                new TreeViewContextMenuItemViewModel("Remove", OnRemove, CanRemove, "icon_delete") ,
            };
        }

        /// <summary>
        /// key becomes TypeKey, which TreeViewNodeViewModel compares with a child's TypeKey to
        /// choose this folder.
        /// </summary>
        public TreeViewCategoryViewModel(string name, string key)
            : base(name)
        {
            typeKey = key;
            icon = "icon_folder";
            contextMenuMap = new System.Collections.ObjectModel.ObservableCollection<TreeViewContextMenuItemViewModel>
            {
                new TreeViewContextMenuItemViewModel("Remove", OnRemove, CanRemove, "icon_delete") ,
            };
        }

        protected override void OnRemove(object parameter)
        {
            if (MessageBox.Show("Are you sure to remove all items in this group?", "Confirm to Remove", MessageBoxButton.OKCancel, MessageBoxImage.Warning,  MessageBoxResult.Cancel)== MessageBoxResult.OK)
            {
                // The children are copied first because each item.Remove() reaches RemoveChild on
                // this folder and changes Children during the loop.
                foreach (var item in System.Linq.Enumerable.ToList(Children)) 
                { 
                    item.Remove(); 
                }
                Remove();
            }
        }
    }
}
