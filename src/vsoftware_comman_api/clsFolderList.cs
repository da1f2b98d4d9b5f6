using System.Windows.Forms;

namespace vsoftware_comman_api
{
    // One folder of a source, with the tree node whose check says whether it is imported.
    public class clsFolderList
    {
        public string FullPath { get; set; }
        public TreeNode TreeNode { get; set; }
    }
}
