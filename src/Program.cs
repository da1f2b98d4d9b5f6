/*
 * Builds and runs the migration window from the folder arguments. Each argument becomes one
 * sourceFileList, and AddFolder walks its directory tree depth first, putting every folder both
 * into that source's flat FolderList and into a TreeView node. Each FolderList entry therefore
 * holds the same TreeNode object that the window shows. App settings then fill the mailbox list,
 * the default user and the client and tenant ids on a new AccessParameters before the window is
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using vsoftware_comman_api;

namespace PeldeLix
{
    public static class Program
    {
        // Each argument is a folder of .eml files, with its subfolders.
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(CreateWindow(args));
        }

        public static MigrateToOffice365 CreateWindow(string[] folders)
        {
            var treeView = new TreeView();
            treeView.CheckBoxes = true;
            var sources = new List<sourceFileList>();
            foreach (string folder in folders)
            {
                // Trimming the trailing separator lets GetFileName return the folder's own name:
                // "C:\mail\" becomes "C:\mail", so FileName is "mail". Without the trim,
                // GetFileName returns an empty string.
                string path = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar);
                var source = new sourceFileList();
                source.FilePath = path;
                source.FileName = Path.GetFileName(path);
                source.FolderList = new List<clsFolderList>();
                treeView.Nodes.Add(AddFolder(source.FolderList, path));
                sources.Add(source);
            }

            var settings = ConfigurationManager.AppSettings;
            var window = new MigrateToOffice365();
            window.sourceFileListData = sources;
            window.treeView = treeView;
            window.MailBoxList = (settings["Mailboxes"] ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(m => m.Trim()).ToList();
            window.defaultusername = settings["DefaultUser"];
            window._access_paramiter = new AccessParameters();
            window._access_paramiter.enterprise_client_id = settings["ClientId"];
            window._access_paramiter.enterprise_tenant_id = settings["TenantId"];
            // No licence exists here: the window always runs as the demo.
            window.SoftwareAs = "Demo";
            return window;
        }

        static TreeNode AddFolder(List<clsFolderList> folderList, string path)
        {
            var node = new TreeNode(Path.GetFileName(path));
            // Every folder starts checked, so by default the whole tree is selected for import.
            node.Checked = true;
            var folder = new clsFolderList();
            folder.FullPath = path;
            folder.TreeNode = node;
            folderList.Add(folder);
            // The parent is added before the recursion, so FolderList is in pre-order: each folder
            // comes before all of its subfolders, and siblings are sorted by path.
            foreach (string subfolder in Directory.GetDirectories(path).OrderBy(d => d))
            {
                node.Nodes.Add(AddFolder(folderList, subfolder));
            }
            return node;
        }
    }
}
