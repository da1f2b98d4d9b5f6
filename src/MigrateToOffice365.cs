/*
 * Shows a window in which each source tree of exported .eml messages is paired with an Office 365
 * mailbox and then uploaded through Exchange Web Services. On load, sources without a mailbox are
 * matched to one by the part of their name before '@', and the caller's TreeView is flattened so
 * that only checked folders are imported later. Clicking a row opens EWS_Mapping to change the
 * pairing, and the import button starts a BackgroundWorker running LoadData, which walks sources,
 * folders and files in order, resolves each target folder through O365_Lib and retries busy-server
 * replies. UI writes from the worker go through Invoke, and RefreshTokan, called on every progress
 * report, renews the OAuth token and pushes the new ExchangeService into _access_paramiter, the
 * form and the current O365_Lib. The caller must set sourceFileListData, MailBoxList, treeView and
 * _access_paramiter before the form loads.
 */
using Aspose.Email.Storage.Pst;
using BrightIdeasSoftware;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using vsoftware_comman_api;


namespace PeldeLix
{
    public partial class MigrateToOffice365 : Form
    {
        /// <summary>
        /// The caller-set properties below must be assigned before the form is shown, because
        /// MigrateToOffice365_Load reads them, and its treeView read sits outside any try block.
        /// </summary>
        public MigrateToOffice365() {

            InitializeComponent();
            // The region is built after InitializeComponent because it reads the panel's final
            // Width and Height; the 4-by-4 ellipse rounds each corner of the panel slightly.
            panelDesktop.Region = System.Drawing.Region.FromHrgn(CreateRoundRectRgn(0, 0, panelDesktop.Width, panelDesktop.Height, 4, 4));
        }

        /// <summary>
        /// GDI call that returns a handle to a rounded-rectangle region in pixel coordinates; the
        /// last two arguments give the size of the ellipse used for the corners.
        /// </summary>
        [DllImport("Gdi32.dll", EntryPoint = "CreateRoundRectRgn")]
        private static extern IntPtr CreateRoundRectRgn
        (
            int nLeftRect, // x-coordinate of upper-left corner
            int nTopRect, // y-coordinate of upper-left corner
            int nRightRect, // x-coordinate of lower-right corner
            int nBottomRect, // y-coordinate of lower-right corner
            int nWidthEllipse, // width of ellipse
            int nHeightEllipse // height of ellipse
        );

        /// <summary>
        /// Token state shared with the caller: the current ExchangeService, the
        /// AuthenticationResult, session expiry, client and tenant ids, and the _delete_action
        /// switch that picks between GetAccessToken and RefreshAccessToken.
        /// </summary>
        public AccessParameters _access_paramiter { get; set; }
        /// <summary>
        /// Despite its name it holds a directory path: the folder being imported plus
        /// "_uploaditems", into which successfully uploaded files are moved when checkBoxSuccess is
        /// ticked.
        /// </summary>
        private string MoveMailAfterUpload_message = "";
        sourceFileList CurrentSource;
        public string SoftwareAs { get; set; }
        public Product pd { get; set; }
        /// <summary>
        /// Set by the Cancel button and polled by LoadData before each source, each folder and each
        /// file, so a cancel takes effect only after the file in progress finishes, including any
        /// busy-server retries.
        /// </summary>
        bool cancel_process = false;
        string currentmailbox = "";
        /// <summary>
        /// Flat list of every node of treeView, built once on load so CheckFolderForSave can look a
        /// folder up by FullPath without walking the tree.
        /// </summary>
        List<System.Windows.Forms.TreeNode> ListTreeNode = new List<System.Windows.Forms.TreeNode>();
        public List<clsFolderList> FolderList { get; set; }

        /// <summary>
        /// Mailbox given on load to any source whose file name matches no entry of MailBoxList.
        /// </summary>
        public string defaultusername { get; set; }
        public string usertype { get; set; }
        /// <summary>
        /// Non-null only while the mapping dialog is open; ColumnMapping checks it so a second
        /// click cannot open a second dialog, and the dialog's FormClosed handler sets it back to
        /// null.
        /// </summary>
        vsoftware_comman_api.EWS_Mapping szFrmMapping;
        public string tempPath { get; set; }

        /// <summary>
        /// Supplied by the caller; the Checked state of its nodes, matched by FullPath, decides
        /// which folders LoadData imports.
        /// </summary>
        public TreeView treeView { get; set; }
        /// <summary>
        /// One entry per source, giving FilePath, FileName, FolderList, Mailbox and Status; the
        /// last three of the shown columns come from these through the designer's aspect names.
        /// </summary>
        public List<sourceFileList> sourceFileListData { get; set; }
        /// <summary>
        /// Addresses offered for mapping; while it is empty neither the mapping dialog nor
        /// ChangeMappingField does anything.
        /// </summary>
        public List<String> MailBoxList { get; set; }

        public bool connecting_thread { get; set; }

        /// <summary>
        /// Service used for uploads; RefreshTokan replaces it after each renewal and copies it into
        /// o365_Lib so both use the same credentials.
        /// </summary>
        public ExchangeService exservices { get; set; }
        string DestinationStoreName = "";
        string SourceOSTPath = "";

        PersonalStorage personalStorage;

        string foldername = "";

        PersonalStorage pst;

        Folder CurrentFolder;
        FolderInfo currentFolder;
        Folder ContactCurrentFolder;
        Folder CalendarCurrentFolder;

        Folder TaskCurrentFolder;
        Folder NotesCurrentFolder;

        /// <summary>
        /// Created afresh for each source in LoadData with that source's mailbox; it keeps the
        /// resolved target folder in EWS_CurrentFolder between the folder lookup and the uploads.
        /// </summary>
        O365_Lib o365_Lib;
        List<savingLogProgress> MessageLog;
        /// <summary>
        /// Row of fastObjectListView1 for the folder being imported; its saved_message_count is
        /// raised per successful upload and redrawn through ReportingMessage.
        /// </summary>
        savingLogProgress tempLog;

        /// <summary>
        /// Renews the access token when needed and shows its state in labelTokan. With an existing
        /// service it refreshes only when the session ends in under 10 minutes; without one it
        /// acquires a token and builds a new ExchangeService. Being async void, callers such as
        /// ReportingMessage cannot wait for it, so LoadData polls ews_refresh instead. Every label
        /// write checks InvokeRequired because it runs from both the UI thread and the worker
        /// thread.
        /// </summary>
        async void RefreshTokan()
        {
            string TokanStatus = "Please wait ....";
            double time_interval = 0;
            DateTime currentTime = DateTime.Now;

            if (_access_paramiter.exservices != null)
            {
                try
                {
                    TokanStatus= _access_paramiter.currentmailbox+" Tokan Expire Time : "+_access_paramiter.session_expire_time.LocalDateTime.ToString();
                    // Minutes left until expiry: expiry at 14:05 with the clock at 13:58 gives 7,
                    // which is below 10 and triggers a refresh. If reading the expiry throws,
                    // time_interval keeps its 0 and the refresh runs as well.
                    time_interval = _access_paramiter.session_expire_time.LocalDateTime.Subtract(currentTime).TotalMinutes;
                    TokanStatus = TokanStatus + " (Minute :" + time_interval.ToString() + ")";
                }
                catch
                {

                }
                
                try
                {
                    if (time_interval < 10)
                    {
                        // Raised before the await so a caller polling this flag holds until the
                        // new token is in place; it is cleared only after the success message is
                        // written.
                        ews_refresh = true;
                        if (labelTokan.InvokeRequired)
                        {
                            labelTokan.Invoke(new MethodInvoker(delegate
                            {
                                labelTokan.Text = "Please wait -- refresh access token";
                            }));
                        }
                        else
                        {
                            labelTokan.Text = "Please wait -- refresh access token";
                        }

                        if (_access_paramiter != null)
                        {
                            try
                            {
                                AuthenticationResult authResult = null;
                                try
                                {
                                    // The result is stored on _access_paramiter too, so every
                                    // holder of the shared object sees the new token.
                                    _access_paramiter.authResult = authResult = await _access_paramiter.RefreshAccessToken(authResult, _access_paramiter);

                                    if (authResult != null)
                                    {
                                        // Update the Exchange service object with the new access token
                                        _access_paramiter.exservices.Credentials = new OAuthCredentials(authResult.AccessToken);
                                        // Credentials are replaced on the shared service object
                                        // and that same object is then handed to this form and to
                                        // o365_Lib, so code holding the earlier reference also
                                        // uses the new token.
                                        exservices = _access_paramiter.exservices;

                                        if (o365_Lib != null)
                                        {
                                            o365_Lib.exservices = exservices;
                                        }

                                        
                                    }

                                    if (labelTokan.InvokeRequired) {
                                        labelTokan.Invoke(new MethodInvoker(delegate
                                        {
                                            labelTokan.Text = "Refresh tokan Successfully: " + _access_paramiter.authResult.Account.Username;
                                        }));
                                    }
                                    else {
                                        labelTokan.Text = "Refresh tokan Successfully: " + _access_paramiter.authResult.Account.Username;
                                    }
                                        ews_refresh = false;
                                }
                                catch (MsalException ex)
                                {
                                    if (labelTokan.InvokeRequired) {
                                        labelTokan.Invoke(new MethodInvoker(delegate
                                        {
                                            labelTokan.Text = "Error acquiring access token: " + ex.Message;
                                        }));
                                    }
                                    else {
                                        labelTokan.Text = "Error acquiring access token: " + ex.Message;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                if (labelTokan.InvokeRequired) {
                                    labelTokan.Invoke(new MethodInvoker(delegate
                                    {
                                        labelTokan.Text = ex.Message;
                                    }));
                                }
                                else {
                                    labelTokan.Text = ex.Message;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (labelTokan.InvokeRequired) {
                        labelTokan.Invoke(new MethodInvoker(delegate
                        {
                            labelTokan.Text = ex.Message;
                        }));
                    }
                    else {
                        labelTokan.Text = ex.Message;
                    }
                }
            }
            else
            {
                try
                {
                    if (labelTokan.InvokeRequired)
                    {
                        labelTokan.Invoke(new MethodInvoker(delegate
                        {
                            labelTokan.Text = "Please wait -- refresh access token";
                        }));
                    }
                    else
                    {
                        labelTokan.Text = "Please wait -- refresh access token";
                    }

                    // Created on demand so the reads and writes of its properties below have an
                    // object to work on.
                    if (_access_paramiter == null)
                    {
                        _access_paramiter = new AccessParameters();
                    }

                    try
                    {
                        AuthenticationResult authResult = null;
                        try
                        {
                            ews_refresh = true;

                            // The public client is built from the enterprise client id and tenant
                            // id with the "common" authority on the public Azure cloud; the
                            // authority name is also recorded in Tenant_type.
                            var options = new PublicClientApplicationOptions
                            {
                                ClientId = _access_paramiter.enterprise_client_id,
                                TenantId = _access_paramiter.enterprise_tenant_id
                            };
                            var AuthorityUrl = "common";

                            _access_paramiter.Tenant_type = AuthorityUrl;

                            var publicClientApplication = PublicClientApplicationBuilder
                               .CreateWithApplicationOptions(options)
                               .WithAuthority(AzureCloudInstance.AzurePublic, AuthorityUrl, true)
                               .Build();

                            // _delete_action chooses GetAccessToken; otherwise RefreshAccessToken
                            // is tried with a null prior result. Both calls block on .Result, so
                            // this branch runs synchronously on whichever thread called
                            // RefreshTokan.
                            if (_access_paramiter._delete_action)
                            {
                                _access_paramiter.authResult = authResult = _access_paramiter.GetAccessToken(_access_paramiter).Result;
                            }
                            else
                            {
                                _access_paramiter.authResult = authResult = _access_paramiter.RefreshAccessToken(authResult, _access_paramiter).Result;
                            }

                            if (publicClientApplication != null)
                            {
                                // Lists the accounts cached by the public client, blocking until
                                // the call returns.
                                var accounts = publicClientApplication.GetAccountsAsync().Result;
                            }

                            ews_refresh = false;
                        }
                        catch (MsalException ex)
                        {
                            MessageBox.Show("Error acquiring access token: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }

                        try
                        {
                            #region // create exchange service object 

                            if (authResult != null)
                            {

                                // A new service aimed at the Office 365 EWS endpoint; the
                                // X-AnchorMailbox header names the signed-in user so requests are
                                // routed to that user's mailbox.
                                _access_paramiter.exservices = new ExchangeService();
                                _access_paramiter.exservices.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");
                                _access_paramiter.exservices.Credentials = new OAuthCredentials(authResult.AccessToken);
                                _access_paramiter.exservices.HttpHeaders.Add("X-AnchorMailbox", authResult.Account.Username);

                                try
                                {

                                    // FindFolders under the message root is the first call made
                                    // with the new token; only when it returns is the timeout
                                    // raised to 900000 ms, which is 15 minutes, and a failure is
                                    // shown in a message box.
                                    FolderView view = new FolderView(Int32.MaxValue);
                                    var folders = _access_paramiter.exservices.FindFolders(WellKnownFolderName.MsgFolderRoot, view);
                                    _access_paramiter.exservices.Timeout = 900000;
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                            }

                            #endregion
                        }
                        catch (MsalException ex)
                        {
                            MessageBox.Show("Error acquiring access token: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }

                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                    // Cleared whatever happened above, so a failed acquisition still releases
                    // LoadData's wait loop, which then goes on with whatever exservices holds.
                    ews_refresh = false;

                    #region // Refresh token and set new period 
                    // The new service reaches the form and the current O365_Lib only when one was
                    // actually built.
                    if (_access_paramiter.exservices != null)
                    {
                        exservices = _access_paramiter.exservices;
                        if(o365_Lib != null)
                        {
                            o365_Lib.exservices = exservices;
                        }
                    }

                    #endregion

                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }

                try
                {
                    // Here the expiry text is read after the acquisition, unlike the first branch,
                    // where it is read before the refresh.
                    TokanStatus = _access_paramiter.currentmailbox + " Tokan Expire Time : " + _access_paramiter.session_expire_time.LocalDateTime.ToString();
                    time_interval = _access_paramiter.session_expire_time.LocalDateTime.Subtract(currentTime).TotalMinutes;
                    TokanStatus = TokanStatus + " (Minute :" + time_interval.ToString() + ")";
                }
                catch
                {

                }
            }

            // This last write replaces any earlier message, so after a successful refresh in the
            // first branch the label ends up showing the expiry text read before the refresh
            // rather than the success line.
            if (labelTokan.InvokeRequired)
            {
                labelTokan.Invoke(new MethodInvoker(delegate
                {
                    labelTokan.Text = TokanStatus;
                }));
            }
            else
            {
                labelTokan.Text = TokanStatus;
            }
        }

        /// <summary>
        /// Shows worker progress as a status line, a progress value and a redraw of one log row,
        /// each skipped when its argument is null or out of range. It first starts RefreshTokan
        /// without waiting, so every progress report also checks token expiry. Any exception,
        /// including one raised on the UI thread through Invoke, is swallowed.
        /// </summary>
        private void ReportingMessage(string message, int index, savingLogProgress tempLog)
        {
            try
            {
             
                RefreshTokan();
                if (toolStripStatusL1.InvokeRequired)
                {
                    toolStripStatusL1.Invoke(new MethodInvoker(delegate
                    {
                        if (message != null)
                        {
                            toolStripStatusL1.Text = message;
                            toolStripStatusL1.Refresh();
                        }

                        // The bar is set only when 0 < index < Maximum. LoadData sets Maximum to
                        // the file count plus one, so with 3 files Maximum is 4 and indexes 1, 2
                        // and 3 all show; passing 0, as the folder-creation message does, leaves
                        // the bar as it was.
                        if (index > 0 && progressBar1.Maximum > index)
                        {
                            progressBar1.Value = index;
                        }

                        if (tempLog != null && fastObjectListView1 != null)
                        {
                            fastObjectListView1.RefreshObject(tempLog);
                        }
                    }));
                }
                else
                {
                    if (message != null)
                    {
                        toolStripStatusL1.Text = message;
                        toolStripStatusL1.Refresh();
                    }

                    if (index > 0 && progressBar1.Maximum > index)
                    {
                        progressBar1.Value = index;
                    }

                    if (tempLog != null && fastObjectListView1 != null)
                    {
                        fastObjectListView1.RefreshObject(tempLog);
                    }

                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Fills in missing mailbox mappings, loads the sources into objectListView1 and flattens
        /// treeView into ListTreeNode.
        /// </summary>
        private void MigrateToOffice365_Load(object sender, EventArgs e)
        {

            #region // Hide demo function 
            // In demo mode the option to move uploaded files cannot be switched on.
            if (SoftwareAs == "Demo")
            {
                checkBoxSuccess.Enabled = false;
            }
            #endregion

            try
            {
                // Map each source file to a mailbox by its name
                foreach (var source_item in sourceFileListData)
                {
                    // Only sources without a mailbox are matched, so mappings set by the caller
                    // are kept; such a source gets status "Pending" whether or not a match is
                    // found.
                    if (string.IsNullOrEmpty(source_item.Mailbox))
                    {
                        try
                        {
                            source_item.Status = "Pending";

                            bool data_update = false;
                            string source_name = source_item.FileName;
                            string[] source_name_parts = source_name.Split('@');

                            if (source_name_parts.Count() > 1)
                            {
                                source_name = source_name_parts[0];
                            }

                            foreach (var value in MailBoxList)
                            {
                                try
                                {
                                    string mailbox_name = "";
                                    string[] mailbox_name_parts = value.Split('@');

                                    if (mailbox_name_parts.Count() > 1)
                                    {
                                        mailbox_name = mailbox_name_parts[0];
                                    }

                                    if (source_name.ToLower() == mailbox_name.ToLower())
                                    {

                                        data_update = true;
                                        source_item.Mailbox = value;
                                        break;
                                    }

                                }
                                catch
                                {

                                }
                            }

                            // Without a match the source takes defaultusername, which is null if
                            // the caller never set it.
                            if (!data_update)
                            {
                                source_item.Mailbox = defaultusername;
                            }
                        }
                        catch
                        {

                        }
                    }
                }
            }
            catch
            {

            }

            // Added after matching so the list shows the filled-in mappings; the list holds these
            // same objects, so later Mailbox and Status changes are shown by calling RefreshObject
            // on them.
            objectListView1.AddObjects(sourceFileListData);



            // Each root is added before its descendants, giving a list where every node precedes
            // its children; CheckFolderForSave uses the first node with a matching FullPath.
            foreach (System.Windows.Forms.TreeNode item in treeView.Nodes)
            {
                ListTreeNode.Add(item);
                BuildTreeNodeList(ListTreeNode, item);
            }

        }
        /// <summary>
        /// Appends every descendant of Node to Nodes, depth first with each node before its
        /// children; Node itself must be added by the caller.
        /// </summary>
        public void BuildTreeNodeList(List<System.Windows.Forms.TreeNode> Nodes, System.Windows.Forms.TreeNode Node)
        {
            foreach (System.Windows.Forms.TreeNode item in Node.Nodes)
            {
                Nodes.Add(item);
                BuildTreeNodeList(Nodes, item);
            }
        }

        /// <summary>
        /// The same button reads Exit when idle and Cancel while LoadData runs, since LoadData
        /// switches its text; the text decides whether to stop the run or close the form.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            if (buttonCancel.Text == "Cancel")
            {
                cancel_process = true;
            }
            else
            {
                this.Close();
            }
        }

        /// <summary>
        /// Linear search by exact FilePath; a miss returns a new, empty sourceFileList rather than
        /// null, so callers cannot detect a miss with a null check.
        /// </summary>
        public sourceFileList getSourceFileNode(string filepath)
        {
            sourceFileList source_filelist = new sourceFileList();
            foreach (var item in sourceFileListData)
            {
                try
                {
                    if (item.FilePath == filepath)
                    {
                        source_filelist = item;
                        break;
                    }
                }
                catch { }
            }
            return source_filelist;
        }

        /// <summary>
        /// Sets the mailbox of every source with that FilePath, so duplicate paths are all
        /// remapped, and redraws each; nothing happens while MailBoxList is empty.
        /// </summary>
        public void ChangeMappingField(string source, string destination)
        {
            if (MailBoxList.Count > 0)
            {
                foreach (var item in sourceFileListData)
                {
                    if (item.FilePath == source)
                    {
                        item.Mailbox = destination;
                        objectListView1.RefreshObject(item);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the mapping dialog for the selected row, selecting the first row when none is
        /// selected. The row's text is the file path and sub-item 1 is the mailbox, following the
        /// designer's column order. The dialog is modal, and on close its FormClosed handler writes
        /// any change back through ChangeMappingField, clears szFrmMapping and re-enables the form.
        /// </summary>
        public void ColumnMapping()
        {
            if(objectListView1.Items.Count > 0)
            {
                if(objectListView1.SelectedItem == null)
                {
                    objectListView1.Items[0].Selected = true;
                    objectListView1.Select();
                }

                if(objectListView1.SelectedItem != null)
                {
                    string filepath = objectListView1.SelectedItem.Text;
                    string mailboxname = objectListView1.SelectedItem.SubItems[1].Text;

                    // Opens only when the path is non-empty, there are mailboxes to choose from
                    // and no dialog is already open.
                    if(filepath != "" && MailBoxList.Count > 0 && szFrmMapping == null)
                    {
                        var list_data_file = getSourceFileNode(filepath);

                        szFrmMapping = new EWS_Mapping();
                        szFrmMapping.Owner = this;
                        szFrmMapping.CurrentPSTFile = filepath;
                        szFrmMapping.OutlookMappingText = mailboxname;
                        szFrmMapping.MailBoxList = MailBoxList;
                        szFrmMapping.exservices = exservices;
                        szFrmMapping.StartPosition = FormStartPosition.CenterParent;
                        // Attached before ShowDialog so it runs as the modal dialog closes; only
                        // when changeAction is set are the dialog's file and mailbox written back
                        // to the list.
                        szFrmMapping.FormClosed += (_, arg) =>
                        {
                            if (szFrmMapping != null)
                            {
                                if(szFrmMapping.changeAction)
                                {
                                    string filepath1 = szFrmMapping.CurrentPSTFile;
                                    string mailboxname1 = szFrmMapping.OutlookMappingText;
                                    ChangeMappingField(filepath1, mailboxname1);
                                }
                            }

                            szFrmMapping = null;
                            this.Enabled = true;

                        };

                        szFrmMapping.ShowDialog();
                    }
                }
            }
        }
        /// <summary>
        /// Enter on the list opens the mapping dialog, the same as a click.
        /// </summary>
        private void objectListView1_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == Convert.ToChar(Keys.Return))
            {
                ColumnMapping();
            }
        }

        private void objectListView1_Click(object sender, EventArgs e)
        {
            ColumnMapping();
        }

        /// <summary>
        /// Strict bounds: a value equal to start or end gives false.
        /// </summary>
        bool IsBetween(DateTime toTest, DateTime start, DateTime end)
        {
            return (start < toTest && toTest < end);
        }

        /// <summary>
        /// Returns the Checked state of the first node whose FullPath equals the path; a path with
        /// no node gives false, so that folder is skipped.
        /// </summary>
        bool CheckFolderForSave(string fullpath)
        {
            bool flagSave = false;
            foreach (var item in ListTreeNode)
            {
                if (item.FullPath == fullpath)
                {
                    if (item.Checked) { flagSave = true; } else { flagSave = false; }
                    break;
                }
            }
            return flagSave;
        }

        /// <summary>
        /// Splits append on the platform separator and joins the non-empty segments one by one, so
        /// leading, trailing and doubled separators drop out: "Store" with "\Inbox\\Sub\" gives
        /// "Store\Inbox\Sub" on Windows. A null or empty append returns sourcePath unchanged.
        /// </summary>
        string PathCombine(string sourcePath, string append)
        {
            if (!string.IsNullOrEmpty(append))
            {
                foreach (string str in append.Split(System.IO.Path.DirectorySeparatorChar))
                {
                    if (!string.IsNullOrEmpty(str))
                        sourcePath = System.IO.Path.Combine(sourcePath, str);
                }
            }
            return sourcePath;
        }

        /// <summary>
        /// Deletes the files, then the subdirectories when recursive, then the directory itself,
        /// ignoring each failure and going on. It returns false only when the directory does not
        /// exist or the check throws, so true does not mean the directory is gone.
        /// </summary>
        public static bool EraseDirectory(string folderPath, bool recursive)
        {
            try
            {
                // Checks if directory exists.
                if (!Directory.Exists(folderPath))
                {
                    return false;
                }
                else
                {
                    // Deletes the files of the current directory.
                    try
                    {
                        foreach (var currentdeletefile in Directory.GetFiles(folderPath))
                        {
                            try
                            {
                                File.Delete(currentdeletefile);
                            }
                            catch { }
                        }
                    }
                    catch { }

                    if (recursive)
                    {
                        try
                        {
                            foreach (var currentdeletedirectory in Directory.GetDirectories(folderPath))
                            {
                                try
                                {
                                    EraseDirectory(currentdeletedirectory, recursive);
                                }
                                catch { }
                            }
                        }
                        catch { }
                    }

                    // Deletes the current directory.
                    try
                    {
                        Directory.Delete(folderPath);
                    }
                    catch { }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Last non-empty segment across both separator kinds: "a/b\c\" gives "c"; an empty string
        /// or one made only of separators gives null.
        /// </summary>
        public string GetLastPathSegment(string path)
        {
            return path.Split(new[] { @"\", "/" }, StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
        }
        /// <summary>
        /// Raised while RefreshTokan is getting a token; LoadData loops on it, sleeping one second
        /// per pass.
        /// </summary>
        bool ews_refresh = false;

        /// <summary>
        /// Runs on the BackgroundWorker thread and imports every source in turn: for each checked
        /// folder it counts the top-level .eml files, adds a log row, resolves or creates the
        /// mailbox folder, then uploads the files one by one. Each source's status ends as Cancel,
        /// Error or Completed. UI changes go through Invoke on buttonMigration. It contains no
        /// await, so it runs to the end inside DoWork.
        /// </summary>
        async void LoadData(object sender, System.ComponentModel.DoWorkEventArgs doWorkEventArgs)
        {

            // A service is needed before any upload; the shared one is reused if present,
            // otherwise a token is acquired first.
            if (exservices == null)
            {               
                if(_access_paramiter.exservices != null)
                {
                    exservices = _access_paramiter.exservices;
                }
                else
                {
                    RefreshTokan();
                    // Polled once a second; RefreshTokan clears the flag when it finishes, whether
                    // or not it obtained a token.
                    while (ews_refresh)
                    {
                        Application.DoEvents();
                        System.Threading.Thread.Sleep(1000);
                    }
                }
            }

            if (buttonMigration.InvokeRequired)
            {
                buttonMigration.Invoke(new MethodInvoker(delegate
                {
                    buttonCancel.Text = "Cancel";
                }));
            }
            else
            {
                buttonCancel.Text = "Cancel";
            }

            // Reset so a cancel from an earlier run does not stop this one.
            cancel_process = false;
            string[] filelist = null;

            if (sourceFileListData.Count > 0)
            {
                try
                {
                    foreach (var sofList in sourceFileListData)
                    {
                        if (!cancel_process)
                        {
                            // Per-source state is reassigned here; the helpers read these fields
                            // rather than parameters.
                            MessageLog = new List<savingLogProgress>();
                            SourceOSTPath = sofList.FilePath;
                            FolderList = sofList.FolderList;
                            DestinationStoreName = sofList.FileName;
                            CurrentSource = sofList;

                            currentmailbox = sofList.Mailbox;

                            // A new O365_Lib per source binds the uploads to that source's
                            // mailbox.
                            o365_Lib = new O365_Lib(exservices, _access_paramiter, currentmailbox);

                            if (FolderList != null)
                            {
                                if (buttonMigration.InvokeRequired)
                                {
                                    buttonMigration.Invoke(new MethodInvoker(delegate
                                    {
                                        // Disabled for the run and enabled again once every source
                                        // is done; Status is set inside the Invoke so the UI
                                        // thread sees it before the next redraw.
                                        buttonMigration.Enabled = false;
                                        sofList.Status = "Running";
                                    }));
                                }
                                else
                                {
                                    buttonMigration.Enabled = false;
                                    sofList.Status = "Running";
                                }

                                #region // file replication 
                                try
                                {
                                    if (FolderList != null)
                                    {
                                        foreach (var item in FolderList)
                                        {
                                            #region // loop 
                                            // Only folders whose tree node is checked are
                                            // imported, matched by the node's FullPath; a cancel
                                            // stops before the next folder.
                                            if (CheckFolderForSave(item.TreeNode.FullPath) && !cancel_process)
                                            {
                                                #region // check folder for creation 

                                                // The folder's path relative to the source: with
                                                // FilePath "D:\Export\anna" and folder
                                                // "D:\Export\anna\Inbox" it becomes "\Inbox". The
                                                // source's root folder leaves an empty string and
                                                // maps to the file name. Replace removes every
                                                // occurrence of FilePath, not only a leading one.
                                                string itempath = item.FullPath;
                                                itempath = itempath.Replace(sofList.FilePath, "");

                                                if (string.IsNullOrEmpty(itempath))
                                                { itempath = sofList.FileName; }

                                                int counter = 0;

                                                #region // get file counter


                                                try
                                                {

                                                    // The move target is a sibling of the folder, such
                                                    // as "D:\Export\anna\Inbox_uploaditems"; it is set
                                                    // before the scan, so it is ready even if the scan
                                                    // throws.
                                                    if (checkBoxSuccess.Checked)
                                                    {
                                                        MoveMailAfterUpload_message = item.FullPath + "_uploaditems";
                                                    }

                                                    // Only .eml files directly in the folder are taken.
                                                    // If the call throws, counter stays 0 and no upload
                                                    // is tried for this folder.
                                                    filelist = Directory.GetFiles(item.FullPath, "*.eml", SearchOption.TopDirectoryOnly);

                                                    counter = filelist.Length;

                                                }
                                                catch
                                                {

                                                }
                                                #endregion

                                                if (!string.IsNullOrEmpty(itempath) && !string.IsNullOrEmpty(PathCombine(DestinationStoreName, itempath)) && !cancel_process)
                                                {
                                                    #region // check common paramiter 


                                                    try
                                                    {

                                                        if (buttonMigration.InvokeRequired)
                                                        {
                                                            buttonMigration.Invoke(new MethodInvoker(delegate
                                                            {
                                                                #region // ui update & read
                                                                // The log row is made on the UI thread; because
                                                                // Invoke waits for the delegate, tempLog is set
                                                                // before the worker uses it below.
                                                                tempLog = new savingLogProgress();
                                                                tempLog.mailbox_name = DestinationStoreName;
                                                                tempLog.folder_path = itempath;
                                                                tempLog.loaded_message_count = counter;
                                                                tempLog.saved_message_count = 0;
                                                                toolStripStatusL1.Text = "Please wait... loading folder";
                                                                // One more than the count, so the last file's index
                                                                // is still below Maximum and ReportingMessage shows
                                                                // it.
                                                                progressBar1.Maximum = counter + 1;

                                                                if (tempLog != null)
                                                                {
                                                                    fastObjectListView1.AddObject(tempLog);
                                                                    fastObjectListView1.RefreshObject(tempLog);
                                                                    fastObjectListView1.EnsureVisible(fastObjectListView1.GetItemCount() - 1);
                                                                }
                                                                #endregion
                                                            }));
                                                        }
                                                        else
                                                        {
                                                            #region // ui update & read
                                                            tempLog = new savingLogProgress();
                                                            tempLog.mailbox_name = DestinationStoreName;
                                                            tempLog.folder_path = itempath;
                                                            tempLog.loaded_message_count = counter;
                                                            tempLog.saved_message_count = 0;
                                                            toolStripStatusL1.Text = "Please wait... loading folder";
                                                            progressBar1.Maximum = counter + 1;

                                                            if (tempLog != null)
                                                            {
                                                                fastObjectListView1.AddObject(tempLog);
                                                                fastObjectListView1.RefreshObject(tempLog);
                                                                fastObjectListView1.EnsureVisible(fastObjectListView1.GetItemCount() - 1);
                                                            }
                                                            #endregion
                                                        }

                                                        #region // import eml to mailbox
                                                        // A folder with no .eml files still gets a log row
                                                        // but no lookup or upload.
                                                        if (counter > 0)
                                                        {

                                                            #region // find location of folder : create folder

                                                            // InitFolderPathID is called until it returns a
                                                            // folder; after each miss the timeout becomes 800000
                                                            // ms and the thread sleeps about 10 s. With
                                                            // folder_attempts capped at 5 there are at most 6
                                                            // lookups and 5 waits, after which uploads run with
                                                            // EWS_CurrentFolder possibly null.
                                                            int folder_attempts = 0;

                                                            while (true)
                                                            {
                                                                if (exservices != null)
                                                                {
                                                                    o365_Lib.EWS_CurrentFolder = o365_Lib.InitFolderPathID(itempath, "");
                                                                }


                                                                if (o365_Lib.EWS_CurrentFolder != null || folder_attempts >= 5)
                                                                {
                                                                    break;
                                                                }
                                                                else
                                                                {
                                                                    folder_attempts += 1;
                                                                    exservices.Timeout = 800000;

                                                                   ReportingMessage("Please wait - Creating Folders", 0, null);
                                                                    System.Threading.Thread.Sleep(9999);
                                                                }
                                                            }

                                                            #endregion

                                                            #region // reporting message uploading
                                                            // index is 1-based and counts every file, so in demo
                                                            // mode files 1 to 30 go through and the 31st stops
                                                            // the folder.
                                                            int index = 0;
                                                            foreach (var file in filelist)
                                                            {
                                                                index += 1;

                                                                if ((SoftwareAs == "Demo" && index > 30) || cancel_process)
                                                                {
                                                                    break;
                                                                }

                                                                if (!string.IsNullOrEmpty(file))
                                                                {
                                                                    try
                                                                    {
                                                                        string message_body = "";
                                                                        bool message_loaded = false;
                                                                        Aspose.Email.Mapi.MapiMessage mapiMessage = null;

                                                                        int upload_attempts = 0;
                                                                        // Each pass loads the file, converts it to a
                                                                        // MapiMessage and uploads it with the message's
                                                                        // date. A reply holding both "error" and the
                                                                        // busy-server phrase waits 10 s and tries again, for
                                                                        // as long as the reply carries that phrase; any
                                                                        // other reply, a missing file or a failed load ends
                                                                        // the loop through one of the breaks.
                                                                        while (true)
                                                                        {
                                                                            message_loaded = false;
                                                                            if (File.Exists(file))
                                                                            {
                                                                                Aspose.Email.MailMessage mail = Aspose.Email.MailMessage.Load(file);
                                                                                if (mail != null)
                                                                                {
                                                                                    mapiMessage = Aspose.Email.Mapi.MapiMessage.FromMailMessage(mail);

                                                                                    if (mapiMessage != null)
                                                                                    {
                                                                                        message_loaded = true;

                                                                                        // Without a resolved folder message_body stays
                                                                                        // empty, so the file counts as loaded but not saved.
                                                                                        if (exservices != null && o365_Lib.EWS_CurrentFolder != null)
                                                                                        {
                                                                                            message_body = o365_Lib.ImportMailItems(o365_Lib.EWS_CurrentFolder.Id, file, mail.Date);
                                                                                        }

                                                                                        try
                                                                                        {
                                                                                            if (message_body.ToLower().Contains("error") && message_body.ToLower().Contains("the server cannot service this request right now"))
                                                                                            {
                                                                                                upload_attempts++;
                                                                                                string retry_trace = "Please wait - uploading again - Attept - " + upload_attempts.ToString() + Environment.NewLine;
                                                                                                retry_trace += message_body.Replace("--", Environment.NewLine);
                                                                                                ReportingMessage(retry_trace, index, null);
                                                                                                System.Threading.Thread.Sleep(10000);
                                                                                                // The file is loaded again from disk on each
                                                                                                // attempt.
                                                                                                continue;
                                                                                            }
                                                                                            else if (message_body.ToLower().Contains("success"))
                                                                                            {
                                                                                                // A successful file is moved into the _uploaditems
                                                                                                // folder, which is created on first use; if the move
                                                                                                // throws, the catch only ends the loop and the file
                                                                                                // still counts as saved.
                                                                                                if (checkBoxSuccess.Checked)
                                                                                                {
                                                                                                    if (!System.IO.Directory.Exists(MoveMailAfterUpload_message))
                                                                                                    {
                                                                                                        Directory.CreateDirectory(MoveMailAfterUpload_message);
                                                                                                    }

                                                                                                    if (System.IO.Directory.Exists(MoveMailAfterUpload_message))
                                                                                                    {
                                                                                                        string newfile = PathCombine(MoveMailAfterUpload_message, Path.GetFileName(file));
                                                                                                        System.IO.File.Move(file, newfile);
                                                                                                    }
                                                                                                }
                                                                                            }


                                                                                            break;
                                                                                        }
                                                                                        catch
                                                                                        {
                                                                                            break;
                                                                                        }
                                                                                    }
                                                                                }

                                                                            }
                                                                            // Reached when the file is gone or the load or
                                                                            // conversion gives null; message_loaded is then
                                                                            // false and the file leaves no trace.
                                                                            break;
                                                                        }

                                                                        if (message_loaded)
                                                                        {
                                                                            // Counted as saved when the reply contains "success"
                                                                            // in any case.
                                                                            if (message_body.ToLower().Contains("success"))
                                                                            {
                                                                                tempLog.saved_message_count += 1;
                                                                            }

                                                                            // The progress line is shown only when the message
                                                                            // has a subject, so files without one still count
                                                                            // but leave the status, bar and row as they were.
                                                                            if (mapiMessage.Subject != null)
                                                                            {
                                                                                string trace = message_body+" -- Saving Message " + index.ToString() + "/" + counter.ToString() + ": ( " + mapiMessage.Subject + " )";
                                                                                ReportingMessage(trace, index, tempLog);
                                                                            }
                                                                        }
                                                                    }
                                                                    catch
                                                                    {

                                                                    }
                                                                }
                                                            }

                                                            #endregion
                                                        }
                                                        #endregion

                                                    }
                                                    catch
                                                    {
                                                        // An exception outside the per-file catch, such as
                                                        // from the folder lookup, marks the whole source as
                                                        // Error, but the loop goes on with its next folder.
                                                        sofList.Status = "Error";
                                                    }

                                                    #endregion
                                                }
                                                #endregion
                                            }
                                            #endregion
                                        }
                                    }
                                }
                                catch { }
                                #endregion
                            }
                        }

                        // Runs for every source, also those skipped after a cancel, so all
                        // remaining sources show Cancel; an Error set earlier is kept.
                        if (buttonMigration.InvokeRequired)
                        {
                            buttonMigration.Invoke(new MethodInvoker(delegate
                            {
                                if (cancel_process)
                                {
                                    sofList.Status = "Cancel";
                                }
                                else if (sofList.Status != "Error")
                                {
                                    sofList.Status = "Completed";
                                }

                                objectListView1.RefreshObject(sofList);
                            }));
                        }
                        else
                        {
                            if (cancel_process)
                            {
                                sofList.Status = "Cancel";
                            }
                            else if (sofList.Status != "Error")
                            {
                                sofList.Status = "Completed";
                            }

                            objectListView1.RefreshObject(sofList);
                        }
                    }

                    // The button text becomes "Completed" so its next click closes the form, since
                    // buttonMigration_Click starts a run only on "Import Now". The status text is
                    // the same whether or not anything failed or was cancelled.
                    if (buttonMigration.InvokeRequired)
                    {
                        buttonMigration.Invoke(new MethodInvoker(delegate
                        {
                            buttonMigration.Enabled = true;
                            progressBar1.Value = 0;
                            buttonMigration.Text = "Completed";
                            toolStripStatusL1.Text = "Saving process has been completed successfully";
                        }));
                    }
                    else
                    {
                        buttonMigration.Enabled = true;
                        progressBar1.Value = 0;
                        buttonMigration.Text = "Completed";
                        toolStripStatusL1.Text = "Saving process has been completed successfully";
                    }


                }
                catch
                {

                }
            }

            // Restored even when the list is empty or an exception ended the run.
            if (buttonMigration.InvokeRequired)
            {
                buttonMigration.Invoke(new MethodInvoker(delegate
                {
                    buttonCancel.Text = "Exit";
                }));
            }
            else
            {
                buttonCancel.Text = "Exit";
            }
        }

        /// <summary>
        /// Builds a short id by XORing the four 32-bit words of a new GUID and formatting the
        /// result as uppercase hex without padding, giving 1 to 8 characters.
        /// </summary>
        public string GetFormNumber()
        {
            byte[] sample = Guid.NewGuid().ToByteArray();
            var number = BitConverter.ToUInt32(sample, 0) ^
                         BitConverter.ToUInt32(sample, 4) ^
                         BitConverter.ToUInt32(sample, 8) ^
                         BitConverter.ToUInt32(sample, 12);

            return (number.ToString("X"));
        }
        /// <summary>
        /// Starts LoadData on a new BackgroundWorker only when the button reads "Import Now"; after
        /// a run its text is "Completed" and the click closes the form instead.
        /// </summary>
        private void buttonMigration_Click(object sender, EventArgs e)
        {
            try
            {
                if (buttonMigration.Text == "Import Now")
                {
                    System.ComponentModel.BackgroundWorker m_oWorker = new System.ComponentModel.BackgroundWorker();
                    m_oWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(LoadData);
                    m_oWorker.RunWorkerAsync();
                }
                else
                {
                    this.Close();
                }
            }
            catch (Exception)
            {

            }
        }

        private void panel3_Paint(object sender, PaintEventArgs e)
        {

        }

        /// <summary>
        /// Opens the mapping dialog, the same as clicking a row.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            ColumnMapping();
        }

        /// <summary>
        /// Opens a help page by handing its address to Process.Start, which passes it to the
        /// default handler; it sits beside the note about the busy-server error that LoadData
        /// retries on.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.help-docs.example/setting/disable-ews-throttling-in-exchange-online.html");
        }
    }
}
