/*
 * Represents one context-menu entry: a header, a command built from the given execute and
 * can-execute delegates, and an icon looked up by resource key in the application's resources.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace WpfVisualLib
{
    public class TreeViewContextMenuItemViewModel : WpfVisualLibViewModelBase
    {
        private string icon;
        private ImageSource iconSourceCache;

        public string Header
        {
            get;
            private set;
        }

        public System.Windows.Input.ICommand Command { get; private set; }

        /// <summary>
        /// A found icon is cached. A null or empty key, a null lookup result or a lookup exception
        /// all give null, and because nothing is cached then, the lookup runs again on the next
        /// read.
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
                        return iconSourceCache;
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
        public TreeViewContextMenuItemViewModel(string header, Action<object> execute, Predicate<object> canExecute, string iconID = null)
        {
            Header = header;
            icon = iconID;
            // RelayCommand gets wrappers that pass the command parameter unchanged to execute and
            // canExecute.
            Command = new RelayCommand(p =>
            {
                execute(p);
            }, p => { return canExecute(p); });
        }
    }
}
