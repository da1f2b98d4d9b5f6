/*
 * Drives the import from start to end, both through the window and through O365_Lib directly. It
 * checks what lands under the folder that EWS_MAILBOX_ROOT names, where each mailbox has a
 * subfolder, each of that mailbox's folders has a subfolder below it, and each message is an .eml
 * file. Each test sets a fresh root first, so no counts carry over between tests. The window tests
 * click the import button and pump the message loop until the button reads "Completed", then read
 * each source row's Status and the log list's loaded and saved columns.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BrightIdeasSoftware;
using Microsoft.Exchange.WebServices.Data;
using vsoftware_comman_api;
using Xunit;

namespace PeldeLix.Tests
{
    public class ImportTests
    {
        static string NewMailboxRoot()
        {
            string root = Ui.NewFolder("mailboxes");
            // The variable is process-wide, so a test's new root takes effect for every import
            // after it. This is sound only because Ui turns off parallel test runs.
            Environment.SetEnvironmentVariable("EWS_MAILBOX_ROOT", root);
            return root;
        }

        static O365_Lib CarolsMailbox()
        {
            // Builds a library for one mailbox without opening the window. The service holds a
            // non-empty token so that folder calls succeed, and a later test blanks that token to
            // reach the failure path.
            var service = new ExchangeService();
            service.Credentials = new OAuthCredentials("token");
            return new O365_Lib(service, new AccessParameters(), "carol@contoso.com");
        }

        [Fact]
        public void ImportNowUploadsEachFolderIntoTheMappedMailboxThirtyAFolderInDemo()
        {
            string mailboxes = NewMailboxRoot();
            string source = Ui.NewFolder("alice");
            // The 31 messages at the source's top level go to a mailbox folder named after the
            // source folder. The 2 messages in the subfolder go to a folder named "Projects".
            Ui.WriteMessages(source, 31);
            Ui.WriteMessages(Path.Combine(source, "Projects"), 2);
            MigrateToOffice365 window = Ui.Open(source);
            Button import = Ui.Find<Button>(window, "buttonMigration");

            import.PerformClick();
            Ui.PumpUntil(() => import.Text == "Completed");

            string mailbox = Path.Combine(mailboxes, "alice@contoso.com");
            // 31 messages are loaded but only 30 are saved, matching the thirty-a-folder demo
            // limit in the test name. The 2-message folder is under the limit and is saved whole.
            Assert.Equal(30, Directory.GetFiles(Path.Combine(mailbox, "alice"), "*.eml").Length);
            Assert.Equal(2, Directory.GetFiles(Path.Combine(mailbox, "Projects"), "*.eml").Length);
            Assert.Equal("Completed", window.sourceFileListData[0].Status);
            ListViewItem[] log = Ui.Find<ObjectListView>(window, "fastObjectListView1").Items.Cast<ListViewItem>().ToArray();
            // In each log row, SubItems[1] holds the loaded count and SubItems[2] the saved count.
            Assert.Equal(new[] { "31", "30" }, new[] { log[0].SubItems[1].Text, log[0].SubItems[2].Text });
            Assert.Equal(new[] { "2", "2" }, new[] { log[1].SubItems[1].Text, log[1].SubItems[2].Text });
            window.Close();
        }

        [Fact]
        public void CancelStopsTheImportAndTheRowReadsCancel()
        {
            string mailboxes = NewMailboxRoot();
            string source = Ui.NewFolder("alice");
            Ui.WriteMessages(source, 20);
            AccessParameters access = Ui.SignIn();
            MigrateToOffice365 window = Ui.Open(source, Ui.NewFolder("bob"));
            // The token is set before the click, so the import uses it instead of starting a
            // device-code sign-in.
            window._access_paramiter = access;
            Button import = Ui.Find<Button>(window, "buttonMigration");
            Button cancel = Ui.Find<Button>(window, "buttonCancel");

            // The import runs between the window's own updates: cancel at its first status line.
            Ui.Find<Label>(window, "toolStripStatusL1").TextChanged += (_, __) => cancel.PerformClick();
            import.PerformClick();
            // After a cancel the button still reaches "Completed". Both rows read "Cancel",
            // including the second source, which was never started, and the cancel button turns
            // into "Exit".
            Ui.PumpUntil(() => import.Text == "Completed");

            Assert.Equal("Cancel", window.sourceFileListData[0].Status);
            Assert.Equal("Cancel", window.sourceFileListData[1].Status);
            Assert.Equal("Exit", cancel.Text);
            string uploaded = Path.Combine(mailboxes, "alice@contoso.com", "alice");
            // Some messages may upload before the cancel takes effect, so the test only requires
            // no folder at all or fewer than the 20 messages.
            Assert.True(!Directory.Exists(uploaded) || Directory.GetFiles(uploaded).Length < 20);
            window.Close();
        }

        [Fact]
        public void MessagesTheServiceRefusesAreNotCountedAsSaved()
        {
            string mailboxes = NewMailboxRoot();
            string source = Ui.NewFolder("alice");
            Ui.WriteMessages(source, 3);
            AccessParameters access = Ui.SignIn();
            MigrateToOffice365 window = Ui.Open(source);
            window._access_paramiter = access;
            Button import = Ui.Find<Button>(window, "buttonMigration");

            // After the first message the service refuses the token, as when it is revoked.
            Label status = Ui.Find<Label>(window, "toolStripStatusL1");
            status.TextChanged += (_, __) =>
            {
                // Blanking the credentials on the shared ExchangeService makes every later upload
                // fail. The expected row then reads 3 loaded and 1 saved, so refused messages
                // count as loaded but not as saved.
                if (status.Text.Contains("Saving Message")) access.exservices.Credentials = new OAuthCredentials("");
            };
            import.PerformClick();
            Ui.PumpUntil(() => import.Text == "Completed");

            Assert.Single(Directory.GetFiles(Path.Combine(mailboxes, "alice@contoso.com", "alice")));
            ListViewItem row = Ui.Find<ObjectListView>(window, "fastObjectListView1").Items[0];
            Assert.Equal(new[] { "3", "1" }, new[] { row.SubItems[1].Text, row.SubItems[2].Text });
            window.Close();
        }

        [Fact]
        public void TheSameFolderPathIsFoundAgainNotMadeTwiceAndNoneWithoutAToken()
        {
            string mailboxes = NewMailboxRoot();
            O365_Lib lib = CarolsMailbox();

            // The two spellings, one with a leading backslash and one with forward slashes and a
            // trailing slash, must resolve to one folder. The second call finds the first call's
            // folder instead of making another, which leaves one directory under the mailbox.
            Folder made = lib.InitFolderPathID(@"\Archive\2026", "");
            Folder found = lib.InitFolderPathID("Archive/2026/", "");

            Assert.Equal("2026", made.DisplayName);
            Assert.Equal(made.Id.UniqueId, found.Id.UniqueId);
            Assert.Single(Directory.GetDirectories(Path.Combine(mailboxes, "carol@contoso.com")));

            lib.exservices.Credentials = new OAuthCredentials("");
            // With an empty token the lookup returns null instead of throwing.
            Assert.Null(lib.InitFolderPathID("Archive", ""));
        }

        [Fact]
        public void ImportMailItemsSavesTheMessageAtItsDateOrAnswersError()
        {
            NewMailboxRoot();
            O365_Lib lib = CarolsMailbox();
            Folder inbox = lib.InitFolderPathID("Inbox", "");
            string source = Ui.NewFolder("source");
            Ui.WriteMessages(source, 1);
            var date = new DateTime(2026, 6, 1, 10, 0, 0);

            // A good import returns text containing "Success". The stored file has the same text
            // as the source, and its last-write time equals the date argument.
            Assert.Contains("Success", lib.ImportMailItems(inbox.Id, Path.Combine(source, "m1.eml"), date));
            string saved = Directory.GetFiles(inbox.Id.UniqueId).Single();
            Assert.Equal(File.ReadAllText(Path.Combine(source, "m1.eml")), File.ReadAllText(saved));
            Assert.Equal(date, File.GetLastWriteTime(saved));

            // A missing source file gives back a string starting with "Error -- " rather than
            // throwing.
            Assert.StartsWith("Error -- ", lib.ImportMailItems(inbox.Id, "/no/such/file.eml", date));
        }
    }
}
