using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Shoozla.Helpers;

namespace Shoozla.ViewModel
{
    internal class FolderExplorerViewModel : ViewModelBase
    {
        private readonly object _dummyNode;
        public Dictionary<String, DirectoryInfo> InternalSelectedFolders;

        private TreeView foldersTree;
        private bool IgnoreEvents;
        bool _showHint;

        DirectoryInfo _parentFolder;




        /// <summary>
        ///  The starting path to load the view.
        /// </summary>
        public FolderExplorerViewModel(DirectoryInfo path, TreeView treeSource, Window view)
            : base(view, App.MainView)
        {
            foldersTree = treeSource;
            _dummyNode = new Object();
            ShowHint = true;

            // the list of folders selected by the user
            this.InternalSelectedFolders = new Dictionary<string, DirectoryInfo>();

            this.ParentFolder = path;            
        }

        /// <summary>
        /// This method expand the previous folders selected by the user
        /// When the window is opened after the second time.
        /// </summary>
        private void SetPreviousStatus()
        {
            if (ParentFolder == null || AppModel.FoldersSelected == null)
            {
                return;
            }

            foreach (var folder in AppModel.FoldersSelected)
            {
                IgnoreEvents = true;
                this.ExpandUntil(folder, (TreeViewItem)foldersTree.Items[0]);
            }
        }
             


        /// <summary>
        ///  True when the user doesn't select a root folder
        /// </summary>
        public bool ShowHint
        {
            get { return _showHint; }
            set
            {
                if (value != _showHint)
                {
                    _showHint = value;
                    OnPropertyChanged("ShowHint");
                }
            }
        }

        /// <summary>
        ///  Gets the parent folder in the view
        /// </summary>
        public DirectoryInfo ParentFolder
        {
            get 
            { 
                return _parentFolder; 
            }
            set
            {
                if (value == null)
                {
                    return;
                }

                // hide the tips
                ShowHint = false;

                // set the primary folder
                _parentFolder = value;

                // load it into the treeview
                AddFolderToView(_parentFolder);
                OnPropertyChanged("ParentFolder");
            }
        }


        RelayCommand _CmdCancel;
        public RelayCommand CmdCancel
        {
            get
            {
                if (_CmdCancel == null)
                {
                    _CmdCancel = new RelayCommand(param => { DoCmdCancel(); }, o => true);
                }
                return _CmdCancel;
            }
        }

        RelayCommand _CmdApply;
        public RelayCommand CmdApply
        {
            get
            {
                if (_CmdApply == null)
                {
                    _CmdApply = new RelayCommand(param => { DoCmdApply(); }, o =>
                    {
                        if (InternalSelectedFolders.Count > 0) return true;
                        else
                            return false;
                    });
                }
                return _CmdApply;
            }
        }




        private void DoCmdCancel()
        {
            this.View.DialogResult = false;
            OnRequestClose();
        }


        private void DoCmdApply()
        {
            if (InternalSelectedFolders.Count > 0)
            {
                AppModel.ParentFolder = ParentFolder;
                AppModel.FoldersSelected = this.InternalSelectedFolders.Values.ToList();    
                this.View.DialogResult = true;
            }
            else
            {
                this.View.DialogResult = false;
            }

            OnRequestClose();
        }


        public void folder_UnChecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Get the CheckBox and TreeViewItem that are bound to the Folder
                CheckBox cb = sender as CheckBox;
                TreeViewItem tvi = (TreeViewItem)cb.Tag;

                DirectoryInfo di = (DirectoryInfo)tvi.Tag;
                if (InternalSelectedFolders.ContainsKey(di.FullName))
                {
                    InternalSelectedFolders.Remove(di.FullName);
                }

                if (IgnoreEvents)
                {
                    return;
                }

                foreach (var innerDirectory in this.CheckUntil(tvi, false))
                {
                    InternalSelectedFolders.Remove(innerDirectory.FullName);
                }
            }
            catch (NullReferenceException)
            { }
        }

        public void folder_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Get the CheckBox and TreeViewItem that are bound to the Folder
                CheckBox cb = sender as CheckBox;
                TreeViewItem tvi = (TreeViewItem)cb.Tag;
                DirectoryInfo di = (DirectoryInfo)tvi.Tag;

                if (InternalSelectedFolders.ContainsKey(di.FullName))
                {
                    return;
                }

                // add it in the list
                this.InternalSelectedFolders.Add(di.FullName, di);

                if (IgnoreEvents)
                {
                    return;
                }

                IgnoreEvents = true;
                // set all the children as checked
                List<DirectoryInfo> directories = this.CheckUntil(tvi, true);
                foreach (var innerDirectory in directories)
                {
                    if (!InternalSelectedFolders.ContainsKey(innerDirectory.FullName))
                    {
                        InternalSelectedFolders.Add(innerDirectory.FullName, innerDirectory);
                    }
                }

                IgnoreEvents = false;
                tvi.IsSelected = true;
            }
            catch (NullReferenceException)
            { }
        }

        // The event given for the loading must be RoutedEventArgs...
        void folder_Expanded(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = (TreeViewItem)sender;

            if (sender == null)
            {
                return;
            }

            if (item.Items.Count == 1 && item.Items[0] == _dummyNode)
            {
                // clean the item
                item.Items.Clear();

                try
                {
                    // Loop over the subdirectory of the directory and add a node for each 
                    DirectoryInfo folder = (DirectoryInfo)item.Tag;
                    
                    foreach (DirectoryInfo subDir in folder.EnumerateDirectories())
                    {
                        // Create directory node, with the correct header, image, path (tag) and a 'dummy' node to make 
                        // it expandable
                        TreeViewItem subItem = new TreeViewItem();
                        subItem.Header = subDir.Name;
                        subItem.Tag = subDir;
                        subItem.Items.Add(_dummyNode);
                        TreeViewItemProps.SetIsChecked(subItem, false);

                        // Add this item to the parent
                        item.Items.Add(subItem);
                    }
                }
                catch
                {
                    // ignore
                }

            }
        }


        void folder_Collpased(object sender, RoutedEventArgs e)
        {
        }


        public void AddFolderToView(DirectoryInfo folder)
        {
            UIHelper.SetWaitCursor();
            
            try
            {
                if (folder != null)
                {
                    this.InternalSelectedFolders.Clear();
                    foldersTree.Items.Clear();

                    TreeViewItem item = new TreeViewItem();
                    item.Header = folder.Name;
                    item.Tag = folder;
                    item.Items.Add(_dummyNode);

                    // The event given for the loading must be RoutedEventArgs...
                    item.Expanded += folder_Expanded;
                    item.Collapsed += folder_Collpased;

                    TreeViewItemProps.SetIsRootLevel(item, true);
                    TreeViewItemProps.SetIsChecked(item, false);
                    foldersTree.Items.Add(item);
                    item.IsSelected = true;
                    item.IsExpanded = true;
                    this.ReadChildren(item);

                    ShowHint = false;
                }
            }
            catch (UnauthorizedAccessException e)
            {
                AppModel.LogEntry("[ERROR] AddFolderToView: " + e.Message);
                
                return;
            }
            finally
            {
                UIHelper.SetNormalCursor();
            }
        }


        /// <summary>
        /// Returns the index of the root folder item the given folder belongs to, or -1.
        /// </summary>
        private int FolderAlreadyRead(DirectoryInfo folder)
        {
            int i = -1;
            foreach (TreeViewItem item in foldersTree.Items)
            {
                DirectoryInfo di = item.Tag as DirectoryInfo;
                if (di != null)
                {
                    if (folder.FullName.StartsWith(di.FullName) == true)
                    {
                        // The folder belongs to an existing parent
                        i = foldersTree.Items.IndexOf(item);
                        break;
                    }
                }
            }

            return i;
        }




        /// <summary>
        /// Recursive Expand given the fullpath, we need to know the full path
        /// </summary>
        private void ExpandUntil(DirectoryInfo target, TreeViewItem sourceItem)
        {
            DirectoryInfo di = sourceItem.Tag as DirectoryInfo;
            if (di != null && target.FullName == di.FullName)
            {
                TreeViewItemProps.SetIsChecked(sourceItem, true);
                return;
            }

            foreach (TreeViewItem item in sourceItem.Items)
            {
                DirectoryInfo childDirectory = item.Tag as DirectoryInfo;

                if (childDirectory != null)
                {
                    // if we found the directory to expand we stop and select the node
                    if (target.FullName == childDirectory.FullName)
                    {
                        TreeViewItemProps.SetIsChecked(item, true);
                        return;
                    }
                    else if (target.FullName.StartsWith(childDirectory.FullName))
                    {
                        item.IsExpanded = true;
                        ExpandUntil(target, item);
                    }
                }
            }
        }



        /// <summary>
        /// ReadChildren is a recursive method that fills up the TreeView with all the directory
        /// info of a given root directory.
        /// </summary>
        /// <param name="item">TreeViewItem into which the directory will be added</param>
        private void ReadChildren(TreeViewItem item)
        {
            folder_Expanded(item, null);

            // for every child
            for (var i = 0; i < item.Items.Count; i++)
            {
                try
                {
                    // Add the children of this directory
                    TreeViewItem subitem = (TreeViewItem)item.Items[i];
                    this.ReadChildren(subitem);

                }
                catch
                {
                    // Ignore
                }
            }
        }



        private List<DirectoryInfo> CheckUntil(TreeViewItem item, bool IsChecked)
        {
            List<DirectoryInfo> directories = new List<DirectoryInfo>();

            // for every child
            for (var i = 0; i < item.Items.Count; i++)
            {
                try
                {
                    // go inside and activate the checkbox 
                    TreeViewItem subitem = (TreeViewItem)item.Items[i];
                    DirectoryInfo subDirectory = (DirectoryInfo)subitem.Tag;
                    directories.Add(subDirectory);

                    TreeViewItemProps.SetIsChecked(subitem, IsChecked);

                    // will turn the other items up to the end
                    directories.AddRange(this.CheckUntil(subitem, IsChecked));
                }
                catch
                {
                    // Ignore
                }
            }

            return directories;
        }
    }
}
