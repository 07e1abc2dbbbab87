/*
 * Lets the game receive a level file pushed from another device on the local network and load it
 * at a given timing. One background thread announces this device by sending its model name over
 * UDP multicast. A second thread accepts TCP connections on ProxyPort, reads a header and the file
 * body, and writes the file into the imported songs folder. The worker threads reach the main
 * thread only through volatile fields: receiving and progress drive the progress panel in Update,
 * and receivedFilePath hands over the saved file for loading. CleanUp clears working so both loops
 * exit.
 */
using Layesta.Gameplay;
using Layesta.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public class LayestaCoopClient : MonoBehaviour
{
    public const int MulticastingPort = 11451;
    public const int ProxyPort = 41919;
    /// <summary>
    /// The environment variable LAYESTA_MULTICAST_ADDRESS overrides the default announcement
    /// address; it is read once, when the class is first used.
    /// </summary>
    public static readonly string MulticastingAddress = Environment.GetEnvironmentVariable("LAYESTA_MULTICAST_ADDRESS") ?? "225.114.51.4";

    private static LayestaCoopClient instance;
    /// <summary>
    /// Cleared by CleanUp on the main thread; both worker loops check it on every pass and end once
    /// it is false.
    /// </summary>
    private volatile bool working = true;
    private string deviceName = "Default";

    public static LayestaCoopClient Instance => instance;

    public GameObject ReceivingPanel;
    public Slider ReceivingProgress;

    public volatile bool receiving;
    public volatile float progress;
    /// <summary>
    /// Set by the receive thread after a file is written, and reset to null by Update once the file
    /// has been handed to the loader.
    /// </summary>
    private volatile string receivedFilePath;
    /// <summary>
    /// Timing read from the transfer header, passed to LoadLayestaLevel together with the received
    /// song.
    /// </summary>
    private volatile float targetTiming;

    /// <summary>
    /// Created at field initialization, so these exist even when Start destroys the object early;
    /// OnDestroy then still closes them through CleanUp.
    /// </summary>
    private Socket raiseLayestaSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
    private TcpListener listener = new TcpListener(IPAddress.Any, ProxyPort);
    private Thread raiseLayestaThread;
    private Thread receiveThread;

    void Start()
    {
        // Outside Lanotalium mode the receiver is removed with its panel before instance is set or
        // any thread starts.
        if (LayestaSystem.Instance != null && LayestaSystem.Instance.GameplayInfo.Mode != GameplayMode.Lanotalium)
        {
            Destroy(ReceivingPanel);
            Destroy(gameObject);
            return;
        }
		instance = this;
        Initialize();
    }

    private void OnDestroy()
    {
        CleanUp();
    }

    void Update()
    {
        // The panel is touched only when its active state differs from receiving, so SetActive and
        // Pause run once per change rather than every frame; gameplay is paused when a transfer
        // starts.
        if (receiving && !ReceivingPanel.activeInHierarchy || !receiving && ReceivingPanel.activeInHierarchy)
        {
            if (receiving)
            {
                LytGameplayManager.Instance.Pause();
            }
            ReceivingPanel.SetActive(receiving);
        }

        if (receiving)
        {
            ReceivingProgress.value = progress;
        }

        // Loading happens here rather than on the receive thread because the Unity objects it
        // touches belong to the main thread; the path is cleared even when TryCreate returns null,
        // so a bad file is tried only once.
        if (receivedFilePath != null)
        {
            LytSong song = LytSong.TryCreate(receivedFilePath, LoadMethodCode.LayestaLevel);
            if (song != null)
            {
				LayestaSystem.Instance.GameplayInfo.Song = song;
				LayestaSystem.Instance.GameplayInfo.Difficulty = "Master";
				LimProjectManager.Instance.LoadLayestaLevel(song, "Master", targetTiming);
            }
            receivedFilePath = null;
        }
    }

    private void OnDisable()
    {
        CleanUp();
    }

    private void Initialize()
    {
        // Any failure here, such as an unparsable address override, is logged and leaves both
        // threads unstarted.
        try
        {
            deviceName = SystemInfo.deviceModel;

            // Port 0 lets the system pick a free local port; in this class the socket is only used
            // to send announcements.
            raiseLayestaSocket.Bind(new IPEndPoint(IPAddress.Any, 0));
            // Joins the group only when the address is an IPv4 multicast address, whose first byte
            // has the high nibble 0xE; for example 230 is 0xE6 and passes, 192 is 0xC0 and skips
            // the join.
            if ((IPAddress.Parse(MulticastingAddress).GetAddressBytes()[0] & 0xF0) == 0xE0)
                raiseLayestaSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(IPAddress.Parse(MulticastingAddress), IPAddress.Any));

            listener.Server.ReceiveTimeout = 1000;

            raiseLayestaThread = new Thread(RaiseLayestaThread);
            raiseLayestaThread.Start();
            receiveThread = new Thread(ReceiveThread);
            receiveThread.Start();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    private void CleanUp()
    {
        // Sockets are closed first, then working is cleared so each worker loop ends after its
        // current pass; this runs from both OnDisable and OnDestroy.
        listener.Stop();
        raiseLayestaSocket.Close();

        working = false;
    }

    public void RaiseLayestaThread()
    {
        while (working)
        {
            try
            {
                // Each announcement is the text Layesta followed by the device model in UTF-8,
                // sent to MulticastingPort; after a successful send the loop waits one second, and
                // a failed send is logged without stopping the loop.
                byte[] responseData = Encoding.UTF8.GetBytes("Layesta" + deviceName);
                raiseLayestaSocket.SendTo(responseData, new IPEndPoint(IPAddress.Parse(MulticastingAddress), MulticastingPort));

                Thread.Sleep(1000);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    /// <summary>
    /// Returns true only when fileName resolves to a path strictly below folder. Path.GetFullPath
    /// collapses .. segments, and basePath is made to end with a separator so a sibling such as
    /// Songs2 cannot match Songs. Example: folder /a/Songs with fileName ../x.lyt resolves to
    /// /a/x.lyt, which does not start with /a/Songs/ and is rejected; a name that resolves to the
    /// folder itself fails the length check. The comparison ignores case.
    /// </summary>
    private static bool IsInsideFolder(string folder, string fileName)
    {
        if (string.IsNullOrEmpty(fileName))
        {
            return false;
        }
        string basePath = Path.GetFullPath(folder + "/");
        if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !basePath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
        {
            basePath += Path.DirectorySeparatorChar;
        }
        string fullPath = Path.GetFullPath(folder + "/" + fileName);
        return fullPath.Length > basePath.Length && fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Handles one sender at a time. The wire format is an Int32 file length, a BinaryReader
    /// length-prefixed UTF-8 file name, a Single target timing, then fileLength raw bytes. Pending
    /// is polled every 100 ms so the loop can notice working turning false instead of blocking in
    /// AcceptTcpClient.
    /// </summary>
    public void ReceiveThread()
    {
        listener.Start();

        while (working)
        {
            TcpClient client = null;
            try
            {
                if (!listener.Pending())
                {
                    Thread.Sleep(100);
                    continue;
                }

                // Set before accepting so the panel stays up for the whole transfer; both the
                // success path and the catch clear it again.
                receiving = true;

                client = listener.AcceptTcpClient();
                NetworkStream stream = client.GetStream();
                // leaveOpen is true, so closing the reader leaves the network stream open for
                // reading the file body.
                BinaryReader reader = new BinaryReader(stream, Encoding.UTF8, true);
                int fileLength = reader.ReadInt32();
                string fileName = reader.ReadString();
                targetTiming = reader.ReadSingle();
                reader.Close();

                // Names that resolve outside the imported songs folder are refused before any body
                // data is read; the exception leads to the catch, which logs it and resets
                // progress.
                if (!IsInsideFolder(LayestaSystem.Instance.ImportedSongsFolderPath, fileName))
                {
                    client.Close();
                    throw new IOException("Invalid file name: " + fileName);
                }

                // The body is read in 32 KiB blocks and then one leftover read. Example:
                // fileLength 70000 gives blocks 2 (65536 bytes) and leftover 4464; progress
                // reports 0, then about 0.47 inside the loop, and 1 once the leftover is in.
                int blockLength = 1024 * 32;

                int blocks = fileLength / blockLength;
                int leftover = fileLength % blockLength;

                byte[] block = new byte[blockLength];

                List<byte> dataList = new List<byte>();

                for (int i = 0; i < blocks; i++)
                {
                    // Waits until a whole block is buffered on the socket before reading it into
                    // block.
                    while (client.Available < blockLength)
                    {

                    }
                    stream.Read(block, 0, blockLength);
                    dataList.AddRange(block);
                    progress = 1f * i * blockLength / fileLength;
                }

                while (client.Available < leftover) { }
                stream.Read(block, 0, leftover);
                // Only the first leftover bytes of the reused buffer are appended, since the rest
                // still holds data from the previous block.
                dataList.AddRange(block.Take(leftover));

                progress = 1f;

                // WriteAllBytes replaces any existing file with the same name.
                File.WriteAllBytes(LayestaSystem.Instance.ImportedSongsFolderPath + "/" + fileName, dataList.ToArray());

                string result = LayestaSystem.Instance.ImportedSongsFolderPath + "/" + fileName;
                // On the Windows player, forward slashes become backslashes before the path
                // reaches the loader.
                if (Application.platform == RuntimePlatform.WindowsPlayer)
                {
                    result = result.Replace("/", "\\");
                }

                // Publishing the path is the signal for Update to load the song on the main
                // thread.
                receivedFilePath = result;

                client.Close();
                receiving = false;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                client?.Close();

                progress = 0f;
                receiving = false;
            }
        }
    }
}
