/*
 * Drives the client's ribbon actions inside a started client and checks both what they show and
 * what they save: the password generator, preferences, the log tab, the update check, help,
 * registration and quit. Each test runs through Run, which opens a ClientSession and disposes it
 * afterwards, so every test starts a fresh client. An action that opens a modal dialog does not
 * return until the dialog closes. Its answers are therefore queued with ClientSession.Answer
 * before the action is called. Saved settings are checked through a new OptionService instance,
 * apart from the live OptionManager.Options.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Client;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Options;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services.Local;
using Gtk;
using Tests.Core;
using Xunit;
using UIManager = Daldevel.RemoteDesktopManager.Managers.UIManager;

namespace Tests.Client
{
    /// <summary>
    /// The ribbon's tools as the menu calls them, in the started client; each dialog the program
    /// runs is answered from a timeout of the main loop.
    /// </summary>
    public class RibbonToolsTests
    {
        [Fact]
        public void GeneratedPasswordsFollowTheSettingsOfEachModeAndTheSettingsPersist()
        {
            Run(window =>
            {
                PasswordGeneratorOptions settings = OptionManager.Options.PasswordGenerator;
                // UpperCaseMin and SpecialCharMin are 0, so the test expects only lower case
                // letters and digits. That means 20 characters from [a-z0-9], with at least 4
                // digits and 3 lower case letters, as the next assertion counts.
                settings.Configuration = new PasswordConfiguration { Length = 20, LowerCaseMin = 3, UpperCaseMin = 0, DigitsMin = 4, SpecialCharMin = 0 };
                string password = GeneratePassword();
                Assert.Matches("^[a-z0-9]{20}$", password);
                Assert.True(password.Count(char.IsDigit) >= 4 && password.Count(char.IsLower) >= 3, password);

                // The pattern "Aaaa-n{4}" is expected to give one upper case letter, three lower
                // case letters, a literal dash and four digits.
                settings.Configuration = new PasswordConfiguration { Mode = PasswordGeneratorMode.Pattern, Pattern = "Aaaa-n{4}" };
                Assert.Matches("^[A-Z][a-z]{3}-[0-9]{4}$", GeneratePassword());

                settings.Configuration = new PasswordConfiguration { Mode = PasswordGeneratorMode.Pronounceable, Length = 10, PronounceableCaseMode = PronounceableCaseMode.Uppercase, IncludeDigits = false };
                Assert.Matches("^[A-Z]{10}$", GeneratePassword());

                // Three syllables, two numerics and one symbol are expected to give a capitalised
                // 6-letter word, then two digits from 2 to 9, then one non-alphanumeric character.
                settings.Configuration = new PasswordConfiguration { Mode = PasswordGeneratorMode.Readable, Syllables = 3, Numerics = 2, Symbols = 1 };
                Assert.Matches("^[A-Z][a-z]{5}[2-9]{2}[^A-Za-z0-9]$", GeneratePassword());

                // The options are read back through a new OptionService, so these assertions see
                // what was saved rather than the settings object edited above. The pattern used
                // earlier is expected first in the most-recently-used list.
                PasswordGeneratorOptions saved = ((Options)new OptionService().Options).PasswordGenerator;
                Assert.Equal(PasswordGeneratorMode.Readable, saved.Configuration.Mode);
                Assert.Equal(3, saved.Configuration.Syllables);
                Assert.Equal("Aaaa-n{4}", saved.MRUPatternArray[0]);
            });
        }

        [Fact]
        public void AChangedPreferenceIsStillSetAfterARestart()
        {
            Run(window =>
            {
                PreferencesWindow preferences = new PreferencesWindow();
                // Finds the "Confirm on exit" box by its label and unticks it. Accept then applies
                // the change.
                ClientSession.Find<CheckButton>(preferences).First(c => c.Label == "Confirm on exit").Active = false;
                preferences.Respond(ResponseType.Accept);
                // Destroys the window and clears UIManager.FrmMain, so no reference to the old
                // window is left when Program.Start runs again.
                Stop(window);

                Program.Start();
                // The value is read after the new start, so false shows the preference outlived
                // the restart.
                Assert.False(OptionManager.Options.ConfirmExit);
            });
        }

        [Fact]
        public void TheLogTabShowsTheApplicationLog()
        {
            Run(window =>
            {
                // Logs a distinctive line first, so the tab opened next must contain it.
                LogManager.LogDebug("ribbon tools: a line of the log");
                ActionManager.ApplicationLogs();
                // The log tab is expected to be the current page: a ScrolledWindow whose child is
                // a TextView.
                Widget page = EmbeddedViewManager.TabContainer.CurrentPageWidget;
                Assert.Contains("ribbon tools: a line of the log", ((TextView)((ScrolledWindow)page).Child).Buffer.Text);
                // The tab's close button, as the user closes it.
                ClientSession.Find<Button>((Container)EmbeddedViewManager.TabContainer.GetTabLabel(page)).First().Click();
            });
        }

        [Fact]
        public void TheUpdateCheckComparesWithTheManifestOnThisMachine()
        {
            Run(window =>
            {
                // The server builds the manifest from this variable on each request. Changing it
                // between checks changes the answer without restarting the server.
                string version = "99.0";
                using (HttpListener server = Serve(() => $"<Manifest Version=\"{version}\"/>", out string url))
                {
                    OptionManager.Options.UpdateUrl = url;
                    // 99.0 is expected to be newer than the client's version and 0.9 older, so the
                    // two checks give the two different messages.
                    Assert.StartsWith("Version 99.0 is available", CheckForUpdate());
                    version = "0.9";
                    Assert.StartsWith("You have the latest version", CheckForUpdate());
                }
            });
        }

        [Fact]
        public void HelpOpensTheHelpAddressWithTheUrlOpener()
        {
            Run(window =>
            {
                // The URL opener is pointed at a stub script through environment variables. The
                // stub is expected to write the address it was given into a record file under
                // XDG_DATA_HOME.
                string record = Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "urls.txt");
                Environment.SetEnvironmentVariable("RDM_URL_OPENER", Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/url-opener.sh")));
                Environment.SetEnvironmentVariable("RDM_URL_RECORD", record);
                try
                {
                    ActionManager.ShowHelp();
                    // The opener runs as a separate process, so the main loop is pumped until the
                    // record file appears or the limit passes.
                    ClientSession.Pump(() => File.Exists(record), 20);
                    Assert.Equal(ApplicationManager.Descriptor.WebSiteHelp, File.ReadAllText(record).Trim());
                }
                finally
                {
                    // Clears the variables even when an assertion fails, so later tests in the
                    // same process do not use the stub.
                    Environment.SetEnvironmentVariable("RDM_URL_OPENER", null);
                    Environment.SetEnvironmentVariable("RDM_URL_RECORD", null);
                }
            });
        }

        [Fact]
        public void RegisteringWithAMadeUpSerialIsRefused()
        {
            Run(window =>
            {
                string message = null;
                // Handlers in the order the dialogs come up. The first types a made-up serial and
                // confirms it. The second keeps the refusal message and closes it. The third
                // cancels the dialog that follows.
                ClientSession.Answer(
                    dialog =>
                    {
                        ClientSession.Find<Entry>(dialog).First().Text = "ABCD-1234-EFGH-5678";
                        dialog.Respond(ResponseType.Ok);
                    },
                    dialog =>
                    {
                        message = ((MessageDialog)dialog).Text;
                        dialog.Respond(ResponseType.Close);
                    },
                    dialog => dialog.Respond(ResponseType.Cancel));

                // A refused serial must give false, leave the free registration flag off and write
                // no serial file.
                Assert.False(ActionManager.RegisterVersion());
                Assert.Equal(MsgResources.TheLicenceServerRefusedThisSerial, message);
                Assert.False(Kernel.RegistrationService.IsRegisteredFree);
                Assert.False(File.Exists(RegistrationService.SerialFileName));
            });
        }

        [Fact]
        public void QuitAsksAndEndsTheMainLoopOnlyWhenConfirmed()
        {
            Run(window =>
            {
                // Answering No to the quit question must make QuitApplication return false and
                // leave the window shown.
                ClientSession.Answer(dialog => dialog.Respond(ResponseType.No));
                Assert.False(ActionManager.QuitApplication());
                Assert.True(window.Visible);

                ClientSession.Answer(dialog => dialog.Respond(ResponseType.Yes));
                // With Yes queued, closing the main window in RunUntilQuit must lead the program
                // to end the main loop itself.
                EmbeddedViewManager.CloseDashboard();
                Assert.True(RunUntilQuit(window));
            });
        }

        [Fact]
        public void CloseAndDontAskAgainTurnsTheOpenSessionWarningsOffAndQuits()
        {
            Run(window =>
            {
                // Registers a fake opened session whose close callback removes it from the
                // service. A quit that closes open sessions therefore leaves the list empty.
                Connection entry = new Connection { Name = "Open session" };
                OpenedConnectionService sessions = (OpenedConnectionService)Kernel.OpenedConnectionService;
                sessions.Add(new OpenedConnection(entry, () => sessions.Remove(entry.ID)), entry);
                string details = null;
                // The open-sessions warning is answered with Cancel, the response this test treats
                // as close and don't ask again. Its secondary text is kept for the assertion
                // below.
                ClientSession.Answer(dialog =>
                {
                    details = ((MessageDialog)dialog).SecondaryText;
                    dialog.Respond(ResponseType.Cancel);
                });

                EmbeddedViewManager.CloseDashboard();
                Assert.True(RunUntilQuit(window));
                Assert.Equal(UIResources.lblSessionsAreOpened, details);
                Assert.Empty(sessions.OpenedConnections);
                // Both close-time checks must be off in the saved options, not just in memory.
                Options saved = (Options)new OptionService().Options;
                Assert.False(saved.CheckOpenedConnectionOnClose || saved.CheckCheckedOutConnectionOnClose);
            });
        }

        private static void Run(Action<MainWindow> job)
        {
            // The using block disposes the session, and so ends the client, even when the job
            // throws.
            using (ClientSession session = new ClientSession())
            {
                job(session.Window);
            }
        }

        private static void Stop(Window window)
        {
            window.Destroy();
            UIManager.FrmMain = null;
        }

        private static string GeneratePassword()
        {
            // Clicks the generator dialog's "_OK" button, its label including the mnemonic
            // underscore. ShowPasswordGenerator(true) then returns the generated password.
            ClientSession.Answer(dialog => ClientSession.Find<Button>(dialog).First(b => b.Label == "_OK").Click());
            return UIManager.ShowPasswordGenerator(true);
        }

        private static string CheckForUpdate()
        {
            string message = null;
            // message stays null until the result dialog is answered. The check can show that
            // dialog after CheckForUpdate returns, so Pump waits for it up to its limit.
            ClientSession.Answer(dialog =>
            {
                message = ((MessageDialog)dialog).Text;
                dialog.Respond(ResponseType.Close);
            });
            ActionManager.CheckForUpdate(false);
            ClientSession.Pump(() => message != null, 20);
            return message;
        }

        /// <summary>
        /// Closes the main window in a running main loop; true when the loop ended by the program.
        /// </summary>
        private static bool RunUntilQuit(Window window)
        {
            bool timedOut = false;
            // Fires 10 ms after the loop starts and closes the window once; returning false
            // removes the timeout.
            GLib.Timeout.Add(10, () =>
            {
                window.Close();
                return false;
            });
            // Guard: after 20 s it marks a time-out and quits the loop itself, so a program that
            // never quits cannot hang the test.
            uint guard = GLib.Timeout.Add(20000, () =>
            {
                timedOut = true;
                Gtk.Application.Quit();
                return false;
            });
            Gtk.Application.Run();
            // If the program ended the loop first, the guard is removed so it cannot fire into a
            // later main loop.
            if (!timedOut)
            {
                GLib.Source.Remove(guard);
            }
            return !timedOut;
        }


        /// <summary>
        /// Serves the manifest on 127.0.0.1 at a free port.
        /// </summary>
        private static HttpListener Serve(Func<string> manifest, out string url)
        {
            // Binding port 0 lets the OS pick a free loopback port, which is read and then
            // released for HttpListener to take.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            HttpListener server = new HttpListener();
            server.Prefixes.Add($"http://127.0.0.1:{port}/");
            server.Start();
            // Answers every request, on any path, with the current manifest until the listener
            // stops. Stopping or disposing it makes GetContext throw, and the loop ends quietly.
            Task.Run(() =>
            {
                try
                {
                    while (server.IsListening)
                    {
                        HttpListenerContext context = server.GetContext();
                        byte[] body = Encoding.UTF8.GetBytes(manifest());
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }
                catch (HttpListenerException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            });
            // The path version.xml only shapes the URL; the server answers any path the same way.
            url = $"http://127.0.0.1:{port}/version.xml";
            return server;
        }
    }
}
