using System;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json.Linq;

namespace SignClient
{
    /// <summary>
    /// Does what a web page does with LocalSign: starts a signature on the active pad, prints what
    /// the pad sends, and stops when Enter is pressed.
    /// Usage: SignClient.exe fieldId width height documentName signatoryName
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 5)
            {
                Console.WriteLine("Usage: SignClient.exe <fieldId> <width> <height> <documentName> <signatoryName>");
                return 1;
            }

            var connection = new HubConnection("https://localhost:6584");
            var hub = connection.CreateHubProxy("localSignHub");
            hub.On<JToken>("padInformation", info => Console.WriteLine("padInformation: " + info.ToString(Newtonsoft.Json.Formatting.None)));
            hub.On<bool>("padConnectedChanged", connected => Console.WriteLine("padConnectedChanged: " + connected));
            hub.On<JToken>("signatureData", point => Console.WriteLine($"signatureData: {point["x"]},{point["y"]}"));

            connection.Start().Wait();
            hub.Invoke("startSignature", new
            {
                fieldId = args[0],
                size = new { w = int.Parse(args[1]), h = int.Parse(args[2]) },
                documentName = args[3],
                signatoryName = args[4]
            }).Wait();
            Console.WriteLine("Signing started; press Enter to stop.");

            Console.ReadLine();
            hub.Invoke("stopSignature").Wait();
            Console.WriteLine("Signing stopped.");
            connection.Stop();
            return 0;
        }
    }
}
