/*
 * SignalR hub for signing clients: startSignature and stopSignature go to the shared
 * LocalSignHubWrapper, which drives the pad plugin. updateSignature only writes the received text
 * to the console.
 */
using System.Threading.Tasks;
using JalnoTro.LocalSign.SDK.Services;
using Microsoft.AspNet.SignalR;

namespace JalnoTro.LocalSign.SDK
{
    public class LocalSignHub : Hub
    {
        public override Task OnConnected()
        {
            LoggingSerivce.Info("Someone connected to the LocalSignHub hub!");

            return base.OnConnected();
        }

        public void startSignature(dynamic data)
        {
            LocalSignHubWrapper.Instance.Value.StartSignature(data);
        }

        public void stopSignature()
        {
            LocalSignHubWrapper.Instance.Value.StopSignature();
        }

        public void updateSignature(string data)
        {
            System.Console.WriteLine("updateSignature: " + data);
        }
    }
}
