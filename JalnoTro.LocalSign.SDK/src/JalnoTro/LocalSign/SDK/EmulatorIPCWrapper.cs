/*
 * Holds one lazily created, process-wide object for the emulator hub. EmulatorIpcHub's methods
 * invoke its OnData and OnConnectedChanged callbacks, and ClearSignature broadcasts to every
 * client of that hub.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO.Pipes;
using JalnoTro.LocalSign.SDK.Services;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Infrastructure;
using Newtonsoft.Json;

namespace JalnoTro.LocalSign.SDK
{
    public class EmulatorIPCWrapper
    {
        private readonly IHubContext _hub;

        /// <summary>
        /// The hub context is resolved on the first Value access, so Startup.resolver must be ready
        /// by then. Lazy's default mode builds the instance only once, even if several threads get
        /// there first together.
        /// </summary>
        public static Lazy<EmulatorIPCWrapper> Instance { get; } = new Lazy<EmulatorIPCWrapper>(() => {
            return new EmulatorIPCWrapper(
                Startup.resolver.Resolve<IConnectionManager>().GetHubContext<EmulatorIpcHub>()
            );
        });

        public Action<Point> OnData;
        public Action<bool> OnConnectedChanged;
        
        private EmulatorIPCWrapper(IHubContext hub)
        {
            _hub = hub;
        }

        public void ClearSignature()
        {
            _hub.Clients.All.ClearSignature();
        }
    }
}
