using System;
using System.Collections.Generic;
using System.Drawing;

namespace JalnoTro.LocalSign.SDK.Plugins
{
    public delegate void PointDataDelegate(int x, int y);
    public delegate void ConnectedDelegate();
    public delegate void DisconnectedDelegate();

    /// <summary>
    /// A signature pad as LocalSign drives it. PointData sends pad coordinates, with (-1, -1) at a
    /// stroke break.
    /// </summary>
    public interface IPadPlugin : IDisposable
    {
        void Initialize();
        void Blank();
        void StartSignature(string id, object other);
        void StopSignature();
        void ClearSignature();
        Size GetSize();
        bool IsConnected();
        IDictionary<string, string> GetTabletMetadata();
        string GetTabletName();

        event PointDataDelegate PointData;
        event ConnectedDelegate Connected;
        event DisconnectedDelegate Disconnected;
    }
}
