/*
 * Finds gRPC servers on the local network by sending a fixed UDP probe to local IPv4 addresses and
 * reading a two-field reply. StartDetection stops any earlier scan, resets the seen-address set
 * and starts a background task that repeats the sweep until StopDetection runs or a newer start
 * replaces it. Probes run in parallel and share that set, so each reply's second field raises
 * OnServerDetected once per scan.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Communication.Grpc.Tools;

namespace GalvoTro.Communication.Grpc.Client;

public class Broadcaster : IBroadcaster
{
    private readonly object _lock = new();
    
    private BlockingCollection<string> _detectedAddresses;
    private int _port;
    private bool _scanning;
    /// <summary>
    /// Bumped on every start; an older task compares its captured copy and exits, even if a newer
    /// start has set _scanning back to true.
    /// </summary>
    private int _generation;
    public void StartDetection(int port)
    {
        lock (_lock)
        {
            // Monitor locks are re-entrant, so calling StopDetection while holding _lock does not
            // deadlock.
            StopDetection();

            _port = port;
            _detectedAddresses = new BlockingCollection<string>();
            _scanning = true;
            var generation = ++_generation;

            Task.Run(() =>
            {
                while (_scanning && generation == Volatile.Read(ref _generation))
                    DetectionLoop();
            });
        }
    }

    public void StopDetection()
    {
        lock (_lock)
        {
            _scanning = false;
            _detectedAddresses?.Dispose();
        }
    }

    public void Dispose()
    {
        lock (_lock)
        {
            StopDetection();
        }
    }

    public event Action<ServerInfo> OnServerDetected;

    private void DetectionLoop()
    {
        // Set up parallel options, adjust MaxDegreeOfParallelism as needed
        var parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = 100 };

        var addressBytes = NetworkHelper.GetLocalIpAddress().GetAddressBytes();
        var firstFour = new[] { addressBytes[0], addressBytes[1] };
        var firstThree = new[] { addressBytes[0], addressBytes[1], addressBytes[2] };
        Parallel.ForEach(GetIpAddressRange(firstThree), parallelOptions, TestIpAddress);
        Parallel.ForEach(GetIpAddressRange(firstFour), parallelOptions, TestIpAddress);
    }

    private void TestIpAddress(IPAddress ipAddress, ParallelLoopState parallelLoopState)
    {
        var receiveBuffer = new byte[100];
        var endPoint = new IPEndPoint(ipAddress, _port);

        using var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

        if (!_scanning)
            parallelLoopState.Break();

        // A 5 ms timeout makes a silent host throw, and the empty catch below ends that probe
        // quietly.
        socket.ReceiveTimeout = 5;
        socket.SendTo(Encoding.ASCII.GetBytes("INSTRUM_GRPC"), endPoint);

        try
        {
            var receivedByteCount = socket.Receive(receiveBuffer);
            if (receivedByteCount == 0)
                return;

            // The 100-byte buffer is decoded whole, so the unused zero bytes are stripped before
            // splitting.
            var receivedText = Encoding.ASCII.GetString(receiveBuffer).Replace("\0", string.Empty).Trim();
            var splittedData = receivedText.Split(new[] { "#$%&" }, StringSplitOptions.None);
            if (splittedData.Length != 2)
                return;

            if (_detectedAddresses.Contains(splittedData[1]))
                return;

            _detectedAddresses.Add(splittedData[1]);
            OnServerDetected?.Invoke(new ServerInfo(splittedData[0], splittedData[1]));
        }
        catch
        {
        }
    }

    private List<IPAddress> GetIpAddressRange(byte[] prefix)
    {
        var result = new List<IPAddress>();
        byte begin;
        byte end;
        var prefixLen = prefix.Length;
        switch (prefixLen)
        {
            case 2:
                begin = 1;
                end = 254;
                break;
            case 3:
                // A three-byte prefix fixes the third octet, so the outer loop runs once.
                begin = prefix[2];
                end = begin;
                break;
            default:
                throw new ArgumentException("Invalid prefix");
        }

        // Host bytes run from 1 to 254, so .0 and .255 are never probed.
        for (int i = begin; i <= end; i++)
        for (byte j = 1; j <= 254; j++)
            result.Add(new IPAddress(new[] { prefix[0], prefix[1], (byte)i, j }));

        return result;
    }
}
