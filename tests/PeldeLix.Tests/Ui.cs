/*
 * Helpers that the tests share: throwaway folders, sample .eml files, opening the window the way
 * the program does, signing in ahead of time, finding controls by name, and pumping the message
 * loop until a condition holds. The assembly attribute runs the tests one at a time, which the
 * process-wide EWS_MAILBOX_ROOT and the lookups through Application.OpenForms depend on.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Exchange.WebServices.Data;
using vsoftware_comman_api;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PeldeLix.Tests
{
    // Opens the window as the program does, on folders made for the test, and drives it.
    static class Ui
    {
        public static string NewFolder(string name)
        {
            // Each call gets a fresh GUID folder so tests never share files, and the path ends in
            // the given name because the window names mailbox folders after it.
            string path = Path.Combine(Path.GetTempPath(), "peldelix-" + Guid.NewGuid().ToString("N"), name);
            Directory.CreateDirectory(path);
            return path;
        }

        public static void WriteMessages(string folder, int count)
        {
            Directory.CreateDirectory(folder);
            for (int i = 1; i <= count; i++)
            {
                // Numbering starts at 1, so the files are m1.eml, m2.eml and so on, each with its
                // own subject and body.
                File.WriteAllText(Path.Combine(folder, $"m{i}.eml"),
                    $"From: a@example.com\r\nTo: b@example.com\r\nSubject: Message {i}\r\nDate: Mon, 1 Jun 2026 10:00:00 +0000\r\n\r\nBody {i}\r\n");
            }
        }

        public static MigrateToOffice365 Open(params string[] folders)
        {
            MigrateToOffice365 window = Program.CreateWindow(folders);
            // Answers the device code message box and an error box, as the user does, on their threads.
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (_, __) =>
            {
                // ToList copies the matching forms before any of them closes, and BeginInvoke runs
                // Close on each box's own thread.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Text == "Sign in to Office 365" || f.Text == "Error").ToList())
                {
                    box.BeginInvoke(new MethodInvoker(box.Close));
                }
            };
            timer.Start();
            // Disposing the timer together with the window stops it from closing boxes that belong
            // to later tests.
            window.FormClosed += (_, __) => timer.Dispose();
            window.Show();
            // Lets the window handle its pending load messages, so the rows exist before the
            // caller reads the lists.
            Application.DoEvents();
            return window;
        }

        // Signs in before the window opens, so that no device code message box disables it.
        public static AccessParameters SignIn()
        {
            var access = new AccessParameters();
            access.enterprise_client_id = ConfigurationManager.AppSettings["ClientId"];
            access.exservices = new ExchangeService();
            // Result blocks until a token arrives, and that token becomes the service's OAuth
            // credentials.
            access.exservices.Credentials = new OAuthCredentials(access.RefreshAccessToken(null, access).Result.AccessToken);
            return access;
        }

        public static T Find<T>(Form form, string name) where T : Control
        {
            // Searches nested containers too, and Single throws if no control, or more than one
            // control, has the name.
            return (T)form.Controls.Find(name, true).Single();
        }

        public static void PumpUntil(Func<bool> done, int seconds = 60)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            // Checks the condition before each round of events, sleeping 20 ms between rounds.
            // After the timeout, which is 60 seconds by default, one last check fails the test
            // with "timed out".
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(done(), "timed out");
        }
    }
}
