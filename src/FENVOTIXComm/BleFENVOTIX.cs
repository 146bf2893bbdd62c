using RemotePLC.Models;
using RemotePLC.Utilities;

namespace RemotePLC.FENVOTIXComm
{
	/// <summary>
	/// Sends and receives packets with the selected PLC over its BLE link: a request is one write
	/// to the characteristic, the reply its next notification.
	/// </summary>
	public class BleFENVOTIX : FENVOTIXComm
	{
		// Keeps one request and its reply together when several callers share the characteristic.
		private readonly SemaphoreSlim m_OneRequest = new(1, 1);

		public BleFENVOTIX(bool isEncFENVOTIX = true) : base(isEncFENVOTIX)
		{
		}

		protected override async Task<Packet> SendAndRecv(Packet toSend, uint bytesToRecv)
		{
			await m_OneRequest.WaitAsync();
			try
			{
				var adapter = ClickPLC.SelectedPLC.objBLESPPAdapter;
				if (toSend != null && toSend.IsValid && await adapter.WriteAsync(toSend.data.Take((int)toSend.length).ToArray()))
				{
					byte[] reply = await adapter.Read();
					if (reply != null && (bytesToRecv == uint.MaxValue || reply.Length >= bytesToRecv))
					{
						// Slack past the reply, as ProcessRecvdData's JSR strip copies 14 bytes too many.
						byte[] data = new byte[reply.Length + 14];
						Array.Copy(reply, data, reply.Length);
						uint length = bytesToRecv;
						if (ProcessRecvdData(data, reply.Length, ref length) == 0)
						{
							return new Packet(true, data, length);
						}
					}
				}
			}
			catch (Exception ex)
			{
				ErrorLogging.LogError("BleFENVOTIX::SendAndRecv failed. " + ex.Message, "");
			}
			finally
			{
				m_OneRequest.Release();
			}
			return null;
		}
	}
}
