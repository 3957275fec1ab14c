using System.Timers;
using JalnoTro.LocalSign.SDK.Services;
using wgssSTU;

namespace WacomSTUPlugin
{
    public partial class WacomSTUPlugin
    {
        /// <summary>
        /// Starts the connectivity poller and connects to the first STU pad plugged in. With no pad
        /// it returns unconnected; the poller tries again through VerifyDeviceConnectivity.
        /// </summary>
        public void Initialize()
        {
            if (_ConnectivityPoller == null)
            {
                _ConnectivityPoller = new Timer(5000);
                _ConnectivityPoller.Elapsed += ConnectivityPoller_Elapsed;
                _ConnectivityPoller.Start();
            }

            var devices = new UsbDevices();
            if (devices.Count == 0)
            {
                LoggingSerivce.Warn("No Wacom STU device found");
                return;
            }

            var tablet = new Tablet();
            var error = tablet.usbConnect(devices[0], true);
            if (error.value != 0)
            {
                LoggingSerivce.Warn("Unable to connect to the Wacom STU device, error " + error.value);
                return;
            }

            tablet.onPenData += Tablet_PenData;
            _Tablet = tablet;
            _IsConnected = tablet.isConnected();
        }

        /// <summary>Lets go of the pad; safe to call when already disconnected.</summary>
        protected void Disconnect()
        {
            if (_Tablet != null)
            {
                _Tablet.onPenData -= Tablet_PenData;
                _Tablet.disconnect();
                _Tablet = null;
            }

            _IsConnected = false;
        }
    }
}
