/*
 * Checks the mapping dialog that ColumnMapping opens. The dialog shows the row's path and its
 * current mailbox, and only OK writes the chosen mailbox back to both the data row and the list.
 * Answer schedules its action before the modal call because ShowDialog blocks the test until the
 * dialog closes.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using BrightIdeasSoftware;
using vsoftware_comman_api;
using Xunit;

namespace PeldeLix.Tests
{
    public class MappingTests
    {
        // The dialog is modal: a timer answers it from inside its own message loop.
        static void Answer(Action<EWS_Mapping> answer)
        {
            // The timer ticks every 100 ms on the UI thread, including inside the dialog's own
            // message loop. It waits until the dialog is visible, then stops before answering, so
            // the action runs only once.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (_, __) =>
            {
                EWS_Mapping dialog = Application.OpenForms.OfType<EWS_Mapping>().FirstOrDefault();
                if (dialog != null && dialog.Visible)
                {
                    timer.Stop();
                    answer(dialog);
                }
            };
            timer.Start();
        }

        [Fact]
        public void OkMapsTheRowToTheChosenMailboxAndCancelChangesNothing()
        {
            string folder = Ui.NewFolder("alice");
            MigrateToOffice365 window = Ui.Open(folder);
            ObjectListView list = Ui.Find<ObjectListView>(window, "objectListView1");
            string shownFile = null, shownMailbox = null;

            Answer(dialog =>
            {
                shownFile = Ui.Find<Label>(dialog, "labelFile").Text;
                ComboBox mailboxes = Ui.Find<ComboBox>(dialog, "comboBoxMailbox");
                shownMailbox = (string)mailboxes.SelectedItem;
                mailboxes.SelectedItem = "carol@contoso.com";
                Ui.Find<Button>(dialog, "buttonOk").PerformClick();
            });
            // This call returns only after the scheduled answer has clicked a button and closed
            // the dialog.
            window.ColumnMapping();

            Assert.Equal(folder, shownFile);
            Assert.Equal("alice@contoso.com", shownMailbox);
            Assert.Equal("carol@contoso.com", window.sourceFileListData[0].Mailbox);
            Assert.Equal("carol@contoso.com", list.Items[0].SubItems[1].Text);

            // The selection is changed before Cancel is clicked, to show that a changed but
            // cancelled choice leaves the earlier mapping in place.
            Answer(dialog =>
            {
                Ui.Find<ComboBox>(dialog, "comboBoxMailbox").SelectedItem = "alice@contoso.com";
                Ui.Find<Button>(dialog, "buttonCancel").PerformClick();
            });
            window.ColumnMapping();

            Assert.Equal("carol@contoso.com", window.sourceFileListData[0].Mailbox);
            Assert.Equal("carol@contoso.com", list.Items[0].SubItems[1].Text);
            window.Close();
        }
    }
}
