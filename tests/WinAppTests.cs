/*
 * Tests ComponentStartupControl and ProjectInstaller through small subclasses that expose their
 * protected members. The control tests place the control in a shown form wherever visibility or
 * clicks matter, then drive it by setting Status and clicking its header button. The installer
 * test runs an install, checks the machine-wide Run registry value, then reinstalls without plugin
 * parameters to show the saved settings survive. A finally block removes the Run value even when
 * an assertion fails.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using JalnoTro.LocalSign.SDK.Configuration;
using JalnoTro.LocalSign.WinApp;
using JalnoTro.LocalSign.WinApp.Controls;
using Microsoft.Win32;
using Xunit;
using Status = JalnoTro.LocalSign.WinApp.Controls.ComponentStartupControl.ComponentStatus;

namespace LocalSign.Tests
{
    public class ComponentStartupControlTests
    {
        /// <summary>
        /// Subclass that exposes the protected tooltip formatter and finds the header button by its
        /// control name.
        /// </summary>
        class Control : ComponentStartupControl
        {
            public string Format(string message, int maxCharsPerLine) => FormatMessageForTooltip(message, maxCharsPerLine);
            /// <summary>
            /// The search is recursive, and Single throws unless exactly one control is named
            /// "HeaderButton".
            /// </summary>
            public Button Button => (Button)Controls.Find("HeaderButton", true).Single();
        }

        private static void InAShownForm(Action<Control> test)
        {
            using (var form = new Form())
            {
                var control = new Control();
                form.Controls.Add(control);
                // Showing the form matters because WinForms reports Visible as false for a control
                // whose parent is hidden, so the button test would read false for every status.
                form.Show();
                test(control);
                form.Close();
            }
        }

        [Fact]
        public void TheHeaderButtonShowsOnlyForWarningAndError()
        {
            InAShownForm(control =>
            {
                // Select is lazy, so each status is set just before its Visible is read while
                // Assert.Equal enumerates the pairs in order.
                Assert.Equal(new[] { false, true, true, false, false },
                    new[] { Status.Started, Status.Warning, Status.Error, Status.Processing, Status.Unknown }
                        .Select(status => { control.Status = status; return control.Button.Visible; }));
            });
        }

        [Fact]
        public void TooltipTextWrapsAtSpacesAndIsNullForNoMessage()
        {
            var control = new Control();

            // With a 10-character limit, "aaaa " plus "bbbb " fills exactly 10 characters, so
            // "cccc " starts a new line; every word keeps its trailing space and every line ends
            // with a newline.
            Assert.Equal("aaaa bbbb " + Environment.NewLine + "cccc " + Environment.NewLine, control.Format("aaaa bbbb cccc", 10));
            // The double space yields no empty word, and "longerword" is longer than the
            // 5-character limit but still gets a line of its own rather than being split.
            Assert.Equal("a " + Environment.NewLine + "longerword " + Environment.NewLine, control.Format("a  longerword", 5));
            Assert.Null(control.Format("", 10));
        }

        [Fact]
        public void AHeaderButtonClickShowsProcessingClearsTheMessageAndIsRaised()
        {
            InAShownForm(control =>
            {
                // Records Status at the moment the event fires, which shows that Processing is set
                // before the event is raised.
                Status? statusWhenRaised = null;
                control.HeaderButtonClick += (sender, e) => statusWhenRaised = control.Status;
                control.Status = Status.Error;
                control.MessageText = "Device is currently disconnected.";

                control.Button.PerformClick();

                Assert.Equal(Status.Processing, statusWhenRaised);
                Assert.Equal("", control.MessageText);
            });
        }
    }

    public class ProjectInstallerTests
    {
        /// <summary>Installs as installutil does: Install, then OnAfterInstall (Mono's
        /// Installer.Install raises no events itself).</summary>
        class Installer : ProjectInstaller
        {
            public void Run(IDictionary state)
            {
                Install(state);
                OnAfterInstall(state);
            }
        }

        [Fact]
        public void InstallSetsTheRunValueAndSavesTheConfigFromTheParameters()
        {
            // A new GUID per run keeps this test's folder and paths from clashing with earlier
            // runs.
            var folder = Path.Combine(Path.GetTempPath(), "Program Files", Guid.NewGuid().ToString());
            var assemblyPath = Path.Combine(folder, "LocalSign.exe");
            GlobalConfig.With(null, null, () =>
            {
                try
                {
                    var installer = new Installer { Context = new InstallContext() };
                    installer.Context.Parameters["assemblyPath"] = assemblyPath;
                    installer.Context.Parameters["ActivePlugin"] = "/Topaz Plugin";
                    installer.Context.Parameters["PluginSettings"] = "{\"Model\":\"SigLite1X5\"}";

                    installer.Run(new Hashtable());

                    using (var run = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run"))
                    {
                        // The Run value is the quoted assembly path followed by the
                        // -minimizeToTray switch.
                        Assert.Equal("\"" + assemblyPath + "\" -minimizeToTray", run.GetValue("LocalSign"));
                    }

                    // A reinstall without the parameters keeps the saved settings.
                    var reinstaller = new Installer { Context = new InstallContext() };
                    reinstaller.Context.Parameters["assemblyPath"] = assemblyPath;
                    reinstaller.Run(new Hashtable());
                    // A fresh Config reads back the saved settings rather than anything the
                    // installer still holds in memory.
                    var settings = new Config().Settings;
                    Assert.Equal("/Topaz Plugin", settings.ActivePlugin);
                    Assert.Equal("{\"Model\":\"SigLite1X5\"}", settings.PluginSettings);
                }
                finally
                {
                    // The key is opened writable; DeleteValue with false does not throw when the
                    // value is already missing.
                    using (var run = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true))
                    {
                        run?.DeleteValue("LocalSign", false);
                    }
                }
            });
        }
    }
}
