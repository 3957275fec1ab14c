/*
 * Runs the emulator window: it connects to the LocalSign SignalR hub, draws mouse strokes in a
 * panel and sends each stroke point to the hub as OnData. Hub callbacks and task continuations
 * arrive off the UI thread, so each is posted through the captured synchronization context before
 * it touches any control. Until Start succeeds, the panel and buttons stay hidden, and a failed
 * start is retried. A toggle button simulates a disconnection that stops point data while still
 * reporting the connection state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;
using JalnoTro.LocalSign.SDK;
using JalnoTro.LocalSign.SDK.Services;
using Microsoft.AspNet.SignalR.Client;

namespace DesktopPlugin
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Captured after InitializeComponent, by which time creating the controls has installed
        /// the Windows Forms context, so Post runs callbacks on the UI thread.
        /// </summary>
        private readonly SynchronizationContext synchronizationContext;
        private IHubProxy _ipcHub;
        private HubConnection _connection;
        private string _url;
        private int connectAttempts = 1;

        /// <summary>
        /// Simulated connection state set by the toggle button, separate from the real hub
        /// connection.
        /// </summary>
        private bool _connected = true; 



        private List<GraphicsPath> paths = new List<GraphicsPath>();
        private GraphicsPath currentPath;
        private Pen pen = new Pen(Color.Black, 2f);

        public MainForm()
        {
            InitializeComponent();
            synchronizationContext = SynchronizationContext.Current;

            _setConnectedButtonStyle();

            _url = Utils.LocalSignSignalrUrl;
            _connectToServer();
        }

        private void _connectToServer()
        {
            try
            {
                Text = "LocalSign Desktop Emulator" + (ProcessService.IsRunningAsAdminstrator() ? " (Administrator)" : "");

                SigningBox.Visible = btnToggleConnected.Visible = btnClearSignature.Visible = false;
                // The first try shows no count; after two failures the label reads "Connecting to
                // server... (attempt 3)".
                string attemptcount = connectAttempts == 1 ? "" : $"(attempt {connectAttempts})";
                InformationMsg.Text = "Connecting to server... " + attemptcount;

                // Retries reuse the same HubConnection, so the proxy and its handlers are
                // registered only once.
                if (_connection == null)
                {
                    _connection = new HubConnection(_url);
                    _ipcHub = _connection.CreateHubProxy("emulatorIpcHub");
                    _ipcHub.On("ClearSignature", () => synchronizationContext.Post(o => _clearSignature(), null));


                    _connection.Reconnected += () =>
                    {
                        synchronizationContext.Post(o =>
                        {
                            SigningBox.Visible = btnToggleConnected.Visible = btnClearSignature.Visible = true;
                            InformationMsg.Text = "";
                        }, null);
                    };
                    _connection.Reconnecting += () =>
                    {
                        synchronizationContext.Post(o =>
                        {
                            SigningBox.Visible = btnToggleConnected.Visible = btnClearSignature.Visible = false;
                            InformationMsg.Text = "Disconnected. Attempting reconnect...";
                        }, null );
                    };

                }

                _connection.Start().ContinueWith(task =>
                {
                    synchronizationContext.Post(obj =>
                    {
                        // A failed start bumps the counter and calls this method again, which
                        // restarts the same connection.
                        if (task.IsFaulted) { connectAttempts++; _connectToServer(); }
                        else
                        {
                            connectAttempts = 1;
                            InformationMsg.Text = "";
                            SigningBox.Visible = btnToggleConnected.Visible = btnClearSignature.Visible = true;

                            // Reports connected only after Start has completed, since
                            // SendIPCMessage drops messages unless the state is Connected.
                            _informConnectedChanged(true);
                        }
                    }, null);
                });
            }
            catch (Exception ex) 
            {
                // Only synchronous exceptions land here; a failed Start task is handled by the
                // continuation above.
                string msg = $"Could not connect to the local sign emulator server. Be sure the LocalSign Application is running: {ex}";
                InformationMsg.Text = msg;
                LoggingSerivce.Error(msg);
            }
        }

        private void SendMessage(string method, params object[] data)
        {
            // Messages sent through here are dropped while the toggle reads disconnected;
            // SendIPCMessage skips this check so state changes still get through.
            if (!_connected) { return; }
            SendIPCMessage(method, data);
        }

        private void SendIPCMessage(string method, params object[] data)
        {
            if(_connection.State == ConnectionState.Connected)
            {
                // The returned task is not awaited, so send failures do not reach this method.
                _ipcHub.Invoke(method, data);
            }
        }

        private void _clearSignature()
        {
            // Replacing the list drops every stroke, and Refresh repaints at once so the panel
            // shows empty.
            paths = new List<GraphicsPath>();
            Refresh();
        }


        private void btnClearSignature_Click(object sender, EventArgs e)
        {
            _clearSignature();
        }

        private void btnToggleConnected_Click(object sender, EventArgs e)
        {
            _connected = !_connected;
            // Sent even when switching to disconnected, because it goes around the toggle check in
            // SendMessage.
            _informConnectedChanged(_connected);

            _setConnectedButtonStyle();
        }

        private void _informConnectedChanged(bool connected)
        {
            SendIPCMessage("OnConnectedChanged", connected);
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            _informConnectedChanged(false);
        }

        private void _setConnectedButtonStyle()
        {
            btnToggleConnected.ForeColor = _connected ? Color.Green : Color.Red;
        }

        private void SigningBox_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                Point p = e.Location;
                // Adds a zero-length line at the cursor; GraphicsPath joins it to the previous
                // point of the open figure, so moves trace a continuous stroke.
                currentPath.AddLine(p, p);
                Refresh();

                SendMessage("OnData", p);
            }

        }

        private void SigningBox_MouseDown(object sender, MouseEventArgs e)
        {
            currentPath = new GraphicsPath();
            // (-1, -1) goes out before a stroke's first point, so the receiver sees a break
            // between strokes.
            SendMessage("OnData", new Point(-1, -1));


            paths.Add(currentPath);
        }

        private void SigningBox_Paint(object sender, PaintEventArgs e)
        {
            paths.ForEach(path =>
            {
                e.Graphics.DrawPath(pen, path);
            });
        }
    }
}
