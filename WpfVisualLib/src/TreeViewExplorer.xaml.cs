/*
 * Shows a tree of view models inside a user control. Assigning Root passes a TreeViewRootViewModel
 * to the container's DataContext. A null or other value clears the tree's ItemsSource instead.
 * Right-pressing an item selects it before the press is handled further. A left press on the tree
 * makes the root call PropagateSelected with null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WpfVisualLib.Properties;

namespace WpfVisualLib
{
    public partial class TreeViewExplorer : UserControl
    {
        public static readonly DependencyProperty RootProperty = DependencyProperty.Register(nameof(Root), typeof(TreeViewRootViewModel), typeof(TreeViewExplorer), new FrameworkPropertyMetadata(null,
            FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender, RootPropertyChanged), RootPropertyValidate);
        public TreeViewRootViewModel Root
        {
            get { return (TreeViewRootViewModel)this.GetValue(RootProperty); }
            set { this.SetValue(RootProperty, value); }
        }
        private static bool RootPropertyValidate(object value)
        {
            return value == null || value is TreeViewItemViewModel;
        }

        /// <summary>
        /// Static callback registered with the property metadata. It forwards to the instance whose
        /// Root changed.
        /// </summary>
        private static void RootPropertyChanged(DependencyObject sender, 
            DependencyPropertyChangedEventArgs e)
        {
            if (sender is TreeViewExplorer tvE)
                tvE.OnRootChanged(e);
        }
        public TreeViewExplorer()
        {
            InitializeComponent();
        }

        private void OnRootChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                // Only a TreeViewRootViewModel becomes the DataContext. The early return leaves
                // the tree's items untouched in that case.
                if (e.NewValue is TreeViewRootViewModel rootVM)
                {
                    container.DataContext = rootVM;
                    return;
                }
            }
            // Reached when the new value is null or not a root view model. The container's
            // DataContext keeps its previous value.
            tree.ItemsSource = null;
        }

        private void TreeViewItem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Runs in the preview phase, so the item under the pointer is already selected when
            // later handlers see the right-button press.
            if(sender is TreeViewItem tItem)
                tItem.IsSelected = true;
        }

        private void Tree_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Skipped while Root is unset, so PropagateSelected is never called on a null root.
            if(sender is TreeView && Root!=null)
                Root.PropagateSelected(null);    
        }
    }
}
