/*
 * A tree node that can group its children into TreeViewCategoryViewModel folders by TypeKey.
 * Turning Grouped on moves the non-folder children into one folder per non-empty key, plus an
 * "Other" folder keyed "OTHER" for the rest, and adds the folders in Name order. Turning it off
 * moves the folder members back up as a Name-sorted list. While grouped, AppendChild and
 * InsertChild route each new child to the folder matching its TypeKey and create one when needed.
 * Its context menu offers Add and Remove.
 */
using System.Collections.Generic;
using System.Linq;

namespace WpfVisualLib
{
    public class TreeViewNodeViewModel : TreeViewItemViewModel
    {
        /// <summary>
        /// typeKey stays null here, so while its parent is grouped such a node goes to the Other
        /// folder.
        /// </summary>
        public TreeViewNodeViewModel()
        {
            icon = "icon_building";
            contextMenuMap = new System.Collections.ObjectModel.ObservableCollection<TreeViewContextMenuItemViewModel>
            {
                new TreeViewContextMenuItemViewModel("Add", OnAdd, CanAdd, "icon_add_thick") ,
                new TreeViewContextMenuItemViewModel("Remove", OnRemove, CanRemove, "icon_delete") ,
            };
        }
        public TreeViewNodeViewModel(string name, string type = "")
            : base(name)
        {
            icon = "icon_building";
            typeKey = type;
            contextMenuMap = new System.Collections.ObjectModel.ObservableCollection<TreeViewContextMenuItemViewModel>
            {
                new TreeViewContextMenuItemViewModel("Add", OnAdd, CanAdd, "icon_add_thick") ,
                new TreeViewContextMenuItemViewModel("Remove", OnRemove, CanRemove, "icon_delete") ,
            };
        }

        protected override void OnGroupedChanged()
        {
            base.OnGroupedChanged();

            if (Grouped)
            {
                // Only non-folder children are regrouped. If there are none, Children is left
                // untouched.
                List<TreeViewItemViewModel> nodelist = Children.Where(c => !(c is TreeViewCategoryViewModel)).ToList();
                if (nodelist != null && nodelist.Count > 0)
                {
                    Children.Clear();
                    // Typed groups keep their members in previous relative order, while the Other
                    // folder below sorts its members by Name. Folders are then sorted by Name, so
                    // keys Beam and Wall plus untyped nodes give Beam, Other, Wall.
                    var query = from item in nodelist
                                where !string.IsNullOrEmpty(item.TypeKey)
                                group item by item.TypeKey;
                    List<TreeViewCategoryViewModel> categoryNodes = new List<TreeViewCategoryViewModel>();
                    foreach (var group in query)
                    {
                        TreeViewCategoryViewModel newGroupNode = new TreeViewCategoryViewModel(group.Key, group.Key);
                        foreach (var node in group)
                        {
                            // The folder's AppendChild also repoints each node's parent to the
                            // folder.
                            newGroupNode.AppendChild(node);
                        }
                        categoryNodes.Add(newGroupNode);
                    }

                    List<TreeViewItemViewModel> othernodelist = nodelist.Where(item => string.IsNullOrEmpty(item.TypeKey)).ToList();
                    if (othernodelist != null && othernodelist.Count > 0)
                    {
                        TreeViewCategoryViewModel newGroupNode = new TreeViewCategoryViewModel("Other", "OTHER");
                        var orderedItem = othernodelist.OrderBy(item => item.Name);
                        foreach (var item in orderedItem)
                        {
                            newGroupNode.AppendChild(item);
                        }
                        categoryNodes.Add(newGroupNode);
                    }

                    if (categoryNodes.Count > 0)
                    {
                        var orderedItem = categoryNodes.OrderBy(newitem => newitem.Name);
                        foreach (var newItem in orderedItem)
                        {
                            // base.AppendChild skips this class's override. While Grouped, the
                            // override would otherwise file the folder under a new folder named
                            // after its own TypeKey.
                            base.AppendChild(newItem);
                        }
                    }
                }
            }
            else
            {
                // Nodes that are direct children are collected with the folder members and sorted
                // together by Name.
                List<TreeViewItemViewModel> retrievedNodeList = new List<TreeViewItemViewModel>();
                List<TreeViewCategoryViewModel> categoryList = new List<TreeViewCategoryViewModel>();
                foreach (var item in this.Children)
                {
                    if (item is TreeViewCategoryViewModel categoryModel)
                    {
                        categoryList.Add(categoryModel);
                    }

                    if (item is TreeViewNodeViewModel node)
                    {
                        retrievedNodeList.Add(node);
                    }
                }
                // With no folders present, the children are left as they are, unsorted.
                if (categoryList.Count > 0)
                {
                    Children.Clear();
                    foreach (var categoryitem in categoryList)
                    {
                        foreach (var newitem in categoryitem.Children)
                        {
                            // The base AppendChild below resets each moved node's parent to this
                            // node. The folders themselves are not added back.
                            retrievedNodeList.Add(newitem);
                        }
                    }
                    var orderedItem = retrievedNodeList.OrderBy(newitem => newitem.Name);
                    foreach (var newItem in orderedItem)
                    {
                        base.AppendChild(newItem);
                    }
                }
            }
        }

        /// <summary>
        /// While grouped, an existing folder with an equal TypeKey takes the child. Otherwise a
        /// non-empty key gets a new folder named and keyed after it, and an empty or null key goes
        /// into the "OTHER" folder, which is created if absent. A child keyed "OTHER" joins the
        /// Other folder through the first check.
        /// </summary>
        public override void AppendChild(TreeViewItemViewModel child, bool muted = true)
        {
            if (Grouped)
            {
                List<TreeViewItemViewModel> categorylist = Children.Where(c => c is TreeViewCategoryViewModel).ToList();
                foreach (var item in categorylist)
                {
                    if (item.TypeKey == child.TypeKey)
                    {
                        item.AppendChild(child, muted);
                        return;
                    }
                }
                if (!string.IsNullOrEmpty(child.TypeKey))
                {
                    TreeViewCategoryViewModel newcategory = new TreeViewCategoryViewModel(child.TypeKey, child.TypeKey);
                    newcategory.AppendChild(child, muted);
                    // The new folder goes after the existing ones, not in Name order. base is used
                    // so it is not filed again.
                    base.AppendChild(newcategory, muted);
                }
                else
                {
                    List<TreeViewItemViewModel> othercategorylist = categorylist.Where(g => g.TypeKey == "OTHER").ToList();
                    if (othercategorylist.Count == 1)
                    {
                        othercategorylist[0].AppendChild(child, muted);
                    }
                    else if (othercategorylist.Count == 0)
                    {
                        TreeViewCategoryViewModel newcategory = new TreeViewCategoryViewModel("Other", "OTHER");
                        newcategory.AppendChild(child, muted);
                        base.AppendChild(newcategory, muted);
                    }
                }
            }
            else
            {
                base.AppendChild(child, muted);
            }
        }

        /// <summary>
        /// Routes the child like AppendChild, but an existing folder inserts it in Name order. A
        /// newly created folder holds only the child and is appended at the end.
        /// </summary>
        public override void InsertChild(TreeViewItemViewModel child, bool muted = true)
        {
            if (Grouped)
            {
                List<TreeViewItemViewModel> categorylist = Children.Where(c => c is TreeViewCategoryViewModel).ToList();
                foreach (var item in categorylist)
                {
                    if (item.TypeKey == child.TypeKey)
                    {
                        item.InsertChild(child, muted);
                        return;
                    }
                }
                if (!string.IsNullOrEmpty(child.TypeKey))
                {
                    TreeViewCategoryViewModel newcategory = new TreeViewCategoryViewModel(child.TypeKey, child.TypeKey);
                    newcategory.AppendChild(child, muted);
                    base.AppendChild(newcategory, muted);
                }
                else
                {
                    List<TreeViewItemViewModel> othercategorylist = categorylist.Where(g => g.TypeKey == "OTHER").ToList();
                    if (othercategorylist.Count == 1)
                    {
                        othercategorylist[0].InsertChild(child, muted);
                    }
                    else if (othercategorylist.Count == 0)
                    {
                        TreeViewCategoryViewModel newcategory = new TreeViewCategoryViewModel("Other", "OTHER");
                        newcategory.AppendChild(child, muted);
                        base.AppendChild(newcategory, muted);
                    }
                }
            }
            else
            {
                // When not grouped, the child is placed among its siblings in Name order.
                base.InsertChild(child, muted);
            }
        }
    }
}
