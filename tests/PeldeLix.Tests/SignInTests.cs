/*
 * Checks sign-in through MSAL. RefreshAccessToken with no earlier result signs in from scratch,
 * and with an earlier result it refreshes; either way it stores the result, its expiry and the
 * signed-in user on the access object. The later tests check that an import refreshes a token
 * close to expiry, and that a failed sign-in ends the import with the row reading "Error".
 */
using System;
using System.Configuration;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Identity.Client;
using vsoftware_comman_api;
using Xunit;

namespace PeldeLix.Tests
{
    // Against the sign-in stand-in (stubs/signin), as the README's test command starts it.
    public class SignInTests
    {
        static AccessParameters NewAccess(string clientId)
        {
            var access = new AccessParameters();
            access.enterprise_client_id = clientId;
            return access;
        }

        [Fact]
        public async Task SigningInSetsTheTokenItsExpiryAndTheUserAndARefreshGivesANewToken()
        {
            AccessParameters access = NewAccess(ConfigurationManager.AppSettings["ClientId"]);

            // Null as the first argument means there is no earlier result. The same access object
            // is passed second and receives the result.
            AuthenticationResult first = await access.RefreshAccessToken(null, access);

            Assert.Same(first, access.authResult);
            Assert.False(string.IsNullOrEmpty(first.AccessToken));
            // An expiry more than 50 minutes away shows that session_expire_time was taken from
            // the new token.
            Assert.True(access.session_expire_time > DateTimeOffset.Now.AddMinutes(50));
            Assert.Equal("admin@contoso.com", access.currentmailbox);

            // Passing the earlier result asks for a refresh, which must return a token different
            // from the first.
            AuthenticationResult refreshed = await access.RefreshAccessToken(first, access);

            Assert.NotEqual(first.AccessToken, refreshed.AccessToken);
            Assert.Same(refreshed, access.authResult);
        }

        [Fact]
        public async Task AnEmptyClientIdIsAnMsalError()
        {
            AccessParameters access = NewAccess("");

            // An empty client id fails inside MSAL, and GetAccessToken lets the exception, or a
            // subtype of it, reach the caller instead of returning null.
            await Assert.ThrowsAnyAsync<MsalException>(() => access.GetAccessToken(access));
        }

        [Fact]
        public void AnImportRefreshesATokenWithUnderTenMinutesLeft()
        {
            Environment.SetEnvironmentVariable("EWS_MAILBOX_ROOT", Ui.NewFolder("mailboxes"));
            string source = Ui.NewFolder("alice");
            Ui.WriteMessages(source, 1);
            AccessParameters access = Ui.SignIn();
            AuthenticationResult first = access.authResult;
            // Five minutes left is under the ten-minute threshold in the test name, so the import
            // must refresh before it uploads.
            access.session_expire_time = DateTimeOffset.Now.AddMinutes(5);
            MigrateToOffice365 window = Ui.Open(source);
            window._access_paramiter = access;

            Button import = Ui.Find<Button>(window, "buttonMigration");
            import.PerformClick();
            // Waiting for the refresh as well as completion means the assertions below read the
            // new result.
            Ui.PumpUntil(() => import.Text == "Completed" && access.authResult != first);

            Assert.NotEqual(first.AccessToken, access.authResult.AccessToken);
            Assert.True(access.session_expire_time > DateTimeOffset.Now.AddMinutes(50));
            window.Close();
        }

        [Fact]
        public void AFailedSignInEndsTheImportAndTheRowReadsError()
        {
            Environment.SetEnvironmentVariable("EWS_MAILBOX_ROOT", Ui.NewFolder("mailboxes"));
            string source = Ui.NewFolder("alice");
            Ui.WriteMessages(source, 1);
            MigrateToOffice365 window = Ui.Open(source);
            // An empty client id makes the window's sign-in fail. The timer in Ui.Open closes the
            // "Error" box, and the import still finishes.
            window._access_paramiter = NewAccess("");

            Button import = Ui.Find<Button>(window, "buttonMigration");
            import.PerformClick();
            Ui.PumpUntil(() => import.Text == "Completed");

            Assert.Equal("Error", window.sourceFileListData[0].Status);
            window.Close();
        }
    }
}
