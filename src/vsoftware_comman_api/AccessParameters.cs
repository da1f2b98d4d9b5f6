/*
 * Signs in to Office 365 with an MSAL public client that is built once from the client and tenant
 * ids, either by device code or by a silent forced refresh that falls back to device code. Keep
 * records the token, its expiry and the account's username. GetAccessToken and RefreshAccessToken
 * are instance methods, but they use the client and store their results on the access_paramiter
 * argument, not on the instance they are called on.
 */
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Identity.Client;
using System;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace vsoftware_comman_api
{
    // The Office 365 sign-in (MSAL) and the EWS service built from its token.
    public class AccessParameters
    {
        /// <summary>
        /// This is the single delegated scope requested, so the token is for EWS acting as the
        /// signed-in user.
        /// </summary>
        static readonly string[] Scopes = { "https://outlook.office365.com/EWS.AccessAsUser.All" };

        /// <summary>
        /// The cached instance also holds MSAL's in-memory token cache. RefreshAccessToken depends
        /// on it: GetAccountsAsync can only find accounts that signed in through this same
        /// instance.
        /// </summary>
        IPublicClientApplication publicClientApplication;

        public ExchangeService exservices { get; set; }
        public AuthenticationResult authResult { get; set; }
        public DateTimeOffset session_expire_time { get; set; }
        public string currentmailbox { get; set; }
        public string enterprise_client_id { get; set; }
        public string enterprise_tenant_id { get; set; }
        public string Tenant_type { get; set; }
        public bool _delete_action { get; set; }

        IPublicClientApplication ClientApplication()
        {
            // The client is built on first use. Changing the ids, Tenant_type or the Authority
            // setting after that has no effect on it.
            if (publicClientApplication == null)
            {
                // The tenant is chosen in order: enterprise_tenant_id, then Tenant_type, then
                // "common". For example, an empty tenant id with Tenant_type "organizations" gives
                // ".../organizations".
                string tenant = !string.IsNullOrEmpty(enterprise_tenant_id) ? enterprise_tenant_id
                    : !string.IsNullOrEmpty(Tenant_type) ? Tenant_type : "common";
                string authority = ConfigurationManager.AppSettings["Authority"] ?? "https://login.microsoftonline.com/";
                publicClientApplication = PublicClientApplicationBuilder.Create(enterprise_client_id)
                    .WithAuthority(authority.TrimEnd('/') + "/" + tenant)
                    .WithInstanceDiscovery(false)
                    .Build();
            }
            return publicClientApplication;
        }

        // Signs in with the device code flow. The code is shown by the open window's own thread
        // (a second UI thread can deadlock Mono's X11 driver) without holding up MSAL's polling.
        public async Task<AuthenticationResult> GetAccessToken(AccessParameters access_paramiter)
        {
            // The await completes only after the user finishes signing in on another device. If
            // the code expires or sign-in is refused, MSAL's exception reaches the caller
            // uncaught.
            AuthenticationResult result = await access_paramiter.ClientApplication()
                .AcquireTokenWithDeviceCode(Scopes, deviceCode =>
                {
                    // The first open form is used as the owner. BeginInvoke only queues the
                    // message box, so this callback returns at once. With no form open, the
                    // message goes to the console instead.
                    Form window = Application.OpenForms.Cast<Form>().FirstOrDefault();
                    if (window != null)
                    {
                        window.BeginInvoke(new MethodInvoker(() => MessageBox.Show(window, deviceCode.Message, "Sign in to Office 365")));
                    }
                    else
                    {
                        Console.WriteLine(deviceCode.Message);
                    }
                    return Task.CompletedTask;
                })
                .ExecuteAsync().ConfigureAwait(false);
            return access_paramiter.Keep(result);
        }

        // Gets a new token for the signed-in account, else signs in again.
        public async Task<AuthenticationResult> RefreshAccessToken(AuthenticationResult authResult, AccessParameters access_paramiter)
        {
            // The account is the one from the given result, or else the first account cached in
            // this client. A null result with an empty cache skips straight to the device code
            // sign-in.
            IAccount account = authResult?.Account
                ?? (await access_paramiter.ClientApplication().GetAccountsAsync().ConfigureAwait(false)).FirstOrDefault();
            if (account != null)
            {
                try
                {
                    // WithForceRefresh makes MSAL ignore a cached access token that is still valid
                    // and redeem the refresh token, so session_expire_time moves forward.
                    AuthenticationResult result = await access_paramiter.ClientApplication()
                        .AcquireTokenSilent(Scopes, account).WithForceRefresh(true)
                        .ExecuteAsync().ConfigureAwait(false);
                    return access_paramiter.Keep(result);
                }
                catch (MsalUiRequiredException)
                {
                }
            }
            return await GetAccessToken(access_paramiter).ConfigureAwait(false);
        }

        /// <summary>
        /// Keep overwrites all three fields on each successful sign-in or refresh, and
        /// currentmailbox becomes the signed-in account's username.
        /// </summary>
        AuthenticationResult Keep(AuthenticationResult result)
        {
            authResult = result;
            session_expire_time = result.ExpiresOn;
            currentmailbox = result.Account.Username;
            return result;
        }
    }
}
