// Stand-in of the chart editor's "send to device" (the other end of LayestaCoopClient); not the editor itself.
// It waits for the device's UDP announcement ("Layesta" + device name, sent to port 11451), then connects by TCP
// to the announcing address on port 41919 and writes what LayestaCoopClient.ReceiveThread reads with a
// BinaryReader: Int32 file length, string name (7-bit encoded byte count + UTF-8), Single timing (all
// little-endian), then the file's bytes. It listens and connects on 127.0.0.0/8 only.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

static class Program
{
    const int MulticastingPort = 11451;
    const int ProxyPort = 41919;
    const string Announcement = "Layesta";
    const int BlockLength = 1024 * 32;

    static int Main(string[] args)
    {
        if (args.Length < 1 || args.Length > 3)
        {
            Console.Error.WriteLine("usage: EditorSender <file.layesta> [name to send] [timing in seconds]");
            return 2;
        }
        byte[] data = File.ReadAllBytes(args[0]);
        string name = args.Length > 1 ? args[1] : Path.GetFileName(args[0]);
        float timing = args.Length > 2 ? float.Parse(args[2], CultureInfo.InvariantCulture) : 0f;
        IPAddress address = IPAddress.Parse(Setting("LAYESTA_MULTICAST_ADDRESS", "127.0.0.1"));
        int waitMilliseconds = (int)(1000 * double.Parse(Setting("LAYESTA_EDITOR_WAIT_SECONDS", "30"), CultureInfo.InvariantCulture));
        int blockDelayMilliseconds = int.Parse(Setting("LAYESTA_EDITOR_BLOCK_DELAY_MS", "0"), CultureInfo.InvariantCulture);
        if (!IPAddress.IsLoopback(address))
        {
            Console.Error.WriteLine($"LAYESTA_MULTICAST_ADDRESS={address}: this stand-in listens on 127.0.0.0/8 only; set it (for the game too) to 127.0.0.1");
            return 2;
        }

        IPAddress device = WaitForDevice(address, waitMilliseconds);
        if (device == null)
        {
            Console.Error.WriteLine($"no device announced itself on {address}:{MulticastingPort} within {waitMilliseconds} ms");
            return 1;
        }

        try
        {
            using TcpClient client = Connect(device, waitMilliseconds);
            NetworkStream stream = client.GetStream();
            using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                writer.Write(data.Length);
                writer.Write(name);
                writer.Write(timing);
                writer.Flush();
            }
            // The file goes in 32 KiB blocks (the device's block size), each after the set delay, as over a slow link.
            for (int offset = 0; offset < data.Length; offset += BlockLength)
            {
                if (offset > 0 && blockDelayMilliseconds > 0)
                    Thread.Sleep(blockDelayMilliseconds);
                stream.Write(data, offset, Math.Min(BlockLength, data.Length - offset));
            }
            client.Client.Shutdown(SocketShutdown.Send);
            Console.WriteLine($"sent \"{name}\" ({data.Length} bytes, timing {timing.ToString(CultureInfo.InvariantCulture)}) to {device}:{ProxyPort}");

            // The device closes the connection once it has written the file (or refused the name).
            stream.ReadTimeout = waitMilliseconds;
            byte[] rest = new byte[256];
            while (stream.Read(rest, 0, rest.Length) > 0) { }
            Console.WriteLine("device closed the connection");
            return 0;
        }
        catch (Exception e) when (e is IOException || e is SocketException)
        {
            Console.Error.WriteLine("connection to the device failed or was cut: " + e.Message);
            return 1;
        }
    }

    // The device announces itself as its listener starts: a refused connection is tried again (as the editor's
    // "send" is pressed again) until the wait is over.
    static TcpClient Connect(IPAddress device, int waitMilliseconds)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (true)
        {
            TcpClient client = new TcpClient(AddressFamily.InterNetwork);
            try
            {
                client.Connect(device, ProxyPort);
                return client;
            }
            catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionRefused && watch.ElapsedMilliseconds < waitMilliseconds)
            {
                client.Dispose();
                Thread.Sleep(200);
            }
        }
    }

    static IPAddress WaitForDevice(IPAddress address, int waitMilliseconds)
    {
        using Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        socket.Bind(new IPEndPoint(address, MulticastingPort));
        Console.WriteLine($"waiting for a device on {address}:{MulticastingPort} (udp)");
        byte[] buffer = new byte[1024];
        Stopwatch watch = Stopwatch.StartNew();
        while (watch.ElapsedMilliseconds < waitMilliseconds)
        {
            socket.ReceiveTimeout = Math.Max(1, waitMilliseconds - (int)watch.ElapsedMilliseconds);
            EndPoint from = new IPEndPoint(IPAddress.Any, 0);
            int length;
            try
            {
                length = socket.ReceiveFrom(buffer, ref from);
            }
            catch (SocketException e) when (e.SocketErrorCode == SocketError.TimedOut)
            {
                break;
            }
            string text = Encoding.UTF8.GetString(buffer, 0, length);
            IPAddress source = ((IPEndPoint)from).Address;
            if (!text.StartsWith(Announcement, StringComparison.Ordinal) || !IPAddress.IsLoopback(source))
                continue;
            Console.WriteLine($"device \"{text.Substring(Announcement.Length)}\" announced itself from {source}");
            return source;
        }
        return null;
    }

    static string Setting(string name, string defaultValue)
    {
        return Environment.GetEnvironmentVariable(name) ?? defaultValue;
    }
}
