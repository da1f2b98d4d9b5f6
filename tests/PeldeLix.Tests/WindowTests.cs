/*
 * Opening the window with two folders lists one row for each folder. A folder named after a known
 * user, even with a different case and host, maps to that user's mailbox, and any other folder
 * maps to the default user with the status Pending. The checkbox for successful items starts
 * disabled.
 */
using System.Windows.Forms;
using BrightIdeasSoftware;
using Xunit;

namespace PeldeLix.Tests
{
    public class WindowTests
    {
        [Fact]
        public void OpensWithEachSourceMappedByNameElseToTheDefaultUser()
        {
            MigrateToOffice365 window = Ui.Open(Ui.NewFolder("Alice@old-host"), Ui.NewFolder("zed"));
            ObjectListView list = Ui.Find<ObjectListView>(window, "objectListView1");

            Assert.Equal(2, list.Items.Count);
            // A row's text is the full folder path, so only its ending is compared.
            Assert.EndsWith("Alice@old-host", list.Items[0].Text);
            Assert.Equal("alice@contoso.com", list.Items[0].SubItems[1].Text);
            Assert.Equal("admin@contoso.com", list.Items[1].SubItems[1].Text);
            Assert.Equal("Pending", list.Items[1].SubItems[2].Text);
            Assert.False(Ui.Find<CheckBox>(window, "checkBoxSuccess").Enabled);
            window.Close();
        }
    }
}
