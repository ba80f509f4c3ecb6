/*
 * A window that exposes an object and a title through a small view model, which it sets as its
 * DataContext.
 */
using System.Windows;

namespace WpfVisualLib
{
    public partial class PropertiesDlg : Window
    {
        public object Properties { get; set; }
        private PropertiesDlgVM vm;

        public PropertiesDlg(object item, string title)
        {
            InitializeComponent();
            vm = new PropertiesDlgVM(item, title);
            DataContext = vm;
        }

        /// <summary>
        /// Copies the view model's object back to Properties and then sets DialogResult to true,
        /// which closes a window opened with ShowDialog.
        /// </summary>
        private void btnDialogOk_Click(object sender, RoutedEventArgs e)
        {
            this.Properties = vm.Properties;
            this.DialogResult = true;
        }
    }

    class PropertiesDlgVM : WpfVisualLibViewModelBase
    {
        public object Properties { get; set; }
        public string Title { get; set; }

        public PropertiesDlgVM(object item, string title)
        {
            this.Properties = item;
            Title = title;
        }
    }
}
