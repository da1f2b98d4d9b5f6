using System.Collections.Generic;

namespace vsoftware_comman_api
{
    // One source of .eml files: a folder and its subfolders, and the mailbox it goes to.
    public class sourceFileList
    {
        public string FilePath { get; set; }
        public string FileName { get; set; }
        public string Mailbox { get; set; }
        public string Status { get; set; }
        public List<clsFolderList> FolderList { get; set; }
    }
}
