// Stand-in for the vendor's wgssSTU COM interop library, which drives STU signature pads and is
// served by no registry. It models one pad, with only what WacomSTUPlugin calls. The model is
// Pad.Model (from WGSSSTU_MODEL, STU-430 when unset); Pad.Plugged unplugs it. ProtocolHelper is
// created through Marshal.GetTypeFromCLSID, which Mono does not support, so the plugin never
// reaches it here.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace wgssSTU
{
    public static class Pad
    {
        public static string Model { get; set; } = Environment.GetEnvironmentVariable("WGSSSTU_MODEL") ?? "STU-430";
        public static bool Plugged { get; set; } = true;

        // Screen size and pen coordinate range of each model.
        internal static readonly Dictionary<string, int[]> Capabilities = new Dictionary<string, int[]>
        {
            { "STU-300", new[] { 396, 100, 4064, 1024 } },
            { "STU-430", new[] { 320, 200, 9600, 6000 } },
            { "STU-500", new[] { 640, 480, 10240, 7680 } },
            { "STU-520", new[] { 800, 480, 10240, 6144 } },
            { "STU-530", new[] { 800, 480, 10240, 6144 } },
            { "STU-540", new[] { 800, 480, 10240, 6144 } }
        };
    }

    public enum InkingMode { InkingMode_Off = 0, InkingMode_On = 1 }

    public enum encodingMode { EncodingMode_1bit = 0, EncodingMode_16bit = 4, EncodingMode_24bit = 6, EncodingMode_16bit_Bulk = 0x14, EncodingMode_24bit_Bulk = 0x16 }

    [Flags]
    public enum encodingFlag { EncodingFlag_1bit = 1, EncodingFlag_16bit = 2, EncodingFlag_24bit = 4 }

    public enum Scale { Scale_Stretch, Scale_Fit, Scale_Clip }

    public interface IPenData
    {
        ushort pressure { get; }
        ushort x { get; }
        ushort y { get; }
    }

    public interface IUsbDevice
    {
        ushort idProduct { get; }
    }

    public interface IErrorCode
    {
        int value { get; }
    }

    public interface IInformation
    {
        string modelName { get; }
    }

    public interface ICapability
    {
        int tabletMaxX { get; }
        int tabletMaxY { get; }
        ushort screenWidth { get; }
        ushort screenHeight { get; }
    }

    public delegate void ITabletEvents2_onPenDataEventHandler(IPenData penData);

    /// <summary>The pads plugged in: the modelled one, or none.</summary>
    public class UsbDevices : List<IUsbDevice>
    {
        public UsbDevices()
        {
            if (Pad.Plugged) Add(new UsbDevice());
        }

        private class UsbDevice : IUsbDevice
        {
            public ushort idProduct => 0xA2;
        }
    }

    public class Tablet
    {
        private bool _connected;

        public event ITabletEvents2_onPenDataEventHandler onPenData;

        public IErrorCode usbConnect(IUsbDevice device, bool exclusiveLock)
        {
            _connected = Pad.Plugged;
            return new ErrorCode { value = _connected ? 0 : 1 };
        }

        public void disconnect()
        {
            _connected = false;
        }

        public bool isConnected()
        {
            return _connected && Pad.Plugged;
        }

        /// <summary>Throws as the COM library does once the pad has left the USB bus.</summary>
        public IInformation getInformation()
        {
            if (_connected && !Pad.Plugged) throw new COMException("device_removed_error");
            return new Information { modelName = Pad.Model };
        }

        public ICapability getCapability()
        {
            var c = Pad.Capabilities.TryGetValue(Pad.Model, out var known) ? known : new[] { 320, 200, 9600, 6000 };
            return new Capability { screenWidth = (ushort)c[0], screenHeight = (ushort)c[1], tabletMaxX = c[2], tabletMaxY = c[3] };
        }

        public ushort getProductId() => 0xA2;

        public bool supportsWrite() => true;

        public void setClearScreen()
        {
        }

        public void setInkingMode(byte inkingMode)
        {
        }

        public void writeImage(byte encodingMode, object imageData)
        {
        }

        /// <summary>What the pad sends when the pen moves.</summary>
        public void SendPenData(IPenData penData)
        {
            onPenData?.Invoke(penData);
        }

        private class ErrorCode : IErrorCode { public int value { get; set; } }
        private class Information : IInformation { public string modelName { get; set; } }
        private class Capability : ICapability
        {
            public int tabletMaxX { get; set; }
            public int tabletMaxY { get; set; }
            public ushort screenWidth { get; set; }
            public ushort screenHeight { get; set; }
        }
    }

    public interface IProtocolHelper5
    {
        byte simulateEncodingFlag(ushort idProduct, byte encodingFlag);
    }

    public class ProtocolHelper : IProtocolHelper5
    {
        public byte simulateEncodingFlag(ushort idProduct, byte encodingFlag) => (byte)wgssSTU.encodingFlag.EncodingFlag_24bit;

        public object resizeAndFlatten(byte[] bitmapData, int xOffset, int yOffset, uint bitmapWidth, uint bitmapHeight, ushort screenWidth, ushort screenHeight, byte encodingMode, Scale scale, byte backgroundColor, int clip)
        {
            return bitmapData;
        }
    }
}
