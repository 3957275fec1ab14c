/*
 * SignalR hub for emulator clients: each incoming call is forwarded to the matching callback on
 * the shared EmulatorIPCWrapper instance. The call is silently dropped when no callback is
 * attached.
 */
using System.Drawing;
using System.Threading.Tasks;
using JalnoTro.LocalSign.SDK.Services;
using Microsoft.AspNet.SignalR;

namespace JalnoTro.LocalSign.SDK
{
    public class EmulatorIpcHub : Hub
    {
        public override Task OnConnected()
        {
            LoggingSerivce.Info("Someone connected to EmulatorIpcHub hub!");

            return base.OnConnected();
        }

        public void OnConnectedChanged(bool connected)
        {
            EmulatorIPCWrapper.Instance.Value.OnConnectedChanged?.Invoke(connected);
        }

        public void OnData(Point point)
        {
            EmulatorIPCWrapper.Instance.Value.OnData?.Invoke(point);
        }
    }
}
