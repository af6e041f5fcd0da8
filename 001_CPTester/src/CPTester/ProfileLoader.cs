/*
 * Presents a dialog that shows a profile directory tree for loading a file, choosing a save path
 * or creating a folder, and lets permitted users reorganise that tree. Init picks the root
 * directory from the extension, the user's access-code permission or a start folder, builds the
 * tree with PopulateTreeView and sets up save or load mode. okButton_Click fills selectedFile,
 * which the caller reads through GetSelectedFile, GetRelativeName and IsFolder once the dialog has
 * closed. Folder nodes use image index 0 with a DirectoryInfo tag and file nodes use index 1 with
 * a FileInfo tag, and most handlers depend on that pairing. Drag-and-drop and cut/copy/paste both
 * end in MoveFile, while delete, access-code and rename actions change the disk and then rebuild
 * the tree.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;

namespace CPTester
{
    public partial class ProfileLoader : Form
    {
        /// <summary>
        /// Node picked up in ItemDrag; DragDrop passes it to MoveFile as the source.
        /// </summary>
        private TreeNode dragee;
        /// <summary>
        /// Folder node currently highlighted as a drop target, so DragOver can restore its colours
        /// when the pointer moves to another folder.
        /// </summary>
        private TreeNode oldNode;
        /// <summary>
        /// Default node colours taken from the root node after the first build, used to undo the
        /// drag highlight and the light-blue cut/copy marking.
        /// </summary>
        private Color unselectedBack, unselectedFore;
        /// <summary>
        /// Result of the dialog: a file path, a folder path or an empty string if nothing was
        /// chosen.
        /// </summary>
        private string selectedFile;
        /// <summary>
        /// Directory the tree is rooted at; GetRelativeName strips it from selectedFile and every
        /// rebuild starts from it.
        /// </summary>
        private string rootPath;
        /// <summary>
        /// File extension shown in the tree, including the dot; an empty value puts the dialog in
        /// folder-creation mode, where no files are listed.
        /// </summary>
        private string extension;
        private string savingAs;
        /// <summary>
        /// True when a save name was supplied, which makes OK build a target path rather than
        /// require an existing file.
        /// </summary>
        private bool saving;
        /// <summary>
        /// Access-code table stored under the Profiles directory, mapping codes to folders.
        /// </summary>
        private accessList access;

        /// <summary>
        /// Node marked by Cut or Copy and waiting for Paste; null when nothing is pending.
        /// </summary>
        private TreeNode editNode;
        /// <summary>
        /// Chooses whether Paste copies editNode (true) or moves it (false).
        /// </summary>
        private bool copyingEditNode;
        /// <summary>
        /// Allows OK to return a selected folder in load mode; hasReturnedFolder records that it
        /// did.
        /// </summary>
        private bool canReturnFolder;
        private bool hasReturnedFolder;
        /// <summary>
        /// Label for the root node; null gives "Scenarios". It must be set before Init, because
        /// Init builds the tree.
        /// </summary>
        private string rootNodeName;
        /// <summary>
        /// Root directory of the tree, chosen in Init and reused by the folder rename to rebuild
        /// the tree.
        /// </summary>
        private DirectoryInfo info;

        public ProfileLoader(String ext, string title, string saveName)
        {
            Init(ext, title, saveName, false, null);
        }

        public ProfileLoader(string ext, string title, string saveName, bool folderOK)
        {
            Init(ext, title, saveName, folderOK, null);
        }

        public ProfileLoader(string ext, string title, string saveName, string startFolder)
        {
            Init(ext, title, saveName, false, startFolder);
        }

        public ProfileLoader(string ext, string title, string saveName, string startFolder, string rootName)
        {
            // Assigned before Init because PopulateTreeView, which Init calls, reads rootNodeName.
            rootNodeName = rootName;
            Init(ext, title, saveName, false, startFolder);
        }

        private void Init(string ext, string title, string saveName, bool folderOK, string startFolder)
        {
            InitializeComponent();
            selectedFile = string.Empty;
            extension = ext;
            canReturnFolder = folderOK;
            hasReturnedFolder = false;

            // The access list is always read from the Profiles directory, even when the dialog
            // browses terminals or analysers.
            access = new accessList(FormMain.mGenSetAccess.GetDefaultProfileDirectory() + "\\Profiles");

            switch (extension)
            {
                case ".xrt": // Terminal
                    label1.Text = "Save Terminal Sim As";
                    rootPath = FormMain.mGenSetAccess.GetDefaultProfileDirectory() + "\\Terminals";
                    break;
                case ".xra": // Analyser
                    label1.Text = "Save Analyser As";
                    rootPath = FormMain.mGenSetAccess.GetDefaultProfileDirectory() + "\\Analysers";
                    break;
                default:
                    if (saveName != null)
                    {
                        label1.Text = "Save Scenario As";
                    }

                    if(startFolder == null)
                    {
                        // The permission string of the current user level may hold a 'P' followed
                        // by an access code; for "ABP7" the code is "7", and that code's folder
                        // becomes the root. A 'P' at index 0 is not used, because idx must be
                        // greater than 0.
                        string permStr = FormMain.userlogin.GetPermission(FormMain.userlogin.GetCurrentUserLevel());
                        int idx = permStr.IndexOf('P');
                        if (idx > 0)
                        {
                            info = access.GetDirFromCode(permStr.Substring(idx + 1));
                        }
                        // No code, or a code that maps to no folder, falls back to the Profiles
                        // directory.
                        if(info == null)
                        {
                            rootPath = FormMain.mGenSetAccess.GetDefaultProfileDirectory() + "\\Profiles";
                        }
                    }
                    else
                    {
                        // A start folder is taken relative to the Profiles directory, and rootPath
                        // is then derived from it below.
                        info = new DirectoryInfo(FormMain.mGenSetAccess.GetDefaultProfileDirectory() + "\\Profiles\\" + startFolder);
                    }

                    break;
            }

            // For terminals and analysers info is still null here, so the tree is rooted at
            // rootPath. In the other cases rootPath is rewritten to the chosen folder so that
            // rebuilds and GetRelativeName use the same root.
            if (info == null)
            {
                info = new DirectoryInfo(rootPath);
            }
            else
            {
                rootPath = info.FullName;
            }

            this.Text = title;
            treeView1.HideSelection = false;

            // If the directory is missing, the tree stays empty and the save box keeps its default
            // visibility.
            if (info.Exists)
            {
                PopulateTreeView(info);

                saving = saveName != null;
                if (saving)
                {
                    savingAs = saveName;
                    saveTitle.Text = saveName;
                }
                else
                {
                    saveTitle.Visible = false;
                }
                // The root node has just been created, so its colours are the defaults that later
                // highlights are reset to.
                if (treeView1.Nodes.Count > 0)
                {
                    unselectedBack = treeView1.Nodes[0].BackColor;
                    unselectedFore = treeView1.Nodes[0].ForeColor;
                }
            }

            // Users without the delete-profile permission can neither drag nodes nor use any
            // context-menu action.
            if (FormMain.userlogin.Allowed(FormMain.UserPermissions.DELETE_PROFILE))
            {
                treeView1.AllowDrop = true;
            }
            else
            {
                contextMenuStrip1.Enabled = false; ;
            }

            // With no extension, GetFiles lists nothing and OK creates the folder named in the
            // text box, so the label asks for a folder name.
            if (ext.Length == 0)
            {
                label1.Text = "New Folder Name";
            }
            else
            {
                extension = ext;
            }
        }

        /// <summary>
        /// Records, by full path, whether each folder node is expanded, walking down the tree
        /// recursively, so a rebuild can reopen the same folders. Every node built in this class
        /// has a non-null Tag, which the type test needs; file nodes are skipped.
        /// </summary>
        void GetExpansionInfo(TreeNodeCollection nodes, Dictionary<String, bool> exp)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Tag.GetType() == typeof(DirectoryInfo))
                {
                    exp.Add(((DirectoryInfo)node.Tag).FullName, node.IsExpanded);
                    GetExpansionInfo(node.Nodes, exp);
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole tree from disk: it saves the expansion state, clears the nodes, adds
        /// a root tagged with rootPath, then adds folders before files. Folders keep their earlier
        /// expanded state, and the root is always expanded.
        /// </summary>
        void PopulateTreeView(DirectoryInfo info)
        {
            Dictionary<string, bool> exp = new Dictionary<string, bool>();
            GetExpansionInfo(treeView1.Nodes, exp);
            
            treeView1.Nodes.Clear();
            TreeNode rootNode = new TreeNode(rootNodeName == null ? "Scenarios" : rootNodeName, 0, 0);
            treeView1.Nodes.Add(rootNode);
            rootNode.Tag = new DirectoryInfo(rootPath);
            // Expansion state is keyed by full path, so a folder that was moved or renamed comes
            // back collapsed.
            GetDirectories(info.GetDirectories(), extension, rootNode.Nodes, exp);
            GetFiles(info, extension, rootNode.Nodes);
            rootNode.Expand();
        }

        /// <summary>
        /// Adds one node per directory, depth first: each node gets its subfolders, then its files,
        /// and only then is it added to the parent collection.
        /// </summary>
        private void GetDirectories(DirectoryInfo[] subDirs, string ext, TreeNodeCollection nodeToAddTo, Dictionary<String, bool> exp)
        {
            TreeNode aNode;
            string permStr;
            DirectoryInfo[] subSubDirs;
            bool expand;
            foreach (DirectoryInfo subDir in subDirs)
            {
                aNode = new TreeNode(subDir.Name, 0, 0);
                aNode.Tag = subDir;
                // Folders that hold an access code show it in brackets, e.g. "Sales (42)". Any
                // code that reads node.Text therefore sees the suffix as well.
                permStr = access.GetCodeFromFullPath(subDir.FullName);
                if (permStr.Length > 0)
                {
                    aNode.Text = aNode.Text + " (" + permStr + ")";
                }
                subSubDirs = subDir.GetDirectories();
                if (subSubDirs.Length != 0)
                {
                    GetDirectories(subSubDirs, ext, aNode.Nodes, exp);
                }
                GetFiles(subDir, ext, aNode.Nodes);
                nodeToAddTo.Add(aNode);

                expand = false;
                // TryGetValue sets expand to false when the path was not seen before, so new
                // folders start collapsed.
                exp.TryGetValue(subDir.FullName, out expand);
                if(expand)
                {
                    aNode.Expand();
                }
            }
        }

        /// <summary>
        /// Adds name-sorted file nodes for files that match ext; with an empty ext (folder mode) it
        /// adds nothing.
        /// </summary>
        private void GetFiles(DirectoryInfo dir, string ext, TreeNodeCollection nodeToAddTo)
        {
            if (ext.Length == 0)
            {
                return;
            }

            TreeNode aNode;
            FileInfo[] fileInfo = dir.GetFiles();
            FileSorter fs = new FileSorter(FileSorter.CompareBy.Name);
            Array.Sort(fileInfo, fs);

            foreach (FileInfo file in fileInfo)
            {
                // FileInfo.Extension includes the dot and == is case-sensitive, so ".XRM" does not
                // match ".xrm".
                if (file.Extension == ext)
                {
                    // The shown text drops the extension and turns '$' into '/': "A$B.xrm" is
                    // shown as "A/B".
                    aNode = new TreeNode(file.Name.Substring(0, file.Name.Length - ext.Length).Replace("$", "/"), 1, 1);
                    aNode.Tag = file;
                    nodeToAddTo.Add(aNode);
                }
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            TreeNode node = treeView1.SelectedNode;

            if (extension.Length > 0)   // It is a profile
            {
                if (saving)  // Saving
                {
                    // With no selection the new file goes in the root; with a folder selected it
                    // goes in that folder; with a file selected that file's path is reused, so it
                    // is overwritten.
                    if (node == null || node.Tag == null)
                    {
                        selectedFile = rootPath + "\\" + ProfileDefinition.ConvertNameToFile(saveTitle.Text) + extension;
                    }
                    else if (node.Tag.GetType().Name == "DirectoryInfo")
                    {
                        selectedFile = ((DirectoryInfo)node.Tag).FullName + "\\" + ProfileDefinition.ConvertNameToFile(saveTitle.Text) + extension;
                    }
                    else // replacing an existing file
                    {
                        selectedFile = ((FileInfo)node.Tag).FullName;
                    }
                    DialogResult = DialogResult.OK;
                }
                else  // Load
                {
                    // Load mode needs a file node; a folder is accepted only when canReturnFolder
                    // is set, and IsFolder then reports true.
                    if (node != null && node.Tag != null && node.Tag.GetType().Name != "DirectoryInfo")
                    {
                        FileInfo fi = (FileInfo)node.Tag;
                        selectedFile = fi.FullName;
                        DialogResult = DialogResult.OK;
                    }
                    else if (canReturnFolder && node != null && node.Tag != null)
                    {
                        DirectoryInfo fi = (DirectoryInfo)node.Tag;
                        selectedFile = fi.FullName;
                        hasReturnedFolder = true;
                        DialogResult = DialogResult.OK;
                    }
                    else
                    {
                        MessageBox.Show("No Profile Selected", "Load Profile", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                }
            }
            else    // New / Rename folder
            {
                // Folder mode: the parent is the selected folder, or the root when nothing or a
                // file is selected. A non-empty name creates the subfolder at once, before the
                // dialog returns its path.
                if (node == null || node.Tag == null)
                {
                    selectedFile = rootPath;
                }
                else if (node.Tag.GetType().Name == "DirectoryInfo")
                {
                    selectedFile = ((DirectoryInfo)node.Tag).FullName;
                }
                else
                {
                    selectedFile = rootPath;
                }
                if (saveTitle.Text.Length > 0)
                {
                    selectedFile = selectedFile + "//" + saveTitle.Text;
                    Directory.CreateDirectory(selectedFile);
                }
                DialogResult = DialogResult.OK;
            }
            this.Close();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            // Leaves selectedFile as it was, so after a Cancel it is empty unless an earlier OK
            // set it.
            DialogResult = DialogResult.Cancel;
            this.Close();
        }

        public string GetSelectedFile()
        {
            return selectedFile;
        }

        /// <summary>
        /// Double-clicking a folder opens or closes it; double-clicking anything else acts like
        /// pressing OK, so a file is loaded or overwritten.
        /// </summary>
        private void treeView1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            TreeNode node = treeView1.GetNodeAt(e.X, e.Y);
            if (node != null)
            {
                treeView1.SelectedNode = node;
                if (node.Tag != null && node.Tag.GetType().Name == "DirectoryInfo")
                {
                    node.Toggle();
                }
                else
                {
                    okButton_Click(sender, e);
                }
            }
        }

        /// <summary>
        /// Gives selectedFile relative to rootPath, minus a three-letter extension: with root
        /// "C:\P" and selection "C:\P\Demo\Test.xrm" it returns "Demo\Test". A selection no longer
        /// than the root, such as an empty string or the root itself, gives "".
        /// </summary>
        public string GetRelativeName()
        {
            if (selectedFile.Length <= rootPath.Length)
            {
                return "";
            }

            // The +1 skips the path separator after the root.
            string relativeName = selectedFile.Substring(rootPath.Length + 1);
            
            // Only a dot exactly four characters from the end counts as an extension, so names
            // with longer or shorter extensions are returned whole.
            int elen = relativeName.Length - 4;
            if (elen > 0 && relativeName[elen] == '.')   // remove extension if there is one
            {
                return relativeName.Substring(0, relativeName.Length - 4);
            }

            return relativeName;
        }

        public bool IsFolder()
        {
            return hasReturnedFolder;
        }

        /// <summary>
        /// Creates a folder inside the selected folder, inside the parent of a selected file, or in
        /// the root when nothing is selected. The tree is then rebuilt from rootPath with the
        /// expansion state kept.
        /// </summary>
        private void newFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TreeNode node = treeView1.SelectedNode;
            DirectoryInfo dir;
            if (node == null)
            {
                dir = new DirectoryInfo(rootPath);
            }
            else if (node.ImageIndex == 0)
            {
                dir = (DirectoryInfo)node.Tag;                
            }
            else
            {
                FileInfo finfo = (FileInfo)node.Tag;
                dir = finfo.Directory;
            }

            FormTextEntry f = new FormTextEntry(FormMain.lang.GetMessage(405), "Folder Creation");
            f.SetText("New Folder");
            if (f.ShowDialog() == DialogResult.OK)
            {
                // Directory.CreateDirectory does nothing if the folder already exists, so reusing
                // a name adds no node and raises no error.
                Directory.CreateDirectory(dir.FullName + "\\" + f.GetText());

                Dictionary<string, bool> exp = new Dictionary<string, bool>();

                GetExpansionInfo(treeView1.Nodes, exp);
                treeView1.Nodes.Clear();
                dir = new DirectoryInfo(rootPath);
                // This rebuild uses its own root label rather than rootNodeName.
                TreeNode rootNode = new TreeNode("TestProfiles", 0, 0);
                treeView1.Nodes.Add(rootNode);
                rootNode.Tag = new DirectoryInfo(rootPath);
                GetDirectories(dir.GetDirectories(), extension, rootNode.Nodes, exp);
                GetFiles(dir, extension, rootNode.Nodes);
                rootNode.Expand();
            }
        }

        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TreeNode node = treeView1.SelectedNode;
            if (node != null)
            {
                // ".xrm" is passed whatever the dialog's extension is, so the current-profile
                // check in DeleteItem applies to every file deletion.
                DeleteItem(node, ".xrm");
            }
        }

        private void treeView1_DragDrop(object sender, DragEventArgs e)
        {
            // DragEventArgs coordinates are in screen space and have to be converted before
            // hit-testing the tree.
            Point destPoint = treeView1.PointToClient(new Point(e.X, e.Y));

            TreeNode destNode = treeView1.GetNodeAt(destPoint);
            if (destNode != null && destNode.ImageIndex == 0) // It is a folder
            {
                // Bit 8 of KeyState is the Ctrl key; holding Ctrl while dropping a file copies it,
                // while folders are always moved. Drops onto files or empty space are ignored.
                MoveFile(dragee, destNode, (dragee.ImageIndex > 0) && ((e.KeyState & 8) != 0));            
                // Repaints the form so the drop-target highlight is redrawn.
                this.Invalidate(new Region(this.ClientRectangle));
                treeView1.SelectedNode = destNode;
                // A pending Cut or Copy is dropped after any drag, so Paste cannot act on a stale
                // node.
                editNode = null;
            }
        }

        private void treeView1_DragEnter(object sender, DragEventArgs e)
        {
            // DragOver sets the effect each time the pointer moves, so entering starts with no
            // effect.
            e.Effect = DragDropEffects.None;
        }

        private void treeView1_DragOver(object sender, DragEventArgs e)
        {
            // Move is shown over any point, not only folders; DragDrop then ignores targets that
            // are not folders.
            e.Effect = DragDropEffects.Move;
            Point destPoint = treeView1.PointToClient(new Point(e.X, e.Y));

            TreeNode node = treeView1.GetNodeAt(destPoint);
            if (node != null && node.ImageIndex == 0)
            {
                node.BackColor = Color.DarkBlue;
                node.ForeColor = Color.White;
                // Only one folder is highlighted at a time: the previous one gets the saved
                // default colours back.
                if (oldNode != null && oldNode != node)
                {
                    oldNode.BackColor = unselectedBack;
                    oldNode.ForeColor = unselectedFore;
                }
                oldNode = node;
            }
        }

        private void treeView1_ItemDrag(object sender, ItemDragEventArgs e)
        {
            TreeNode node = (TreeNode)e.Item;
            dragee = node;
            // Starting oldNode at the dragged node means its colours are reset once the pointer
            // reaches another folder.
            oldNode = node;
            DoDragDrop(node, DragDropEffects.Move);
        }

        /// <summary>
        /// Moves or copies Node1 into folder Node2. A folder is moved with its whole subtree and
        /// the tree rebuilt; a file is moved or copied and its node patched in place. Callers must
        /// pass a folder node as Node2.
        /// </summary>
        private void MoveFile(TreeNode Node1, TreeNode Node2, bool copy) // It is a profile, so Node2 should be a folder
        {
            DirectoryInfo sDir, dDir;
            if (Node1.Tag.GetType().Name == "DirectoryInfo") // first node is folder
            {
                sDir = (DirectoryInfo)Node1.Tag;
                dDir = (DirectoryInfo)Node2.Tag;
                // Dropping a folder onto itself is ignored.
                if (sDir.FullName != dDir.FullName) // Not location won't change
                {
                    string sPath = sDir.FullName;
                    string dPath = dDir.FullName + "\\" + sDir.Name;
                    try
                    {
                        Directory.Move(sPath, dPath); // This moves the drag node directory to the dest node dir
                    }
                    catch (IOException ex)
                    {
                        // Into one of its own subfolders, or onto a folder of the same name
                        MessageBox.Show(ex.Message, "Copy/Move", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }

                    // The tree is rebuilt before stored references are updated, so the folder
                    // shows at its new place even if the updates below fail.
                    PopulateTreeView(new DirectoryInfo(rootPath));

                    // Only files directly inside the moved folder are visited; GetFiles without
                    // options does not look in subfolders.
                    sDir = new DirectoryInfo(dPath);                    
                    // Each terminal and analyser file gets its old and new paths passed to
                    // FormProfileEditor.ModifyStagePath, over the whole root.
                    foreach (FileInfo fi in sDir.GetFiles("*.xrt"))
                    {
                        FormProfileEditor.ModifyStagePath(new DirectoryInfo(rootPath), sPath + "\\" + fi.Name, dPath + "\\" + fi.Name, true);                    
                    }

                    foreach (FileInfo fi in sDir.GetFiles("*.xra"))
                    {
                        FormProfileEditor.ModifyStagePath(new DirectoryInfo(rootPath), sPath + "\\" + fi.Name, dPath + "\\" + fi.Name, true);
                    }

                    foreach (FileInfo fi in sDir.GetFiles("*.xrm"))
                    {
                        // Are any references to this profile in the General settings, if so they must be updated
                        FormMain.currentInstance.UpdateProfileButtons(sPath + "\\" + fi.Name, dPath + "\\" + fi.Name);
                    }
                }
                return; 
            }

            // From here Node1 is a file node.
            FileInfo fInfo = (FileInfo)Node1.Tag; // It is one of the profile types
            DirectoryInfo tInfo = (DirectoryInfo)Node2.Tag;

            string fullPath = tInfo.FullName + "\\" + fInfo.Name;

            // If the copy-name dialog is cancelled nothing happens, because the move branch is not
            // taken.
            if (copy)
            {
                FormTextEntry f = new FormTextEntry(FormMain.lang.GetMessage(138), "Profile Copy");
                f.SetText("Copy of " + Node1.Text);
                if(f.ShowDialog() == DialogResult.OK)
                {
                    // The typed name goes through ConvertNameToFile and keeps the source file's
                    // extension.
                    fullPath = tInfo.FullName + "\\" + ProfileDefinition.ConvertNameToFile(f.GetText()) + fInfo.Extension;
                    if(File.Exists(fullPath))
                    {
                        if(MessageBox.Show(FormMain.lang.GetMessage(432), "Profile Copy", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                        {
                            return;
                        }
                    }
                    File.Copy(fInfo.FullName, fullPath, true);
                    // The new node is added without a rebuild and shows the typed name as it was
                    // entered.
                    TreeNode node = new TreeNode(f.GetText(), 1, 1);
                    Node2.Nodes.Add(node);
                    Node2.BackColor = unselectedBack;
                    Node2.ForeColor = unselectedFore;
                    node.Tag = new FileInfo(fullPath);
                    // Clears the light-blue mark from a Copy command on the source node.
                    Node1.BackColor = unselectedBack;

                    return;
                }
            }
            else
            {
                FileInfo destInfo = (FileInfo)Node1.Tag;
                DirectoryInfo dirInfo = (DirectoryInfo)Node2.Tag;
                // Moving a file into the folder it is already in does nothing.
                if (destInfo.Directory.FullName != dirInfo.FullName)
                {
                    bool doit = true;
                    if(File.Exists(fullPath))
                    {
                        // Declining the overwrite leaves both files as they are; accepting deletes
                        // the existing file first so the move cannot clash with it.
                        doit = (MessageBox.Show("Scenario name already exists\r\nOverwrite ?", "Copy/Move", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes);
                        if(doit)
                        {
                            File.Delete(fullPath);
                        }
                    }
                    if(doit)
                    {
                        Directory.Move(destInfo.FullName, fullPath);
                        // Keeps the main form's current profile pointing at the file after it
                        // moves.
                        if (destInfo.FullName == FormMain.currentInstance.currentProfile)
                        {
                            FormMain.currentInstance.currentProfile = fullPath;
                        }
                        // A new node replaces the old one so its Tag carries the new path.
                        TreeNode node = new TreeNode(Node1.Text, 1, 1);
                        Node1.Remove();
                        Node2.Nodes.Add(node);
                        Node2.BackColor = unselectedBack;
                        Node2.ForeColor = unselectedFore;
                        node.Tag = new FileInfo(fullPath);
                        // Are any references to this profile in the General settings, if so they must be updated
                        FormMain.currentInstance.UpdateProfileButtons(destInfo.FullName, fullPath);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes a folder or file node after confirmation and rebuilds the tree only if something
        /// was removed.
        /// </summary>
        private void DeleteItem(TreeNode node, string ext)
        {
            bool deleted = false;
            if (node.ImageIndex == 0)
            {
                DirectoryInfo info = (DirectoryInfo)node.Tag;
                // Only empty folders can be deleted; any file or subfolder stops the deletion with
                // a warning.
                if (info.GetDirectories().Length > 0 || info.GetFiles().Length > 0)
                {
                    MessageBox.Show(node.Text + FormMain.lang.GetMessage(406), "Folder Deletion", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                if (MessageBox.Show(FormMain.lang.GetMessage(407) + node.Text, "Folder Deletion", MessageBoxButtons.OKCancel) == DialogResult.OK)
                {
                    info.Delete();
                    deleted = true;
                }
            }
            else
            {
                FileInfo info = (FileInfo)node.Tag;
                if (info.Exists)
                {
                    if (ext == ".xrm")
                    {
                        deleted = false;
                        // The profile loaded in the main form cannot be deleted.
                        if (info.FullName == FormMain.currentInstance.currentProfile)
                        {
                            MessageBox.Show(FormMain.lang.GetMessage(299), FormMain.lang.GetMessage(361), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                            return;
                        }
                    }
                    if (MessageBox.Show(FormMain.lang.GetMessage(407) + node.Text, FormMain.lang.GetMessage(361), MessageBoxButtons.OKCancel) == DialogResult.OK)
                    {
                        // Profile button references are cleared (new path "") before the file is
                        // removed.
                        FormMain.currentInstance.UpdateProfileButtons(info.FullName, "");
                        info.Delete();
                        deleted = true;
                    }
                }
            }
            if (deleted)
            {
                PopulateTreeView(new DirectoryInfo(rootPath));
            }
        }

        /// <summary>
        /// Assigns an access code to the selected folder. CheckDuplication decides what happens:
        /// Both returns without changes; Directory asks whether to replace the folder's existing
        /// code; Code asks whether to take the code from the folder that holds it. Every path that
        /// reaches AddCode has cleared the clash first.
        /// </summary>
        private void assignAccessCodeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TreeNode node = treeView1.SelectedNode;
            if (node != null && node.ImageIndex == 0)
            {
                FormTextEntry f = new FormTextEntry(FormMain.lang.GetMessage(430), FormMain.lang.GetMessage(377));
                f.SetText("");
                if (f.ShowDialog() == DialogResult.OK && f.GetText().Length > 0)
                {
                    DirectoryInfo dir = (DirectoryInfo)node.Tag;
                    accessList.Duplications dupl = access.CheckDuplication(f.GetText(), dir);
                    switch (dupl)
                    {
                        case accessList.Duplications.Both:
                            return;
                        case accessList.Duplications.Directory:
                            if (MessageBox.Show(FormMain.lang.GetMessage(378) + " \"" + access.GetCodeFromFullPath(dir.FullName) + "\"\r\n" + FormMain.lang.GetMessage(379), FormMain.lang.GetMessage(377), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                            {
                                return;
                            }
                            access.RemoveCode(dir);
                            break;
                        case accessList.Duplications.Code:
                            if (MessageBox.Show(FormMain.lang.GetMessage(380) + " \"" + access.GetRelativeDirFromCode(f.GetText()) + "\"\r\n" + FormMain.lang.GetMessage(381), FormMain.lang.GetMessage(377), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                            {
                                return;
                            }
                            access.RemoveCode(f.GetText());
                            break;
                    }

                    access.AddCode(f.GetText(), dir);

                    // The rebuild refreshes the "(code)" suffixes on folder labels.
                    PopulateTreeView(new DirectoryInfo(rootPath));
                }
            }
        }

        private void removeAccessCodeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TreeNode node = treeView1.SelectedNode;
            if (node != null && node.ImageIndex == 0)
            {
                DirectoryInfo dir = (DirectoryInfo)node.Tag;
                string acCode = access.GetCodeFromFullPath(dir.FullName);
                // Folders without a code are left as they are.
                if (acCode.Length > 0)
                {
                    access.RemoveCode(acCode);
                    PopulateTreeView(new DirectoryInfo(rootPath));
                }
            }
        }

        private void buttonHelp_Click(object sender, EventArgs e)
        {
            FormMain.currentInstance.AppHelp(this, "html\\hs65.htm");
        }

        private void pasteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TreeNode node = treeView1.SelectedNode;
            // Paste only targets a folder node and then clears the pending node, so each Cut or
            // Copy pastes once.
            if (node.ImageIndex == 0 && editNode != null)
            {
                MoveFile(editNode, node, copyingEditNode);
                editNode = null;
            }
        }

        private void moveCutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            editNode = treeView1.SelectedNode;
            // The light-blue mark shows the node waiting for Paste; MoveFile or the next tree
            // rebuild removes it.
            editNode.BackColor = Color.LightBlue;
            copyingEditNode = false;
        }

        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            editNode = treeView1.SelectedNode;
            editNode.BackColor = Color.LightBlue;
            copyingEditNode = true;
        }

        /// <summary>
        /// Rewrites the menu items' text and enabled state for the selected node. It addresses
        /// items by position (0 New Folder, 1 Delete, 2 Cut, 3 Copy, 4 Paste, 5 Assign, 6 Remove),
        /// so reordering the designer's Items list changes which item each line edits. Rename (7)
        /// is left unchanged.
        /// </summary>
        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
            string fname;
            TreeNode node = treeView1.SelectedNode;
            if (node != null)
            {
                ToolStripItemCollection nodes = contextMenuStrip1.Items;                
                if (node.ImageIndex == 0)
                {
                    fname = node.Text;
                }
                else
                {
                    // For a file, menu texts name its parent folder, since new folders and pastes
                    // go there.
                    fname = node.Parent.Text;
                }
                nodes[0].Text = "New Folder in \"" + fname + "\"";

                // For the root, delete, cut and copy are disabled.
                if (node.Parent == null)
                {
                    nodes[1].Text = "Delete";
                    nodes[1].Enabled = false;
                    nodes[2].Text = "Cut (Move)";
                    nodes[2].Enabled = false;
                    nodes[3].Text = "Copy";
                    nodes[3].Enabled = false;
                }
                else
                {
                    nodes[1].Text = "Delete \"" + node.Text + "\"";
                    nodes[1].Enabled = true;
                    nodes[2].Text = "Cut (Move) \"" + node.Text + "\"";
                    nodes[2].Enabled = true;
                    // Only files can be copied; the Copy item is disabled for folders.
                    if (node.ImageIndex == 0)
                    {
                        nodes[3].Text = "Copy";
                        nodes[3].Enabled = false;
                    }
                    else
                    {
                        nodes[3].Text = "Copy \"" + node.Text + "\"";
                        nodes[3].Enabled = true;
                    }
                }

                if (editNode == null)
                {
                    nodes[4].Enabled = false;
                    nodes[4].Text = "Paste";
                }
                else
                {

                    nodes[4].Enabled = true;

                    if (copyingEditNode)
                    {
                        nodes[4].Text = "Paste a copy of \"" + editNode.Text + "\" into \"" + fname + "\"";
                    }
                    else
                    {
                        nodes[4].Text = "Move \"" + editNode.Text + "\" into \"" + fname + "\"";
                    }

                }

                // Access codes can be set only on folders below the root.
                if (node.ImageIndex == 0 && node.Parent != null)
                {
                    nodes[5].Enabled = true;
                    nodes[5].Text = "Assign an Access Code to \"" + node.Text + "\"";
                    DirectoryInfo dir = (DirectoryInfo)node.Tag;
                    string acCode = access.GetCodeFromFullPath(dir.FullName);
                    if (acCode.Length > 0)
                    {
                        nodes[6].Enabled = true;
                        nodes[6].Text = "Remove Access Code \"" + acCode + "\" from \"" + node.Text + "\"";
                    }
                    else
                    {
                        nodes[6].Text = "Remove Access Code";
                        nodes[6].Enabled = false;
                    }
                }
                else
                {
                    nodes[5].Text = "Assign Access Code";
                    nodes[5].Enabled = false;
                    nodes[6].Text = "Remove Access Code";
                    nodes[6].Enabled = false;
                }
            }
        }

        private void treeView1_MouseDown(object sender, MouseEventArgs e)
        {
            // TreeView does not select a node on right-click by default, so this makes the context
            // menu act on the node under the pointer.
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                // Point where mouse is clicked
                Point p = new Point(e.X, e.Y);
                // Get the node that the user has clicked
                TreeNode node = treeView1.GetNodeAt(p);

                if (node != null)
                {
                    // Select the node the user has Right-Clicked on
                    treeView1.SelectedNode = node;
                }
            }
        }
        private void renameToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TreeNode node = treeView1.SelectedNode;
            if (node != null)
            {
                // File rename: the node shows the typed text, while the file on disk gets the
                // ConvertNameToFile form of it.
                if (node.ImageIndex != 0)
                {
                    FileInfo fInfo = (FileInfo)node.Tag;
                    FormTextEntry f = new FormTextEntry("New Name for " + node.Text, "Rename Scenario");
                    f.SetText(node.Text);
                    if (f.ShowDialog() == DialogResult.OK)
                    {
                        string newName = f.GetText();
                        if (newName != node.Text)
                        {
                            node.Text = newName;
                            // The file keeps its extension.
                            string newFullName = fInfo.DirectoryName + "\\" + ProfileDefinition.ConvertNameToFile(newName) + fInfo.Extension;
                            // FileInfo.MoveTo updates this FileInfo to the new path, so the node's
                            // Tag stays valid without a rebuild.
                            fInfo.MoveTo(newFullName);
                        }
                    }
                }
                else
                {
                    // Folder rename: the name is used on disk as typed, and the tree is rebuilt
                    // from the root because every child node's Tag still holds the old path.
                    DirectoryInfo dInfo = (DirectoryInfo)node.Tag;
                    FormTextEntry f = new FormTextEntry("New Name for " + node.Text, "Rename Folder");
                    f.SetText(node.Text);
                    if (f.ShowDialog() == DialogResult.OK)
                    {
                        string newName = f.GetText();
                        if (newName != node.Text)
                        {
                            if (MessageBox.Show("WARNING !\r\n\r\nYou are about to change the name of a scenario folder.\r\nThis means that all references to any of the scenarios in this folder, or any of its sub folders, will change.\r\n\r\nIf any of these scenarios are allocated to a shortcut button, or referred to by an auto selection scenario or the barcode reader references, then these references will need to be amended.  If the currently selected scenariois in this folder then it will need to be re-selected before next use.\r\n\r\nDO YOU WISH TO CONTINUE ?", "Scenario Folder Rename", MessageBoxButtons.YesNo, MessageBoxIcon.Stop) == DialogResult.Yes)
                            {
                                node.Text = newName;
                                string newFullName = dInfo.Parent.FullName + "\\" + newName;
                                // Throws if the parent folder already contains a folder with that
                                // name.
                                dInfo.MoveTo(newFullName);
                                PopulateTreeView(info);
                            }
                        }
                    }
                }
            }
        }
    }
}
