/*
 * Sends a request packet over UDP to one controller and gathers its reply datagrams into a buffer
 * until the expected byte count is reached. The base class's ProcessRecvdData then accepts the
 * data. SendAndRecv ties the steps together: it locks the shared UdpClient so only one exchange
 * runs at a time, calls Send, sizes a receive buffer and calls GetReadData. The receive timeout,
 * taken from the base class's m_nReadTimeOut in the constructor, is what ends a wait that gets no
 * reply; the exchange then yields null.
 */
using RemotePLC.Models;
using RemotePLC.Utilities;
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;

namespace RemotePLC.FENVOTIXComm
{
	public class EtherFENVOTIX : FENVOTIXComm
	{		
		protected UdpClient m_UdpClient;
		protected ushort m_nPLCPort;
		protected ushort m_nToolPort;
		protected IPEndPoint m_epForSend;
		protected string m_ipAddress;
		protected string m_strIP = "";
		
		
		/// <summary>
		/// Any failure here, such as an unparsable address, is logged rather than thrown, which
		/// leaves later fields unset.
		/// </summary>
		public EtherFENVOTIX(string ipAddress, bool isEncFENVOTIX = true) : base(isEncFENVOTIX)
		{
			try
			{
				m_ipAddress = ipAddress;
				m_UdpClient = new();
				m_nPLCPort = 25425;
                m_nToolPort = 2770;
                IPAddress addr = IPAddress.Parse(m_ipAddress);
				
				m_epForSend = new(addr, m_nPLCPort);
				
				// When no datagram arrives within this time, Receive throws; GetReadData catches
				// that and reports failure.
				m_UdpClient.Client.ReceiveTimeout = (int)m_nReadTimeOut;
			}
			catch(Exception ex)
			{
				ErrorLogging.LogError("EtherFENVOTIX::EtherFENVOTIX failed. " + ex.Message, "");
			}
		}
		public void Dispose()
		{
			try
			{
				base.Dispose();
				m_UdpClient.Close();
				m_UdpClient = null!;
			}
			catch(Exception ex)
			{
				ErrorLogging.LogError("EtherFENVOTIX::Dispose failed. " + ex.Message, "");
			}
		}

		
		protected override async Task<Packet> SendAndRecv(Packet toSend, uint bytesToRecv)
		{
            // The method has no await, so it runs synchronously under this lock.
            lock (m_UdpClient)
			{
                if (toSend != null && toSend.IsValid)
                {
                    if (Send(ref toSend.data, toSend.length))
                    {
						// An expected length of uint.MaxValue means the length is unknown, so 1024
						// bytes are used; otherwise 100 bytes of slack are added, so 20 expected
						// gives 120. A reply larger than this makes BlockCopy throw, which reads
						// as failure.
						byte[] arrReceived = new byte[bytesToRecv == uint.MaxValue ? 1024 : bytesToRecv + 100];
						// bytesToRecv is passed by ref, so the returned Packet carries whatever
						// length ProcessRecvdData settled on.
						if (GetReadData(arrReceived, ref bytesToRecv))
							return new Packet(true, arrReceived, bytesToRecv);
                    }
                }
            }           
            return null!;
        }
		private bool Send(ref byte[] pData, uint nLength)
		{
			try
			{
				// A partial send counts as failure, and so does a length above int.MaxValue,
				// because Convert throws.
				long nSentBytes = m_UdpClient.Send(pData, System.Convert.ToInt32(nLength), m_epForSend);
				if(nLength != (uint)nSentBytes)
					return false;
			}
			catch(Exception ex)
			{
				ErrorLogging.LogError("EtherFENVOTIX::Send failed. " + ex.Message, "");
				return false;
			}
			return true;
		}
		/// <summary>
		/// Appends datagrams from the controller's address into pData until the expected count is
		/// reached, then lets ProcessRecvdData accept the data or restart from an empty buffer.
		/// </summary>
		private bool GetReadData(byte[] pData, ref uint pLength)
		{
			bool bReturn = true;

            try
			{
                IPEndPoint ep = new IPEndPoint(IPAddress.Parse(m_ipAddress), m_nPLCPort);
                uint nCurrReadBytes = 0;
                int noOfReads=0;

                while (true)
                {
                    byte[] arrReceived = m_UdpClient.Receive(ref ep);
                    if (arrReceived == null || arrReceived.Length == 0)
                        return false;
                    // Only the sender's address is compared, not its port; datagrams from other
                    // hosts are skipped without being copied.
                    if (!ep.Address.Equals(m_epForSend.Address))
                        continue;

                    System.Buffer.BlockCopy(arrReceived, 0, pData, System.Convert.ToInt32(nCurrReadBytes), arrReceived.Length);
                    nCurrReadBytes += (uint)arrReceived.Length;
                    arrReceived = null!;

                    // With an unknown length, every datagram goes to ProcessRecvdData; otherwise
                    // it waits until enough has arrived. For example, with 40 expected, datagrams
                    // of 24 and then 16 bytes give 24 (wait) and then 40 (process).
                    if (pLength == uint.MaxValue || pLength <= nCurrReadBytes)
                    {
                        // A zero result accepts the data; any other result discards what has
                        // gathered and starts again at offset 0. The loop ends only here, on an
                        // empty datagram, or by an exception.
                        if (0 == ProcessRecvdData(pData, (int)nCurrReadBytes, ref pLength))
                            break;
                        else
                        {
                            nCurrReadBytes = 0;
                            noOfReads = 0;
                        }
                    }
                    else
                    {
                        Task.Delay(30).Wait();
                        noOfReads++;
                    }
                }
            }
			catch(Exception ex)
			{
				ErrorLogging.LogError("EtherFENVOTIX::GetReadData failed. " + ex.Message, "");
				return false;
			}

			return bReturn;
		}
	}
}
