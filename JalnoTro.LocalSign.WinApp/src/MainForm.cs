/*
 * On load the form takes the shared LocalSign instance and ties pad connection changes to the
 * plugin status. It then starts the plugin and checks the server through _showResult, which turns
 * each step's success or exception into a status and a message. The header button reruns the same
 * startup. A user close asks for confirmation first; any close that goes ahead disposes the
 * instance.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using JalnoTro.LocalSign.SDK;
using JalnoTro.LocalSign.SDK.Configuration;
using JalnoTro.LocalSign.WinApp.Controls;
using JalnoTro.LocalSign.WinApp.Resources;
using Status = JalnoTro.LocalSign.WinApp.Controls.ComponentStartupControl.ComponentStatus;

namespace JalnoTro.LocalSign.WinApp
{
    /// <summary>Shows the state of the signing service and of the active pad plugin.</summary>
    public partial class MainForm : Form
    {
        /// <summary>
        /// Set in MainForm_Load, so it is null until then; closing therefore uses ?.
        /// </summary>
        private SDK.LocalSign _localSign;

        public MainForm()
        {
            InitializeComponent();

            ServiceControl.HeaderText = Strings.MainForm_ServiceControl_HeaderText;
            ServiceControl.HeaderLinkText = Strings.MainForm_ServiceControl_HeaderLinkText;
            PluginControl.HeaderText = Strings.MainForm_PluginControl_HeaderText;
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            _localSign = SDK.LocalSign.GetInstance();
            // Plugins raise this on their own threads too, and during InitializePlugin on this one,
            // where it must come before the outcome of the initialization.
            _localSign.SignatureDeviceConnectedChanged = connected =>
            {
                Action show = () => PluginControl.Status = connected ? Status.Started : Status.Warning;
                // BeginInvoke queues the update on the UI thread without waiting, so a plugin
                // thread is not held up.
                if (InvokeRequired) BeginInvoke(show); else show();
            };

            _initialize();
        }

        /// <summary>Starts the plugin and the server, then shows how each went.</summary>
        private void _initialize()
        {
            _showResult(PluginControl, () =>
            {
                // Both reads sit inside the action, so a failure in either one shows as the
                // plugin's error.
                _localSign.PluginInfo = _localSign.GetCurrentPlugin();
                _localSign.InitializePlugin(new Config().Settings.PluginSettings);
            });
            // The server shows Started unless IsServerRunning throws.
            _showResult(ServiceControl, _localSign.IsServerRunning);
        }

        private static void _showResult(ComponentStartupControl control, Action action)
        {
            try
            {
                action();
                // Status and message are set only after the action returns, so a throw leaves
                // Error and the exception text.
                control.Status = Status.Started;
                control.MessageText = string.Empty;
            }
            catch (Exception ex)
            {
                control.Status = Status.Error;
                control.MessageText = ex.Message;
            }
        }

        private void Control_HeaderButtonClick(object sender, EventArgs e)
        {
            _initialize();
        }

        private void ServiceControl_HeaderLinkClick(object sender, EventArgs e)
        {
            Process.Start(Utils.LocalSignSignalrUrl);
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a user close asks; other reasons, such as shutdown, close without a prompt.
            if (e.CloseReason == CloseReason.UserClosing &&
                MessageBox.Show(Strings.MainForm_FormClosing_Message, Strings.MainForm_FormClosing_Caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                e.Cancel = true;
                return;
            }

            _localSign?.Dispose();
        }
    }
}
