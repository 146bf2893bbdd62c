/*
 * Finds controllers on the local network by broadcasting a browse packet on UDP port 25425 and
 * handing each reply to a caller-supplied parser. It can also make one unit blink, either by UDP
 * broadcast or over BLE. SendBrowseCommand opens the socket, sends the packet three times, takes a
 * multicast lock on Android and starts an asynchronous receive chain. Each OnBrowseResponse pushes
 * back the idle timer, passes the datagram to the parser on the main thread and re-arms the
 * receive. When the timer finally fires, StopReceiving clears it and CloseSocket closes the socket
 * and releases the lock, which ends the chain. The static builders share a 14-byte layout whose
 * CRC-16 covers bytes from offset 10 on, and ParseBroadcastResponse turns a 73-byte reply into a
 * ClickPLC.
 */
using Android.Net.Wifi;
using Microsoft.Maui.Devices;
using Plugin.BLE.Abstractions.Contracts;
using RemotePLC.Models;
using RemotePLC.Resources;
using RemotePLC.Utilities;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace RemotePLC.FENVOTIXComm
{
    internal class FENVOTIXBroadcast
    {
        /// <summary>
        /// Each send method replaces this socket; the Client property and CloseSocket always act on
        /// the latest one.
        /// </summary>
        private UdpClient client;
        public UdpClient Client
        {
            get { return client; }
        }

        /// <summary>
        /// EndReceive overwrites this with the address of each reply's sender.
        /// </summary>
        public IPEndPoint endPoint;
        private WifiManager.MulticastLock multicastLock;
        private BroadcastResponseParser _responseParser;

        public delegate void BroadcastResponseParser(byte[] received);
        private System.Threading.Timer timer;

        /// <summary>
        /// The finalizer closes the socket and releases the multicast lock if the browse left them
        /// open.
        /// </summary>
        ~FENVOTIXBroadcast()
        {
            CloseSocket();
        }
        /// <summary>
        /// Being async void, it returns to the caller at the first delay; the remaining sends and
        /// the listener setup run afterwards, and their errors are only logged.
        /// </summary>
        public async void SendBrowseCommand(BroadcastResponseParser responseparser)
        {
            try
            {
                // The socket binds the same local port it sends to. If a socket from an earlier
                // call is still open, binding fails, and the catch then closes that earlier
                // socket.
                client = new UdpClient(25425);

                Client.EnableBroadcast = true;
                endPoint = new IPEndPoint(IPAddress.Parse(AppSetting.BroadcastAddress), 25425);

                byte[] packet = GetBrowseCommand();

                //UdpClient objects are used to send UDP datagram packets. However UDP is a connectionless protocol, as a result the datagram packets can be lost, arrive out of sequence, or be duplicated.
                //Send the packet many times, so it is highly likely that PLC will receive it atleast once.
                int nMaxRetryCount = 3;
                int nCount = 0;
                bool bSent = false;
                while (true)
                {
                    // One full send out of the three is enough to start listening.
                    if (Client.Send(packet, packet.Length, endPoint) == packet.Length)
                        bSent = true;

                    nCount++;

                    // Three sends with 60 ms between them give two delays, about 120 ms in all.
                    if (nCount == nMaxRetryCount)
                        break;

                    await Task.Delay(60);
                }

                if (bSent)
                {
                    if (DeviceInfo.Current.Platform == DevicePlatform.Android)
                    {
                        var androidContext = Android.App.Application.Context;
                        var wifiManager = (WifiManager)androidContext.GetSystemService(Android.Content.Context.WifiService)!;
                        multicastLock = wifiManager.CreateMulticastLock("lock");
                        // The lock is reference-counted, so each Acquire needs its own Release;
                        // CloseSocket gives one.
                        multicastLock.SetReferenceCounted(true);
                        multicastLock.Acquire();
                    }

                    //Listen for responses continuously until the receive timeout passes without activity.
                    _responseParser = responseparser;
                    // The timer fires once BroadcastRecvTimeout passes with no reply, because each
                    // reply resets its due time.
                    timer = new(StopReceiving, null, Constant.BroadcastRecvTimeout, Constant.BroadcastRecvTimeout);
                    Client.BeginReceive(OnBrowseResponse, null!);
                }
            }
            catch (Exception ex)
            {
                CloseSocket();
                ErrorLogging.LogError("FENVOTIXBroadcast::SendBrowseCommand failed. " + ex.Message, "");
            }
        }
        /// <summary>
        /// Runs on a timer thread. Clearing the timer before closing the socket matters: when the
        /// close completes the pending receive, OnBrowseResponse sees a null timer and does not
        /// re-arm.
        /// </summary>
        private void StopReceiving(object? state)
        {
            try
            {
                if (timer != null)
                {
                    timer.Dispose();
                    timer = null!;
                }

                CloseSocket();
            }
            catch
            {

            }

        }
        public void OnBrowseResponse(IAsyncResult res)
        {
            try
            {
                // After StopReceiving the timer is null, so the chain ends; an EndReceive on a
                // closed socket throws, and the exception is swallowed.
                if (Client != null && timer != null)
                {
                    timer.Change(Constant.BroadcastRecvTimeout, Constant.BroadcastRecvTimeout);

                    byte[] bytes = Client.EndReceive(res, ref endPoint);
                    // The parser fills the page's list, so it runs on the main thread.
                    MainThread.BeginInvokeOnMainThread(() => _responseParser.Invoke(bytes));

                    Client.BeginReceive(OnBrowseResponse, null!);
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Sends a single unconfirmed datagram and closes at once; nothing listens for a reply.
        /// </summary>
        public void SendBlinkCommand(string ipAddress, string MAC)
        {
            try
            {
                client = new UdpClient(25425);

                Client.EnableBroadcast = true;
                endPoint = new IPEndPoint(IPAddress.Parse(AppSetting.BroadcastAddress), 25425);

                byte[] packet = GetBlinkCommand(ipAddress, MAC);

                Client.Send(packet, packet.Length, endPoint);
                client.Close();
            }
            catch (Exception ex)
            {
                CloseSocket();
                ErrorLogging.LogError("FENVOTIXBroadcast::SendBlinkCommand failed. " + ex.Message, "");
            }
        }

        /// <summary>
        /// Static, so it stops overlapping BLE blinks across every instance.
        /// </summary>
        private static bool bIsBlinking = false;
        public async Task SendBlinkCommandBLE(IDevice bleDevice)
        {
            try
            {
                if (bIsBlinking)
                    return;

                bIsBlinking = true;
                HelperFunc.ShowToast(AppResource.MessageID_50);

                //6 bytes, space for MAC (can be any)
                byte[] packet = GetBlinkCommand("0.0.0.0", "52:45:4D:69:4F:53");

                await ClickPLC.browseBleAdapter.ConnectAsync(bleDevice);
                await ClickPLC.browseBleAdapter.WriteAsync(packet);
                await ClickPLC.browseBleAdapter.DisconnectAsync(bleDevice);

                // The flag clears before the 2-second wait, so the wait only delays this task's
                // completion and does not block another blink.
                bIsBlinking = false;

                await Task.Delay(2000);
            }
            catch (Exception ex)
            {
                bIsBlinking = false;
                ErrorLogging.LogError("FENVOTIXBroadcast::SendBlinkCommandBLE failed. " + ex.Message, "");
            }
        }

        public void CloseSocket()
        {
            try
            {
                if (Client != null)
                {
                    Client.Close();
                }
                // Listening has stopped, so the multicast lock the browse took goes too.
                multicastLock?.Release();
                // Clearing the field keeps a later call, such as the finalizer's, from releasing
                // the lock a second time.
                multicastLock = null;
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("FENVOTIXBroadcast::CloseSocket failed. " + ex.Message, "");
            }
        }

        /// <summary>
        /// When first is null, second itself is returned without copying. A null second throws, and
        /// the method returns null.
        /// </summary>
        public static byte[] Combine(byte[] first, byte[] second)
        {
            byte[] ret = null!;

            try
            {
                if (first == null)
                    return second;

                ret = new byte[first.Length + second.Length];

                Buffer.BlockCopy(first, 0, ret, 0, first.Length);
                Buffer.BlockCopy(second, 0, ret, first.Length, second.Length);
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("FENVOTIXBroadcast::Combine failed. " + ex.Message, "");
            }

            return ret;
        }
        /// <summary>
        /// A bitwise CRC-16 with polynomial 0x1021 and initial value 0, taking each byte from its
        /// most significant bit, with no final XOR. A null or empty input gives 0.
        /// </summary>
        public static ushort Crc16Calculate(byte[] pData)
        {
            ushort crc_ccitt = 0;

            try
            {
                if (pData == null || pData.Length == 0)
                    return 0;

                for (uint i = 0; i < pData.Length; ++i)
                {
                    crc_ccitt ^= (ushort)(pData[i] << 8);
                    for (int j = 0; j < 8; ++j)
                    {
                        if ((crc_ccitt & 0x8000) != 0)
                        {
                            crc_ccitt = (ushort)(crc_ccitt << 1);
                            crc_ccitt = (ushort)(crc_ccitt ^ 0x1021);
                        }
                        else
                        {
                            crc_ccitt = (ushort)(crc_ccitt << 1);
                        }

                        crc_ccitt = (ushort)(crc_ccitt & 0xFFFF);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("FENVOTIXBroadcast::Crc16Calculate failed. " + ex.Message, "");
            }

            return crc_ccitt;
        }
        /// <summary>
        /// Layout: "FENVOTIX", sequence, bytes 4-5, CRC in bytes 6-7 (low byte first), payload length 4
        /// in bytes 8-9, then the 4-byte payload.
        /// </summary>
        public static byte[] GetBrowseCommand()
        {
            // A 10-byte header plus a 4-byte payload. Bytes 6-7 stay zero while the CRC is taken
            // over bytes 10-13 only, so the header is not part of it.
            byte[] browsePacket = new byte[14];

            try
            {
                browsePacket[0] = Convert.ToByte('K');
                browsePacket[1] = Convert.ToByte('O');
                browsePacket[2] = Convert.ToByte('P');
                browsePacket[3] = 0; //Sequence
                browsePacket[4] = 0;
                browsePacket[5] = 0;
                browsePacket[8] = 4;
                browsePacket[9] = 0;
                browsePacket[10] = Convert.ToByte('E'); //Packet Declaration
                browsePacket[11] = 1;
                browsePacket[12] = Convert.ToByte('f'); //Desired Command
                browsePacket[13] = 128; //Desired Response

                ushort crc = Crc16Calculate(browsePacket.Skip(10).ToArray());
                // The CRC is stored low byte first.
                browsePacket[6] = (byte)(crc & 0xFF);
                browsePacket[7] = (byte)(crc >> 8);
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("FENVOTIXBroadcast::GetBrowseCommand failed. " + ex.Message, "");
            }

            return browsePacket;
        }
        public static byte[] GetBlinkCommand(string ipAddress, string MAC)
        {
            byte[] arrBlinkPacket = new byte[24];

            try
            {
                // After colons become hyphens, PhysicalAddress.Parse gets the hyphen form. If
                // either IP or MAC fails to parse, the exception comes before any byte is written,
                // so an all-zero 24-byte array is returned.
                MAC = MAC.Replace(":", "-");

                byte[] ipTarget = IPAddress.Parse(ipAddress).GetAddressBytes();
                byte[] MACTarget = PhysicalAddress.Parse(MAC).GetAddressBytes();

                //Packet Head
                arrBlinkPacket[0] = 0x4b; //K
                arrBlinkPacket[1] = 0x4f; //O
                arrBlinkPacket[2] = 0x50; //P
                arrBlinkPacket[3] = 0; //Seq
                arrBlinkPacket[4] = 0x01;
                arrBlinkPacket[5] = 0x00;
                // A 10-byte header plus a 14-byte payload gives the 24-byte packet. Bytes 4-5 hold
                // 1 here, where the browse packet holds 0.
                arrBlinkPacket[8] = 14;  // Header (4B) + IP (4B) + MAC (6B)
                arrBlinkPacket[9] = 0x00;
                arrBlinkPacket[10] = (byte)'E';
                arrBlinkPacket[11] = 0x01;
                arrBlinkPacket[12] = (byte)'f';
                arrBlinkPacket[13] = (byte)'C';

                //Target IP Address (4 bytes)
                Array.Copy(ipTarget, 0, arrBlinkPacket, 14, 4);

                //Target MAC Address (6 bytes)
                Array.Copy(MACTarget, 0, arrBlinkPacket, 18, 6);

                //CRC
                ushort crc = Crc16Calculate(arrBlinkPacket.Skip(10).ToArray());
                arrBlinkPacket[6] = (byte)(crc & 0xFF);
                // Dividing by 0x100 gives the same high byte as shifting right by 8.
                arrBlinkPacket[7] = (byte)(crc / 0x100); 
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("FENVOTIXBroadcast::GetBlinkCommand failed. " + ex.Message, "");
            }

            return arrBlinkPacket;
        }

        /// <summary>
        /// Returns null for a reply of the wrong length. If a field fails part way, the partly
        /// filled object is still returned.
        /// </summary>
        public static ClickPLC ParseBroadcastResponse(byte[] data)
        {
            ClickPLC plc = new ClickPLC();

            try
            {
                // Only a reply of exactly 73 bytes is accepted; the last field read is byte 72.
                if (data == null || data.Length != 73)
                    return null!;

                plc.Result = data[14];

                // BitConverter reads in the platform's byte order, and so does the read at byte
                // 70.
                plc.DeviceNo = BitConverter.ToUInt16(data, 15);

                plc.IsDHCP = Convert.ToBoolean(data[17]);

                // The four bytes are taken in the order received, which is network order for an
                // IPv4 address.
                IPAddress address = new IPAddress(data.Skip(18).Take(4).ToArray());
                plc.IPAddress = address.ToString();

                address = new IPAddress(data.Skip(22).Take(4).ToArray());
                plc.SubnetMask = address.ToString();

                address = new IPAddress(data.Skip(26).Take(4).ToArray());
                plc.DefaultGateway = address.ToString();

                byte[] reversed = data.Skip(30).Take(6).ToArray();
                // The six bytes keep their received order and become hyphen-separated hex, as in
                // 00-1A-2B-3C-4D-5E.
                plc.MAC = string.Join("-", reversed.Select(x => x.ToString("X2")));

                // The name comes from a fixed 30-byte ASCII field. Outer NULs are trimmed, then
                // the text is cut at any remaining NUL; an empty name falls back to the IP
                // address.
                string name = System.Text.Encoding.ASCII.GetString(data.Skip(36).Take(30).ToArray()).Trim('\0');
                if (name.IndexOf('\0') != -1)
                {
                    name = name.Substring(0, name.IndexOf('\0'));
                }

                plc.Name = name == "" ? plc.IPAddress : name;

                // Bytes 66 and 69 are cast to their enums without checking that the value is
                // defined.
                plc.CPUID = (ModuleID)data[66];

                plc.FWVerMajor = data[67];

                plc.FWVerMinor = data[68];

                plc.PLCMode = (PLCMode)data[69];

                plc.CPUStatus = BitConverter.ToUInt16(data, 70);

                plc.PasswordLock = Convert.ToBoolean(data[72]);
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("FENVOTIXBroadcast::ParseBroadcastResponse failed. " + ex.Message, "");
            }

            return plc;
        }
    }
}
