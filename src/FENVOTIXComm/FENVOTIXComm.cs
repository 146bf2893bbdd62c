/*
 * Talks to a PLC over a framed request/response protocol whose transport a derived class supplies
 * through SendAndRecv. Commands are staged with setFunc, setParam and setData and laid out by
 * makeSendData. prepareSend then adds a type byte, a tagged header with sequence number, CRC-16
 * and length, optional encryption with the session key, and an outer header. StartSession first
 * reads status in plain form, then requests a session, generates RSA keys and runs ExchangeKeys to
 * obtain the 16-byte common key; Login follows. ProcessRecvdData reverses the framing on replies
 * and caches status fields, and the higher-level reads, writes and keep-alive loop build on all of
 * this.
 */
using System.Net.Sockets;
using System.Text;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using RemotePLC.Messages;
using RemotePLC.Models;
using RemotePLC.Resources;
using RemotePLC.Utilities;
using static RemotePLC.Utilities.HelperFunc;

namespace RemotePLC.FENVOTIXComm
{
    public abstract class FENVOTIXComm : IDisposable
    {
        static readonly byte[] pszFixedUserName =
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };

        static readonly byte[] pszFixedPassword =
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };

        /// <summary>
        /// Outcomes of session setup and login. StartSession returns StartSession_OK,
        /// StartSession_NG or StartSession_OverSessionNumber, and the ping loop compares the result
        /// of CreateSessionAndLogin against Login_OK.
        /// </summary>
        public enum ECommResults
        {
            StartSession_OK = 0,
            StartSession_NG = 1,
            StartSession_OverSessionNumber = 2,
            Login_NG = 3,
            Login_OK = 4
        };

        /// <summary>
        /// Set to true only at the end of a fully successful encrypted StartSession;
        /// InitEncryptionModels and the ping loop's long-sleep branch set it back to false. Read,
        /// Read2 and Write return their empty or failure value while it is false. StartSession
        /// returns StartSession_OK without setting it when CanEncrypted reports false.
        /// </summary>
        public bool IsSessionActive { get; protected set; }

        /// <summary>
        /// Every retry loop here is written as while (retry-- &gt; 0), so a value of 6 means at
        /// most six attempts; Login with NoRetries uses 1 instead.
        /// </summary>
        public static int RetryCount
        {
            get
            {
                return 6;
            }
        }

        /// <summary>
        /// Milliseconds passed to Task.Delay after each failed attempt in the retry loops. It is a
        /// public static field, so a change applies to every instance at once. SendSessionRequest
        /// and ExchangeKeys retry without this pause.
        /// </summary>
        public static int DelayBeforeRetry = 10;
        /// <summary>
        /// Whether encrypted framing is wanted at all. EndSession and ReadSystemStatus(bool) return
        /// true at once when it is false. ReadSystemStatus(false) clears it for the length of one
        /// plain status request, and ProcessRecvdData only tries decryption while it is set.
        /// </summary>
        protected bool m_isEnc;
        /// <summary>
        /// RSA key parts stored by StartSession from RSA.RSA_get_Key. ExchangeKeys sends the low
        /// byte of E and the four bytes of N to the PLC, then uses the private key with N to
        /// recover the common key from the reply.
        /// </summary>
        protected uint m_publicKeyE;
        protected uint m_publicKeyN;
        protected uint m_privateKey;
        /// <summary>
        /// Session number taken from byte 16 of the session-request reply. Admin frames and
        /// encrypted command frames put it at offset 11, right after the type byte.
        /// </summary>
        protected byte m_nSessionID;
        /// <summary>
        /// Status fields cached by ProcessRecvdData whenever a reply carries function 0x65 with
        /// subfunction 0. CanEncrypted reads type, mode and firmware version, and isRunMode reads
        /// the mode, so a status read must fill them before either means anything.
        /// InitEncryptionModels zeroes them.
        /// </summary>
        protected byte m_nPLCType;
        protected byte m_nPLCMode;
        protected byte m_nBootProgVer;
        protected byte m_nFROMTypeNo;

        /// <summary>
        /// Binary firmware version, formed by ProcessRecvdData as (low nibble of byte 19) * 256 +
        /// byte 20. For example nibble 3 and byte 0x05 give 0x0305 = 773, which passes the 768
        /// threshold in CanEncrypted.
        /// </summary>
        protected ushort m_nFirmwareVersion;
        protected ushort m_nFirmwareBuildVersion;
        /// <summary>
        /// Four bytes at offset 47 of a status reply, read by BitConverter in host byte order. The
        /// ping loop compares it with AppSetting.CheckSum to notice that the project in the PLC has
        /// changed.
        /// </summary>
        protected uint m_PrjFile4Checksum;
        /// <summary>
        /// Byte count and raw copy of the last valid reply to ReadSystemStatus(bool); both are
        /// reset before each such request.
        /// </summary>
        protected uint m_nReadStatusBufSize;
        /// <summary>
        /// 16-byte symmetric key filled by ExchangeKeys. RSA.EncData is called with it both to
        /// encrypt outgoing frames and to turn incoming encrypted frames back into plain form.
        /// </summary>
        protected byte[] m_commonKey = new byte[16];
        protected byte[] m_readStatusBuf = new byte[1024];
        /// <summary>
        /// True only while ExchangeKeys waits for its reply. That exchange is encrypted with
        /// Globals.PublicKeyZero rather than m_commonKey, so ProcessRecvdData skips both its
        /// decryption and its CRC check while this is set.
        /// </summary>
        protected bool m_isZeroKeyData;

        /// <summary>
        /// Written into byte 12 of every outer header by SetJSR. ExchangeKeys is the only place
        /// that assigns it, so every later outer frame carries the value set there.
        /// </summary>
        protected byte m_FunctionCode;
        /// <summary>
        /// PLC number from byte 17 of the session-request reply, written into byte 11 of every
        /// outer header by SetJSR.
        /// </summary>
        protected byte m_RemotePlcId;
        protected uint m_nReadTimeOut;
        protected uint m_nWriteTimeOut;

        /// <summary>
        /// Payload staging buffer: setData copies into it and makeSendData copies out of it. It
        /// holds 1024 bytes, so setData with more than that fails inside its try block.
        /// </summary>
        protected byte[] m_nData = new byte[1024];

        /// <summary>
        /// Sequence number stamped into bytes 4 and 5 of each frame. Every frame builder increments
        /// it first and wraps 255 back to 1, so after the first frame it is never 0. StartSession
        /// sets it to 0 before ExchangeKeys, whose frame then carries 1. ProcessRecvdData compares
        /// reply byte 4 against it in WiFi mode.
        /// </summary>
        protected int m_nSeqNo;

        protected bool m_bWriteErr;

        /// <summary>
        /// Function code written to byte 1 by makeSendData; it also selects the byte layout in
        /// makeSendData's switch.
        /// </summary>
        protected byte m_nFunc;

        /// <summary>
        /// Station address written to byte 0 by makeSendData; the constructor sets it to 1.
        /// </summary>
        protected byte m_nStationAdd;

        /// <summary>
        /// Number of valid bytes in m_nData. The parameterless prepareSend sets it back to 0 after
        /// every frame, so each command that needs a payload must call setData again before
        /// prepareSend.
        /// </summary>
        protected uint m_nDataSize;

        /// <summary>
        /// Parameter bytes 1 to 10 for makeSendData. setFunc clears all ten, so a parameter left
        /// from the previous command never reaches the next one. makeSendData treats all-zero
        /// relevant parameters as the signal to send m_nData as a raw payload instead.
        /// </summary>
        protected byte m_nParamData1;

        protected byte m_nParamData2;

        protected byte m_nParamData3;

        protected byte m_nParamData4;

        protected byte m_nParamData5;

        protected byte m_nParamData6;

        protected byte m_nParamData7;

        protected byte m_nParamData8;

        protected byte m_nParamData9;

        protected byte m_nParamData10;

        /// <summary>
        /// Choice made in the disconnect dialog, shared between the UI and PLCPingStartThread
        /// through a static field. -1 means no choice yet. The ping loop polls for 0, which
        /// reconnects, or 1, which goes back to the WiFi page, and resets it to -1 after acting.
        /// The constructor resets it to -1 for all instances.
        /// </summary>
        public static int nDisconnectDlgSelValue = 0;

        /// <summary>
        /// Set only around the SendAndRecv calls in Read and Read2, so ProcessRecvdData checks the
        /// reply's sequence byte only for those reads.
        /// </summary>
        private bool bValidateSeqNo;

        /// <summary>
        /// Sets timeouts, station 1 and sequence 0, records whether encryption is wanted, then
        /// clears all session state through InitEncryptionModels. Any exception is logged and not
        /// rethrown, so construction always completes.
        /// </summary>
        public FENVOTIXComm(bool isEncFENVOTIX = true)
        {
            try
            {
                m_nReadTimeOut = 1000;
                m_nStationAdd = 1;
                m_nDataSize = 0;
                m_nSeqNo = 0;
                m_isEnc = isEncFENVOTIX;
                nDisconnectDlgSelValue = -1;
                InitEncryptionModels();
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("FENVOTIXComm::FENVOTIXComm failed. " + ex.Message, "");
            }
        }

        /// <summary>
        /// Transport hook that derived classes override to send a packet and return the reply.
        /// bytesToRecv is the expected reply length; callers pass UInt32.MaxValue when it is
        /// unknown, the value ProcessRecvdData treats as accepting any length. This base version
        /// returns null, which every caller counts as a failed attempt.
        /// </summary>
        protected virtual System.Threading.Tasks.Task<Packet> SendAndRecv(Packet toSend, uint bytesToRecv)
        {
            return null;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Opens a session in strict order. A plain status read first fills the fields CanEncrypted
        /// depends on, and a PLC that cannot encrypt gets StartSession_OK with no session.
        /// Otherwise a session request, RSA key generation, a sequence reset and the key exchange
        /// follow, and only then is IsSessionActive set. Any failing step returns StartSession_NG,
        /// except that StartSession_OverSessionNumber from the session request is passed through.
        /// </summary>
        public async System.Threading.Tasks.Task<ECommResults> StartSession()
        {
            try
            {
                // false selects the plain form: the request goes out unencrypted and
                // IsSessionActive is not required.
                bool bRet = await ReadSystemStatus(false);
                if (!bRet)
                {
                    return ECommResults.StartSession_NG;
                }
                if (!CanEncrypted())
                {
                    return ECommResults.StartSession_OK;
                }
                ECommResults result = await SendSessionRequest();
                if (result != ECommResults.StartSession_OK)
                {
                    return result;
                }
                (bool bKeyMade, uint publicKeyN, uint publicKeyE, uint privateKey) = RSA.RSA_get_Key();

                m_publicKeyN = publicKeyN;
                m_publicKeyE = publicKeyE;
                m_privateKey = privateKey;
                if (!bKeyMade)
                {
                    return ECommResults.StartSession_NG;
                }

                // Restarts numbering so the key-exchange frame carries sequence 1.
                m_nSeqNo = 0;
                bool bSuccess = await ExchangeKeys();
                if (!bSuccess)
                {
                    return ECommResults.StartSession_NG;
                }
                IsSessionActive = true;
                return ECommResults.StartSession_OK;
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("FENVOTIXComm::StartSession failed. " + ex.Message, "");
                return ECommResults.StartSession_NG;
            }
        }
        /// <summary>
        /// Copies the first nSize bytes of pData into m_nData and records the count for
        /// makeSendData. If nSize exceeds pData or the 1024-byte buffer, the copy stops part way,
        /// the exception is dropped without logging and m_nDataSize keeps its previous value.
        /// </summary>
        public virtual void setData(byte[] pData, uint nSize)
        {
            try
            {
                for (uint i = 0; i < nSize; i++)
                {
                    m_nData[i] = pData[i];
                }

                m_nDataSize = nSize;
            }
            catch (System.Exception ex)
            {
            }
        }

        /// <summary>
        /// Selects the function for the next frame and clears all ten parameter bytes. Call it
        /// before setParam, which it would otherwise undo.
        /// </summary>
        public void setFunc(byte nFunc)
        {
            m_nFunc = nFunc;
            m_nParamData1 = 0;
            m_nParamData2 = 0;
            m_nParamData3 = 0;
            m_nParamData4 = 0;
            m_nParamData5 = 0;
            m_nParamData6 = 0;
            m_nParamData7 = 0;
            m_nParamData8 = 0;
            m_nParamData9 = 0;
            m_nParamData10 = 0;
        }
        /// <summary>
        /// Stores the parameter bytes for the next frame. Each function in makeSendData uses only
        /// its own leading parameters, so unused trailing ones may stay 0.
        /// </summary>
        public void setParam(byte nParam1 = 0, byte nParam2 = 0, byte nParam3 = 0, byte nParam4 = 0, byte nParam5 = 0, byte nParam6 = 0, byte nParam7 = 0, byte nParam8 = 0, byte nParam9 = 0, byte nParam10 = 0)
        {
            m_nParamData1 = nParam1;
            m_nParamData2 = nParam2;
            m_nParamData3 = nParam3;
            m_nParamData4 = nParam4;
            m_nParamData5 = nParam5;
            m_nParamData6 = nParam6;
            m_nParamData7 = nParam7;
            m_nParamData8 = nParam8;
            m_nParamData9 = nParam9;
            m_nParamData10 = nParam10;
        }
        /// <summary>
        /// Writes station address and function code into pData, then either parameters or m_nData,
        /// and returns the byte count written. nLength is the payload size (m_nDataSize). For most
        /// functions, all relevant parameters being zero with a nonzero payload means the payload
        /// is copied raw after the two-byte prefix; otherwise the parameters go first. Null or
        /// empty pData returns 0 with nothing written.
        /// </summary>
        protected int makeSendData(byte[] pData, uint nLength)
        {
            if (pData == null || pData.Length == 0)
            {
                return 0;
            }

            uint nL = nLength;
            pData[0] = m_nStationAdd;
            pData[1] = m_nFunc;
            switch (m_nFunc)
            {
                case 1:
                case 2:
                case 3:
                case 4:
                case 6:
                case 8:
                case 65:
                case 66:
                case 67:
                case 68:
                case 124:
                case 126:
                    // Functions 124 and 126 never take the raw path here. Example: Read with
                    // address 0x0010 and 2 registers sets params 0x00, 0x10, 0x00, 0x02 and no
                    // payload. The frame is station, 3, 0x00, 0x10, 0x00, 0x02, and the return is
                    // 0 + 6 = 6.
                    if (m_nParamData1 == 0 && m_nParamData2 == 0 && m_nParamData3 == 0 && m_nParamData4 == 0 && m_nFunc != 124 && m_nFunc != 126 && nLength != 0)
                    {
                        for (uint j = 0; j < nLength; j++)
                        {
                            pData[2 + j] = m_nData[j];
                        }

                        nL += 2;
                        break;
                    }

                    pData[2] = m_nParamData1;
                    pData[3] = m_nParamData2;
                    pData[4] = m_nParamData3;
                    pData[5] = m_nParamData4;
                    nL += 6;
                    break;
                // Function 5 uses three parameters and always writes 0 as its fourth byte.
                case 5:
                    if (m_nParamData1 == 0 && m_nParamData2 == 0 && m_nParamData3 == 0 && nLength != 0)
                    {
                        for (uint j = 0; j < nLength; j++)
                        {
                            pData[2 + j] = m_nData[j];
                        }

                        nL += 2;
                        break;
                    }

                    pData[2] = m_nParamData1;
                    pData[3] = m_nParamData2;
                    pData[4] = m_nParamData3;
                    pData[5] = 0;
                    nL += 6;
                    break;
                // Only station and function are written; the returned length is nLength + 2.
                case 7:
                case 17:
                    nL += 2;
                    break;
                // Write-type functions put five parameter bytes, then the payload from offset 7; a
                // 4-byte payload returns 4 + 7 = 11. ClearErrorHistory uses 0x47 with all
                // parameters cleared, so it takes the raw path: 24 payload bytes after the prefix,
                // length 26.
                case 15:
                case 16:
                case 69:
                case 70:
                case 71:
                case 72:
                case 125:
                    if (m_nParamData1 == 0 && m_nParamData2 == 0 && m_nParamData3 == 0 && m_nParamData4 == 0 && m_nParamData5 == 0 && nLength != 0)
                    {
                        for (uint j = 0; j < nLength; j++)
                        {
                            pData[2 + j] = m_nData[j];
                        }

                        nL += 2;
                    }
                    else
                    {
                        pData[2] = m_nParamData1;
                        pData[3] = m_nParamData2;
                        pData[4] = m_nParamData3;
                        pData[5] = m_nParamData4;
                        pData[6] = m_nParamData5;
                        nL += 7;
                        for (uint j = 0; j < nLength; j++)
                        {
                            pData[7 + j] = m_nData[j];
                        }
                    }

                    break;
                // Function 23 takes nine parameter bytes and puts the payload from offset 11.
                case 23:
                    if (m_nParamData1 == 0 && m_nParamData2 == 0 && m_nParamData3 == 0 && m_nParamData4 == 0 && m_nParamData5 == 0 && m_nParamData6 == 0 && m_nParamData7 == 0 && m_nParamData8 == 0 && m_nParamData9 == 0 && nLength != 0)
                    {
                        for (uint j = 0; j < nLength; j++)
                        {
                            pData[2 + j] = m_nData[j];
                        }

                        nL += 2;
                    }
                    else
                    {
                        pData[2] = m_nParamData1;
                        pData[3] = m_nParamData2;
                        pData[4] = m_nParamData3;
                        pData[5] = m_nParamData4;
                        pData[6] = m_nParamData5;
                        pData[7] = m_nParamData6;
                        pData[8] = m_nParamData7;
                        pData[9] = m_nParamData8;
                        pData[10] = m_nParamData9;
                        nL += 11;
                        for (uint j = 0; j < nLength; j++)
                        {
                            pData[11 + j] = m_nData[j];
                        }
                    }

                    break;
                // Function 0x64 takes two parameter bytes and puts the payload from offset 4.
                case 0x64:
                    if (m_nParamData1 == 0 && m_nParamData2 == 0 && nLength != 0)
                    {
                        for (uint j = 0; j < nLength; j++)
                        {
                            pData[2 + j] = m_nData[j];
                        }

                        nL += 2;
                    }
                    else
                    {
                        pData[2] = m_nParamData1;
                        pData[3] = m_nParamData2;
                        nL += 4;
                        for (uint j = 0; j < nLength; j++)
                        {
                            pData[4 + j] = m_nData[j];
                        }
                    }

                    break;
                // Function 0x65 ignores parameters and always sends the raw payload after the
                // prefix. ReadSystemStatus() stages the two bytes 0, 0, giving station, 0x65, 0, 0
                // and a length of 4.
                case 0x65:
                    nL += 2;
                    for (uint j = 0; j < nLength; j++)
                    {
                        pData[2 + j] = m_nData[j];
                    }

                    break;
                // Function 0 copies the payload from offset 0, overwriting the station and
                // function bytes just written, and returns nLength with no prefix counted.
                case 0:
                    for (uint j = 0; j < nLength; j++)
                    {
                        pData[j] = m_nData[j];
                    }

                    break;
                // Any other function gets the prefix plus the raw payload.
                default:
                    nL += 2;
                    for (uint j = 0; j < nLength; j++)
                    {
                        pData[2 + j] = m_nData[j];
                    }

                    break;
            }

            return (int)nL;
        }
        /// <summary>
        /// Drops the session and every cached status field, giving the same state as a new object;
        /// m_nSeqNo and m_isEnc are not touched. The key and status buffers are replaced by new
        /// arrays rather than cleared in place.
        /// </summary>
        public void InitEncryptionModels()
        {
            try
            {
                IsSessionActive = false;

                m_publicKeyE = 0;
                m_publicKeyN = 0;
                m_privateKey = 0;
                m_nSessionID = 0;
                m_commonKey = new byte[16];
                m_nPLCType = 0;
                m_nPLCMode = 0;
                m_nBootProgVer = 0;
                m_nFROMTypeNo = 0;
                m_nFirmwareVersion = 0;
                m_nFirmwareBuildVersion = 0;
                m_PrjFile4Checksum = 0;
                m_isZeroKeyData = false;
                m_nReadStatusBufSize = 0;
                m_readStatusBuf = new byte[1024];
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("FENVOTIXComm::InitEncryptionModels failed. " + ex.Message, "");
            }
        }

        /// <summary>
        /// CRC-16 over the first nNum bytes: polynomial 0x1021, initial value 0, most significant
        /// bit first, no final XOR. Returns 0 for nNum 0. If nNum runs past pData, the exception is
        /// logged and the CRC accumulated so far is returned. The three header builders use it to
        /// fill bytes 6 and 7, and ProcessRecvdData recomputes it to check replies.
        /// </summary>
        public ushort Crc16Calculate2(byte[] pData, uint nNum)
        {
            ushort wCrc16 = 0;
            try
            {
                if (nNum == 0)
                {
                    return 0;
                }

                wCrc16 = 0;
                for (uint i = 0; i < nNum; i++)
                {
                    // Each data byte is folded into the high byte and then shifted out one bit at
                    // a time.
                    wCrc16 = (ushort)(wCrc16 ^ (pData[i] << 8));

                    for (int j = 0; j < 8; j++)
                    {
                        if ((wCrc16 & 0x8000) != 0)
                        {
                            // Doubling is a left shift, and the ushort cast drops bit 16, so the
                            // mask below leaves the value as it is.
                            wCrc16 = (ushort)(wCrc16 * 2);
                            wCrc16 = (ushort)(wCrc16 ^ 0x1021);
                        }
                        else
                        {
                            wCrc16 = (ushort)(wCrc16 * 2);
                        }

                        wCrc16 = (ushort)(wCrc16 & 0xFFFF);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("FENVOTIXComm::Crc16Calculate2 failed. " + ex.Message, "");
            }

            return wCrc16;
        }
        /// <summary>
        /// Fills the 10-byte header in place in front of a body that must already sit at offset 10.
        /// The CRC covers nSize bytes from offset 10 and is computed before the header is written,
        /// so the header itself is excluded. Sequence, CRC and size are stored low byte first. The
        /// four tag bytes are the ones ProcessRecvdData requires at offsets 0 to 3 after
        /// decrypting. An nSize above 65535 makes Convert.ToUInt16 throw; the error is logged and
        /// the header is left unwritten.
        /// </summary>
        public void SetKOPR(byte[] pData, int nSize, ushort nSeq)
        {
            try
            {
                ushort wCrc = Crc16Calculate2(pData.Skip(10).ToArray(), Convert.ToUInt16(nSize));
                pData[0] = 0x4B;
                pData[1] = 0x4F;
                pData[2] = 0x50;
                pData[3] = 0x52;
                pData[4] = (byte)(nSeq & 0xFF);
                pData[5] = (byte)(nSeq / 256);
                pData[6] = (byte)(wCrc & 0xFF);
                pData[7] = (byte)(wCrc / 256);
                pData[8] = (byte)(nSize & 0xFF);
                pData[9] = (byte)(nSize / 256);
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("FENVOTIXComm::SetKOPR failed. " + ex.Message, "");
            }
        }

        /// <summary>
        /// Writes the same header as SetKOPR but with 0 as the fourth tag byte; prepareSend uses it
        /// for frames that will not be encrypted. ProcessRecvdData decrypts only when the first
        /// three bytes differ from the tag, so a plain frame starting with these three bytes passes
        /// through undecrypted.
        /// </summary>
        public void SetFENVOTIX(byte[] pData, int nSize, ushort nSeq)
        {
            try
            {
                ushort wCrc = Crc16Calculate2(pData.Skip(10).ToArray(), Convert.ToUInt16(nSize));
                pData[0] = 0x4B;
                pData[1] = 0x4F;
                pData[2] = 0x50;
                pData[3] = 0x00;
                pData[4] = (byte)(nSeq & 0xFF);
                pData[5] = (byte)(nSeq / 256);
                pData[6] = (byte)(wCrc & 0xFF);
                pData[7] = (byte)(wCrc / 256);
                pData[8] = (byte)(nSize & 0xFF);
                pData[9] = (byte)(nSize / 256);
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("FENVOTIXComm::SetFENVOTIX failed. " + ex.Message, "");
            }
        }

        /// <summary>
        /// Wraps the first nSize bytes of pData in the outer frame and writes the result back into
        /// pData. The 14-byte header holds a three-byte tag, sequence, CRC and length, then 0,
        /// m_RemotePlcId, m_FunctionCode and 0. The CRC and length cover those last four bytes plus
        /// the nSize wrapped bytes. Example: EndSession passes 14, giving a 28-byte frame with
        /// length field 18. pData must hold nSize + 15 bytes; otherwise Array.Clear throws, the
        /// error is logged and pData is left as it was.
        /// </summary>
        public void SetJSR(byte[] pData, int nSize, ushort nSeq)
        {
            try
            {
                // 14 header bytes plus the wrapped bytes; the working array gets one spare byte.
                int nFrameSize = nSize + 14;
                byte[] frame = new byte[nFrameSize + 1];
                Buffer.BlockCopy(pData, 0, frame, 14, nSize);
                frame[10] = 0;
                frame[11] = m_RemotePlcId;
                frame[12] = m_FunctionCode;
                frame[13] = 0;
                ushort wCrc = Crc16Calculate2(frame.Skip(10).ToArray(), Convert.ToUInt16(nSize + 4));
                frame[0] = 0x4A;
                frame[1] = 0x53;
                frame[2] = 0x52;
                frame[3] = 0x00;
                frame[4] = (byte)(nSeq & 0xFF);
                frame[5] = (byte)(nSeq / 256);
                frame[6] = (byte)(wCrc & 0xFF);
                frame[7] = (byte)(wCrc / 256);
                // Operator precedence makes this (nSize + 4) & 0xFF, the low byte of the covered
                // length.
                frame[8] = (byte)(nSize + 4 & 0xFF);
                frame[9] = (byte)((nSize + 4) / 256);
                Array.Clear(pData, 0, nFrameSize + 1);
                Buffer.BlockCopy(frame, 0, pData, 0, nFrameSize);
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("FENVOTIXComm::SetJSR failed. " + ex.Message, "");
            }
        }

        /// <summary>
        /// Looks for the outer tag written by SetJSR and, if present, moves the content 14 bytes to
        /// the left in place so the inner frame starts at offset 0. It copies nSize bytes from
        /// offset 14, so pData must be at least nSize + 14 long; otherwise the exception is logged
        /// and false is returned. Bytes past the moved region are left as they were.
        /// </summary>
        public bool CheckJSRPacket(byte[] pData, int nSize)
        {
            bool result = true;
            try
            {
                if (pData[0] == 0x4A && pData[1] == 0x53 && pData[2] == 0x52)
                {
                    Array.Copy(pData, 14, pData, 0, nSize);
                }
                else
                {
                    result = false;
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("FENVOTIXComm::CheckJSRPacket failed. " + ex.Message, "");
                result = false;
            }

            return result;
        }
        /// <summary>
        /// Decides from cached status whether this PLC supports encryption. It returns false for
        /// firmware below 768, PLC types 0xE1 to 0xF4 and mode 125, and true otherwise. Before any
        /// status reply has been cached the version is 0, so the answer is false. Example: version
        /// 773, type 0x10 and mode 2 give true. ReadPLCInformation treats the same type range
        /// specially.
        /// </summary>
        public bool CanEncrypted()
        {
            try
            {
                if (m_nFirmwareVersion < 768)
                {
                    return false;
                }
                if (0xE1 <= m_nPLCType && m_nPLCType <= 0xF4)
                {
                    return false;
                }

                if (m_nPLCMode == 125)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("FENVOTIXComm::CanEncrypted failed. " + ex.Message, "");
                return false;
            }

            return true;
        }
        /// <summary>
        /// Decides per command whether it should be encrypted. prepareSend passes the function byte
        /// and the next byte as characters, so function 0x65 arrives as 'e', 0x66 as 'f' and 0x67
        /// as 'g'. For 'M', 'e' is encrypted only for the listed subfunctions, 'f' only for 16, 'g'
        /// only for 47, and any other function always. Example: Read's function 3 is none of these
        /// letters, so it is encrypted, and ReadSystemStatus() sends 0x65 with subfunction 0, which
        /// is in the list.
        /// </summary>
        public bool CanEncryptedCommand(char nEorM, char nFunc, char nSubFunc)
        {
            try
            {
                if (nEorM == 'E')
                {
                    if (nFunc == 'g')
                    {
                        return true;
                    }
                }
                else if (nEorM == 'M')
                {
                    if (nFunc == 'e')
                    {
                        switch (Convert.ToInt32(nSubFunc))
                        {
                            case 0:
                            case 3:
                            case 4:
                            case 5:
                            case 16:
                            case 17:
                            case 18:
                            case 20:
                            case 21:
                            case 22:
                            case 24:
                            case 25:
                            case 26:
                            case 27:
                            case 47:
                            case 50:
                            case 51:
                            case 52:
                            case 53:
                            case 55:
                            case 56:
                                return true;
                            default:
                                return false;
                        }
                    }

                    if (nFunc == 'f')
                    {
                        if (Convert.ToInt32(nSubFunc) == 16)
                        {
                            return true;
                        }

                        return false;
                    }

                    if (nFunc == 'g')
                    {
                        if (Convert.ToInt32(nSubFunc) == 47)
                        {
                            return true;
                        }

                        return false;
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("FENVOTIXComm::CanEncryptedCommand failed. " + ex.Message, "");
                return false;
            }

            return false;
        }

        /// <summary>
        /// Ends an encrypted session. Returns true at once when encryption is off and false when no
        /// session is active. It stops the ping, sends the end command, then resets all session
        /// state through InitEncryptionModels whether or not the PLC answered; the result is
        /// whether a valid reply arrived.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> EndSession()
        {
            try
            {
                if (!m_isEnc)
                {
                    return true;
                }
                if (!IsSessionActive)
                {
                    return false;
                }
                ClickPLC.SelectedPLC.EndPing();
                byte[] datatosend_Admin = new byte[32];
                byte[] byReceived_Admin = new byte[256];
                // Admin body at offsets 10 to 13: type byte 0x45, the 'E' that ExchangeKeys
                // writes, then the session number, then the same 0x68 byte used by ExchangeKeys
                // (1), Login (3) and Logout (4), here followed by 2.
                datatosend_Admin[10] = 0x45;
                datatosend_Admin[11] = /*SessionID*/m_nSessionID;
                datatosend_Admin[12] = 0x68;
                datatosend_Admin[13] = 0x02;

                // Same increment-and-wrap rule as every frame builder: 255 goes back to 1.
                if (m_nSeqNo >= 0xff)
                {
                    m_nSeqNo = 1;
                }
                else
                {
                    m_nSeqNo++;
                }
                // The 4-byte body becomes a 14-byte inner frame. The whole inner frame, header
                // included, is encrypted and then wrapped into the 28 bytes sent, and 16 is the
                // expected reply length.
                SetKOPR(datatosend_Admin, 4, Convert.ToUInt16(m_nSeqNo));
                RSA.EncData(ref datatosend_Admin, 14, m_commonKey);
                SetJSR(datatosend_Admin, 14, Convert.ToUInt16(m_nSeqNo));
                int retry = RetryCount;
                Packet? response = null;
                while (retry-- > 0)
                {
                    response = await SendAndRecv(new Packet(true, datatosend_Admin, 28), 16);
                    if (response != null && response.IsValid)
                    {
                        break;
                    }
                    await Task.Delay(DelayBeforeRetry);
                }
                bool bSuccess = response != null && response.IsValid;
                // Runs before the success check, so the local session is dropped even when the PLC
                // never confirmed.
                InitEncryptionModels();
                if (!bSuccess)
                {
                    return bSuccess;
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("FENVOTIXComm::EndSession failed. " + ex.Message, "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends the logout admin command (0x68, 4 and one zero byte). It reports success only when
        /// a valid reply of at least 15 bytes has 0 at offset 14. The 5-byte body makes a 15-byte
        /// inner frame and a 29-byte outer one. Attempts stop as soon as the app is not in the
        /// Connected state. There is no try block here, so exceptions reach the caller.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> Logout()
        {
            byte[] datatosend_Admin = new byte[100];
            datatosend_Admin[10] = 0x45;
            datatosend_Admin[11] = /*SessionID*/m_nSessionID;
            datatosend_Admin[12] = 0x68;
            datatosend_Admin[13] = 0x04;
            datatosend_Admin[14] = 0x00;
            if (m_nSeqNo >= 0xff)
            {
                m_nSeqNo = 1;
            }
            else
            {
                m_nSeqNo++;
            }
            SetKOPR(datatosend_Admin, 5, Convert.ToUInt16(m_nSeqNo));
            RSA.EncData(ref datatosend_Admin, 15, m_commonKey);
            SetJSR(datatosend_Admin, 15, Convert.ToUInt16(m_nSeqNo));
            var retry = RetryCount;
            Packet? response = null;
            while (retry-- > 0)
            {
                if (ClickPLC.APPSTATE != ClickPLC.AppState.Connected)
                {
                    break;
                }
                response = await SendAndRecv(new Packet(true, datatosend_Admin, 29), 15);
                if (response != null && response.IsValid)
                {
                    break;
                }
                await Task.Delay(DelayBeforeRetry);
            }
            if (response != null && response.IsValid && response.data.Length >= 15)
            {
                if (response.data[14] == 0)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Requests system status so that ProcessRecvdData caches PLC type, mode, versions and
        /// project checksum from the reply. With inSecure false, the request goes out in plain form
        /// by clearing m_isEnc for one exchange; this is how StartSession learns the firmware
        /// before any key exists. With inSecure true, a session is required and the usual
        /// encryption rules apply. Returns true without sending when encryption is off.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> ReadSystemStatus(bool inSecure)
        {
            try
            {
                if (!m_isEnc)
                {
                    return true;
                }
                if (inSecure && !IsSessionActive)
                {
                    return false;
                }

                // Command bytes for prepareSend(ref). Byte 1 is function 0x65 and byte 2 is
                // subfunction 0, the values ProcessRecvdData looks for at reply offsets 12 and 13.
                // Byte 0 lands at frame offset 11, where an encrypted frame puts the session
                // number instead.
                uint nLength = 4;
                byte[] pData = new byte[8];
                m_nReadStatusBufSize = 0;
                m_readStatusBuf = new byte[1024];
                pData[0] = 0x00;
                pData[1] = 0x65;
                pData[2] = 0x00;
                pData[3] = 0x00;

                bool isEncOld = m_isEnc;
                if (!inSecure)
                {
                    m_isEnc = false;
                }

                bool bPrepared = prepareSend(ref pData, ref nLength);
                if (Convert.ToInt32(bPrepared) == Convert.ToInt32(SocketError.SocketError))
                {
                    return bPrepared;
                }

                // 55 is the expected status reply length, the same size ReadSystemStatus() and
                // GetProjectFileSize ask for.
                Packet? response = await SendAndRecv(new Packet(true, pData, nLength), 55);

                if (response != null && response.IsValid)
                {
                    Buffer.BlockCopy(response.data, 0, m_readStatusBuf, 0, (int)response.length);
                    m_nReadStatusBufSize = response.length;
                }

                // Restores the caller's encryption setting once the exchange is over.
                m_isEnc = isEncOld;
                if (response == null || !response.IsValid)
                {
                    return false;
                }
                // If the selected PLC has no CPU id yet, it is taken from the PLC type that
                // ProcessRecvdData cached during the exchange above.
                if ((uint)ClickPLC.SelectedPLC.CPUID == 0)
                {
                    ClickPLC.SelectedPLC.CPUID = (ModuleID)m_nPLCType;
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("FENVOTIXComm::ReadSystemStatus failed. " + ex.Message, "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Turns raw command bytes into a frame and replaces pData with the new 262-byte array; the
        /// function is at index 1 and the subfunction at index 2. It puts a type byte at 10 and the
        /// command from 11, adds the header, and when encryption applies also encrypts and adds the
        /// outer header. Example with 4 command bytes: 5 with the type byte, 15 with the header,
        /// then 29 when encrypting or 15 plain. Unlike the parameterless overload, a plain frame
        /// gets no outer header. Returns false on an exception.
        /// </summary>
        public bool prepareSend(ref byte[] pData, ref uint nLength)
        {
            try
            {
                char nFunc = (char)pData[1];
                char nSubFunc = (char)pData[2];
                bool canEncryptedCommand = CanEncryptedCommand('M', nFunc, nSubFunc);
                bool bCanEncrypt = CanEncrypted();
                // Encryption needs all three: wanted for this object, suitable for this command
                // and supported by this PLC.
                bool bEncrypt = m_isEnc && canEncryptedCommand && bCanEncrypt;
                byte[] frame = new byte[262];
                Buffer.BlockCopy(pData, 0, frame, 11, Convert.ToInt32(nLength));
                // Subfunction '/' marks an admin-style frame with type 0x45, the byte ExchangeKeys
                // writes as 'E'. All others get 0x4D ('M'), matching the 'M' passed to
                // CanEncryptedCommand.
                if (nSubFunc == '/')
                {
                    frame[10] = 0x45;
                }
                else
                {
                    frame[10] = 0x4D;
                }

                // Counts the type byte at offset 10.
                nLength++;
                if (m_nSeqNo >= 0xFF)
                {
                    m_nSeqNo = 1;
                }
                else
                {
                    m_nSeqNo++;
                }
                if (bEncrypt)
                {
                    // The session number replaces command byte 0 at offset 11 only in encrypted
                    // frames.
                    frame[11] = m_nSessionID;
                    SetKOPR(frame, Convert.ToInt32(nLength), Convert.ToUInt16(m_nSeqNo));
                }
                else
                {
                    SetFENVOTIX(frame, Convert.ToInt32(nLength), Convert.ToUInt16(m_nSeqNo));
                }

                // Counts the 10-byte header, so nLength now spans the whole inner frame that gets
                // encrypted.
                nLength += 10;
                if (bEncrypt)
                {
                    RSA.EncData(ref frame, Convert.ToInt32(nLength), m_commonKey);
                    SetJSR(frame, (int)nLength, Convert.ToUInt16(m_nSeqNo));
                    nLength += 14;
                }
                pData = frame;
                return true;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Builds the frame for the command staged with setFunc, setParam and setData. It follows
        /// the same steps as prepareSend(ref) but always adds the outer header, even to a plain
        /// frame, and clears m_nDataSize so the payload is used once. Example for Read:
        /// makeSendData returns 6, the type byte makes 7, the header 17 and the outer header 31.
        /// </summary>
        public Packet? prepareSend()
        {
            byte[] packet = new byte[256];
            byte[] data = new byte[262];
            uint nLength = (uint)makeSendData(packet, m_nDataSize);

            Array.Copy(packet, 0, data, 11, nLength);
            // packet[2] is the first parameter or payload byte, so for 0x65 commands it is the
            // first staged payload byte. That byte is 0 for ReadSystemStatus() and 4 for the
            // project reads, and both values are in CanEncryptedCommand's list.
            bool canEncryptedCommand = CanEncryptedCommand('M', (char)packet[1], (char)packet[2]);
            bool bCanEncrypt = CanEncrypted();
            bool bEncrypt = m_isEnc && canEncryptedCommand && bCanEncrypt;
            if (packet[2] == '/')
            {
                data[10] = 0x45;
            }
            else
            {
                data[10] = 0x4D;
            }

            nLength++;
            if (m_nSeqNo >= 0xFF)
            {
                m_nSeqNo = 1;
            }
            else
            {
                m_nSeqNo++;
            }
            if (bEncrypt)
            {
                data[11] = m_nSessionID;
                SetKOPR(data, (int)nLength, Convert.ToUInt16(m_nSeqNo));
            }
            else
            {
                SetFENVOTIX(data, (int)nLength, Convert.ToUInt16(m_nSeqNo));
            }

            nLength += 10;
            if (bEncrypt)
            {
                RSA.EncData(ref data, (int)nLength, m_commonKey);
            }

            SetJSR(data, (int)nLength, Convert.ToUInt16(m_nSeqNo));
            nLength += 14;
            m_nDataSize = 0;
            return new Packet(true, data, nLength);
        }
        /// <summary>
        /// Asks the PLC for a session number with a plain admin frame holding session 0 and four
        /// bytes of the selected PLC's BLE MAC. It carries sequence 0, does not advance m_nSeqNo
        /// and gets no outer header, so the 20 bytes sent are the header plus a 10-byte body. A
        /// reply byte 14 of 0x10 yields the session number and PLC number, and 0x15 gives
        /// StartSession_OverSessionNumber. Anything else, no reply or an exception gives
        /// StartSession_NG.
        /// </summary>
        public async System.Threading.Tasks.Task<ECommResults> SendSessionRequest()
        {
            try
            {
                byte[] datatosend_Admin = new byte[32];
                datatosend_Admin[10] = 0x45;
                datatosend_Admin[11] = 0x00;
                datatosend_Admin[12] = 0x66;
                datatosend_Admin[13] = 0x51;
                datatosend_Admin[14] = 0x03;
                datatosend_Admin[15] = 0x00;
                byte[] macAdd = new byte[4];
                // Takes four bytes starting at index 2, so BLEMAC needs at least six bytes; a
                // shorter array throws and ends in StartSession_NG.
                Array.Copy(ClickPLC.SelectedPLC.BLEMAC, 2, macAdd, 0, 4);
                datatosend_Admin[16] = macAdd[0];
                datatosend_Admin[17] = macAdd[1];
                datatosend_Admin[18] = macAdd[2];
                datatosend_Admin[19] = macAdd[3];
                SetFENVOTIX(datatosend_Admin, 10, 0);
                var retry = RetryCount;
                Packet? response = null;
                while (retry-- > 0)
                {
                    // Retries back to back without DelayBeforeRetry; UInt32.MaxValue lets any
                    // reply length through ProcessRecvdData.
                    response = await SendAndRecv(new Packet(true, datatosend_Admin, 20), UInt32.MaxValue);
                    if (response != null && response.IsValid)
                    {
                        break;
                    }
                }
                if (response != null && response.IsValid)
                {
                    if (response.data[14] == 0x10)
                    {
                        m_nSessionID = response.data[16];
                        m_RemotePlcId = response.data[17];
                        return ECommResults.StartSession_OK;
                    }
                    if (response.data[14] == 0x15)
                    {
                        return ECommResults.StartSession_OverSessionNumber;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("FENVOTIXComm::SendSessionRequest failed. " + ex.Message, "");
            }

            return ECommResults.StartSession_NG;
        }

        /// <summary>
        /// Sends this side's RSA public key and derives the 16-byte common key from the reply. The
        /// request is encrypted with Globals.PublicKeyZero because no common key exists yet, and
        /// m_isZeroKeyData is raised while it is in flight. The reply is passed through RSA.EncData
        /// with the same key. Then eight encrypted 32-bit values at offset 46 are each
        /// RSA-decrypted into two key bytes. Any exception returns false.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> ExchangeKeys()
        {
            bool bRet = true;
            try
            {
                byte[] pData = new byte[160];
                Random random = new Random();
                // pData[26] starts at 0, so this stores the low byte of E.
                pData[26] = (byte)(pData[26] & 0xF0 | BitConverter.GetBytes(m_publicKeyE)[0]);
                // BitConverter gives host byte order; on a little-endian host index 3 is the most
                // significant byte, so N is written big-endian at offsets 100 to 103.
                byte[] publicKeyNBytes = BitConverter.GetBytes(m_publicKeyN);
                pData[100] = publicKeyNBytes[3];
                pData[101] = publicKeyNBytes[2];
                pData[102] = publicKeyNBytes[1];
                pData[103] = publicKeyNBytes[0];
                pData[10] = Convert.ToByte('E');
                pData[11] = m_nSessionID;
                pData[12] = 0x68;
                // Stored for SetJSR, which writes it into byte 12 of this and every later outer
                // header.
                m_FunctionCode = 0x68;
                pData[13] = 0x01;
                if (m_nSeqNo >= 0xff)
                {
                    m_nSeqNo = 1;
                }
                else
                {
                    m_nSeqNo++;
                }
                // The 118-byte body from offset 10 becomes a 128-byte inner frame, and 142 bytes
                // with the outer header.
                SetKOPR(pData, 118, Convert.ToUInt16(m_nSeqNo));
                RSA.EncData(ref pData, 128, Globals.PublicKeyZero);
                SetJSR(pData, 128, Convert.ToUInt16(m_nSeqNo));
                m_isZeroKeyData = true;
                var retry = RetryCount;
                Packet? response = null;
                while (retry-- > 0)
                {
                    response = await SendAndRecv(new Packet(true, pData, 142), 128);
                    if (response != null && response.IsValid)
                        break;
                }
                // Cleared right after the attempts, so later replies are checked normally again.
                m_isZeroKeyData = false;
                if (response == null || !response.IsValid)
                {
                    return false;
                }
                RSA.EncData(ref response.data, 128, Globals.PublicKeyZero);
                byte[] receivedData = new byte[32];
                Array.Copy(response.data, 46, receivedData, 0, 32);

                for (int index = 0; index < 8; index++)
                {
                    // Each group of four bytes is read big-endian, so bytes 0x00, 0x00, 0x12, 0x34
                    // become 0x1234 on a little-endian host. The decrypted value's two low bytes
                    // are stored high first, so a result of 0x1234 gives key bytes 0x12, 0x34.
                    // Eight groups fill all 16 key bytes.
                    UInt32 src = BitConverter.ToUInt32(new byte[] { receivedData[index * 4 + 3], receivedData[index * 4 + 2], receivedData[index * 4 + 1], receivedData[index * 4] }, 0);
                    byte[] resultInBytes = BitConverter.GetBytes(RSA.RSA_Decrypt(src, m_privateKey, m_publicKeyN));
                    m_commonKey[index * 2] = resultInBytes[1];
                    m_commonKey[index * 2 + 1] = resultInBytes[0];
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("FENVOTIXComm::ExchangeKeys failed. " + ex.Message, "");
                return false;
            }

            return bRet;
        }
        /// <summary>
        /// Reads one value and returns it as display text: ON or OFF for bits, decimal for
        /// integers, seven significant digits for floats, uppercase hex, or the text itself. It
        /// returns an empty string with no session, for an unknown memory type or for an unhandled
        /// display type. It returns ERR when every attempt failed or the app left the Connected
        /// state. A length of 0 is treated as 1.
        /// </summary>
        public async System.Threading.Tasks.Task<string> Read(string memoryType, int startAddress, int length)
        {
            if (!IsSessionActive)
            {
                return "";
            }
            var memory = FENVOTIXHelper.MemoryTable.Get(memoryType);
            if (memory.isNull)
            {
                return "";
            }

            length = length == 0 ? 1 : length;
            int leftOffset = 0, rightOffset = 0;
            // Text is read in whole two-character registers that start at an odd address. An even
            // start moves back one character and an odd length grows by one, and the offsets mark
            // the extra characters to trim. Example: start 2 and length 2 become start 1 and
            // length 3, then length 4, with one character trimmed at each end.
            if (memory.isText)
            {
                if (startAddress % 2 == 0)
                {
                    startAddress -= 1;
                    length += 1;
                    leftOffset = 1;
                }
                if (length % 2 == 1)
                {
                    length += 1;
                    rightOffset = 1;
                }
            }

            int nAddress = FENVOTIXHelper.GetModbusAddress(memory, startAddress);
            int nRegisterCount = FENVOTIXHelper.GetModbusRegisterCount(memory.memCategory, length);
            nRegisterCount = nRegisterCount == 0 ? 1 : nRegisterCount;
            // Text reads are clamped near address 37364. Example: nAddress 37360 with 8 registers
            // exceeds it, so the count becomes (37364 - 37360) / 2 = 2 and the length 4.
            if (memory.isText && nAddress + nRegisterCount > 37364)
            {
                nRegisterCount = (37364 - nAddress) / 2;
                length = nRegisterCount * 2;
            }

            int nByteCount = FENVOTIXHelper.GetByteCount(memory.memCategory, length);

            byte[] pRData = null;
            bool bRet = false;
            int retry = RetryCount;
            while (retry-- > 0)
            {
                if (ClickPLC.APPSTATE != ClickPLC.AppState.Connected)
                {
                    break;
                }
                // A reply is the data bytes plus 14 bytes of framing; the data is copied from
                // offset 14 below.
                uint responseLength = (uint)(nByteCount + 14);
                // Bits use function 1 and everything else function 3; address and count go
                // big-endian into the first four parameters.
                setFunc(memory.dispType == FENVOTIXHelper.DisplayType.BIT ? (byte)1 : (byte)3);
                setParam(
                    (byte)((nAddress >> 8) & 0xFF),
                    (byte)(nAddress & 0xFF),
                    (byte)((nRegisterCount >> 8) & 0xFF),
                    (byte)(nRegisterCount & 0xFF),
                    0, 0, 0, 0, 0, 0);
                Packet? datatosend = prepareSend();

                if (datatosend != null && datatosend.IsValid)
                {
                    // Sequence checking in ProcessRecvdData is enabled for this exchange only.
                    this.bValidateSeqNo = true;
                    Packet? response = await SendAndRecv(datatosend, responseLength);
                    this.bValidateSeqNo = false;
                    if (response != null && response.IsValid)
                    {
                        pRData = response.data;
                        bRet = true;
                        break;
                    }
                }
                await Task.Delay(DelayBeforeRetry);
            }


            if (bRet)
            {
                var data = new byte[FENVOTIXHelper.GetByteCount(memory.memCategory, length)];
                Array.Copy(pRData, 14, data, 0, nByteCount);
                // Registers arrive high byte first. Text swaps each byte pair, and INT and HEX
                // reverse the buffer to little-endian. 32-bit types swap within each register but
                // keep register order, so the first register becomes the low word. Example INT2:
                // 0x00 0x01 0x00 0x02 becomes 0x01 0x00 0x02 0x00, which reads as 0x00020001 =
                // 131073.
                if (memory.dispType == FENVOTIXHelper.DisplayType.TEXT)
                {
                    for (int k = 0; k < length; k += 2)
                    {
                        Array.Reverse(data, k, 2);
                    }
                }
                else if (memory.dispType != FENVOTIXHelper.DisplayType.BIT)
                {
                    if (memory.dispType == FENVOTIXHelper.DisplayType.INT || memory.dispType == FENVOTIXHelper.DisplayType.HEX)
                    {
                        Array.Reverse(data);
                    }
                    else
                    {
                        Array.Reverse(data, 0, 2);
                        Array.Reverse(data, 2, 2);
                    }
                }
                switch (memory.dispType)
                {
                    case FENVOTIXHelper.DisplayType.BIT:
                        // Only bit 0 of the first byte is reported.
                        return (data[0] & 0x01) == 0x01 ? "ON" : "OFF";
                    case FENVOTIXHelper.DisplayType.INT:
                        return BitConverter.ToInt16(data, 0).ToString();
                    case FENVOTIXHelper.DisplayType.INT2:
                        return BitConverter.ToInt32(data, 0).ToString();
                    case FENVOTIXHelper.DisplayType.FLOAT:
                        return BitConverter.ToSingle(data, 0).ToString("G7");
                    case FENVOTIXHelper.DisplayType.HEX:
                        return BitConverter.ToUInt16(data, 0).ToString("X");
                    case FENVOTIXHelper.DisplayType.HEX2:
                        return BitConverter.ToUInt32(data, 0).ToString("X");
                    case FENVOTIXHelper.DisplayType.TEXT:
                        // Skips the padding character added above at each end.
                        return Encoding.UTF8.GetString(data, leftOffset, data.Length - leftOffset - rightOffset);
                    default:
                        break;
                }
            }
            else
            {
                return "ERR";
            }
            return "";
        }

        /// <summary>
        /// Sends the same request as Read, but returns the values as arrays of length elements:
        /// byte per bit, short, int, float, ushort or uint, or a string for text. Returns null with
        /// no session, for an unknown type or an unhandled display type, and after every attempt
        /// failed.
        /// </summary>
        public async System.Threading.Tasks.Task<object> Read2(string memoryType, int startAddress, int length)
        {
            if (!IsSessionActive)
            {
                return null;
            }

            var memory = FENVOTIXHelper.MemoryTable.Get(memoryType);
            if (memory.isNull)
            {
                return null;
            }

            length = length == 0 ? 1 : length;
            int leftOffset = 0, rightOffset = 0;
            if (memory.isText)
            {
                if (startAddress % 2 == 0)
                {
                    startAddress -= 1;
                    length += 1;
                    leftOffset = 1;
                }
                if (length % 2 == 1)
                {
                    length += 1;
                    rightOffset = 1;
                }
            }

            int nAddress = FENVOTIXHelper.GetModbusAddress(memory, startAddress);
            int nRegisterCount = FENVOTIXHelper.GetModbusRegisterCount(memory.memCategory, length);
            nRegisterCount = nRegisterCount == 0 ? 1 : nRegisterCount;
            // Clamped as in Read, except that this comparison counts two per register.
            if (memory.isText && nAddress + nRegisterCount * 2 > 37364)
            {
                nRegisterCount = (37364 - nAddress) / 2;
                length = nRegisterCount * 2;
            }

            int nByteCount = FENVOTIXHelper.GetByteCount(memory.memCategory, length);

            byte[] pRData = null;
            bool bRet = false;
            int retry = RetryCount;
            while (retry-- > 0)
            {
                if (ClickPLC.APPSTATE != ClickPLC.AppState.Connected)
                {
                    break;
                }
                uint responseLength = (uint)(nByteCount + 14);
                setFunc(memory.dispType == FENVOTIXHelper.DisplayType.BIT ? (byte)1 : (byte)3);
                setParam(
                    (byte)((nAddress >> 8) & 0xFF),
                    (byte)(nAddress & 0xFF),
                    (byte)((nRegisterCount >> 8) & 0xFF),
                    (byte)(nRegisterCount & 0xFF),
                    0, 0, 0, 0, 0, 0);
                Packet? datatosend = prepareSend();

                if (datatosend != null && datatosend.IsValid)
                {
                    this.bValidateSeqNo = true;
                    Packet? response = await SendAndRecv(datatosend, responseLength);
                    this.bValidateSeqNo = false;
                    if (response != null && response.IsValid)
                    {
                        pRData = response.data;
                        bRet = true;
                        break;
                    }
                }
                await Task.Delay(DelayBeforeRetry);
            }


            if (bRet)
            {
                var data = new byte[FENVOTIXHelper.GetByteCount(memory.memCategory, length)];
                Array.Copy(pRData, 14, data, 0, nByteCount);

                // Every register is swapped to little-endian, so 16-bit values read directly and
                // 32-bit values take their low word from the first register.
                if (memory.dispType != FENVOTIXHelper.DisplayType.BIT)
                {
                    for (int k = 0; k < data.Length; k += 2)
                    {
                        Array.Reverse(data, k, 2);
                    }
                }
                switch (memory.dispType)
                {
                    case FENVOTIXHelper.DisplayType.BIT:
                        byte[] b = new Byte[length];
                        for (int i = 0; i < length; i++)
                        {
                            // Bits are packed least significant first: item 10 is bit 2 of byte 1.
                            b[i] = (byte)((data[i / 8] >> i % 8) & 0x01);
                        }
                        return b;
                    case FENVOTIXHelper.DisplayType.INT:
                        short[] s = new short[length];
                        for (int i = 0; i < length; i++)
                        {
                            s[i] = (Int16)((data[i * 2]) | (data[i * 2 + 1] << 8));
                        }
                        return s;
                    case FENVOTIXHelper.DisplayType.INT2:
                        int[] n = new int[length];
                        for (int i = 0; i < length; i++)
                        {
                            n[i] = (data[i * 4]) | (data[i * 4 + 1] << 8) | (data[i * 4 + 2] << 16) | (data[i * 4 + 3] << 24);
                        }
                        return n;
                    case FENVOTIXHelper.DisplayType.FLOAT:
                        float[] f = new float[length];
                        for (int i = 0; i < length; i++)
                        {
                            f[i] = BitConverter.Int32BitsToSingle((data[i * 4]) | (data[i * 4 + 1] << 8) | (data[i * 4 + 2] << 16) | (data[i * 4 + 3] << 24));
                        }
                        return f;
                    case FENVOTIXHelper.DisplayType.HEX:
                        ushort[] us = new ushort[length];
                        for (int i = 0; i < length; i++)
                        {
                            us[i] = (ushort)((data[i * 2]) | (data[i * 2 + 1] << 8));
                        }
                        return us;
                    case FENVOTIXHelper.DisplayType.HEX2:
                        uint[] ui = new uint[length];
                        for (int i = 0; i < length; i++)
                        {
                            ui[i] = (uint)(data[i * 4] | data[i * 4 + 1] << 8 | data[i * 4 + 2] << 16 | data[i * 4 + 3] << 24);
                        }
                        return ui;
                    case FENVOTIXHelper.DisplayType.TEXT:
                        return Encoding.UTF8.GetString(data, leftOffset, data.Length - leftOffset - rightOffset);
                    default:
                        break;
                }
            }
            else
            {
                return null;
            }

            return null;
        }

        /// <summary>
        /// Writes a monitor item's pending value using its memory type, address and type length.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> Write(MonitorItem item)
        {
            if (!IsSessionActive)
            {
                return false;
            }
            return await Write(item.MemoryType, item.Address, item.TypeLength, item.newValue);
        }

        /// <summary>
        /// Writes a value given as text. Text memory is written in whole registers starting at an
        /// odd address. An even start first reads the preceding character and prepends it, and an
        /// odd length reads the following character and keeps it as the last byte. The value is
        /// parsed by display type, and parse errors are not caught. Returns true once a valid reply
        /// arrives, and false with no session, an unknown type, a failed neighbour read or after
        /// all attempts.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> Write(string memoryType, int startAddress, int length, string value)
        {
            if (!IsSessionActive)
            {
                return false;
            }
            var memory = FENVOTIXHelper.MemoryTable.Get(memoryType);
            if (memory.isNull)
            {
                return false;
            }

            string sSuffix = "";
            if (memory.isText)
            {
                if (startAddress % 2 == 0)
                {
                    var temp = await Read(memoryType, startAddress - 1, 1);
                    if (temp == "ERR" || temp == "")
                        return false;
                    startAddress -= 1;
                    length += 1;
                    value = temp + value;
                }
                if (length % 2 == 1)
                {
                    sSuffix = await Read(memoryType, startAddress + length, 1);
                    if (sSuffix == "ERR" || sSuffix == "")
                        return false;
                    length += 1;
                }
            }

            int nAddress = FENVOTIXHelper.GetModbusAddress(memory, startAddress);
            // Bytes to send: item count (0 treated as 1) times the memory's byte size.
            int nNumOfBytes = (length == 0 ? 1 : length) * memory.ByteSize;
            byte[] valueToWrite = new byte[512];
            switch (memory.dispType)
            {
                case FENVOTIXHelper.DisplayType.BIT:
                    valueToWrite = new byte[1];
                    valueToWrite[0] = (byte)(value == "ON" ? 1 : 0);
                    break;
                case FENVOTIXHelper.DisplayType.INT:
                    valueToWrite = BitConverter.GetBytes(Int16.Parse(value));
                    break;
                case FENVOTIXHelper.DisplayType.INT2:
                    valueToWrite = BitConverter.GetBytes(Int32.Parse(value));
                    break;
                case FENVOTIXHelper.DisplayType.HEX:
                    // AllowHexSpecifier accepts hex digits only, so a leading 0x fails to parse.
                    // FLOAT uses the invariant culture, while INT and INT2 use the current one.
                    valueToWrite = BitConverter.GetBytes(UInt16.Parse(value, System.Globalization.NumberStyles.AllowHexSpecifier));
                    break;
                case FENVOTIXHelper.DisplayType.HEX2:
                    valueToWrite = BitConverter.GetBytes(UInt32.Parse(value, System.Globalization.NumberStyles.AllowHexSpecifier));
                    break;
                case FENVOTIXHelper.DisplayType.FLOAT:
                    valueToWrite = BitConverter.GetBytes(Single.Parse(value, System.Globalization.CultureInfo.InvariantCulture));
                    break;
                case FENVOTIXHelper.DisplayType.TEXT:
                    valueToWrite = Encoding.ASCII.GetBytes(value);
                    break;
                default:
                    break;
            }

            // Short values are padded with zeros up to the full byte count. setData later sends
            // exactly nNumOfBytes, so longer values are cut there.
            if (valueToWrite.Length < nNumOfBytes)
            {
                var tmp = new byte[nNumOfBytes];
                Array.Copy(valueToWrite, tmp, valueToWrite.Length);
                valueToWrite = tmp;
            }

            // The neighbouring character read above replaces the final byte, so it is written back
            // unchanged.
            if (sSuffix != "")
            {
                var arr = Encoding.ASCII.GetBytes(sSuffix).ToArray();
                if (arr != null && arr.Length > 0)
                {
                    valueToWrite[valueToWrite.Length - 1] = arr[0];
                }
            }

            // Byte order mirrors Read: INT and HEX reversed as a whole, 32-bit types swapped
            // within each register, text swapped per pair.
            if (memory.dispType == FENVOTIXHelper.DisplayType.INT || memory.dispType == FENVOTIXHelper.DisplayType.HEX)
            {
                Array.Reverse(valueToWrite);
            }
            else if (memory.dispType == FENVOTIXHelper.DisplayType.INT2 || memory.dispType == FENVOTIXHelper.DisplayType.HEX2 || memory.dispType == FENVOTIXHelper.DisplayType.FLOAT)
            {
                Array.Reverse(valueToWrite, 0, 2);
                Array.Reverse(valueToWrite, 2, 2);
            }
            else if (memory.dispType == FENVOTIXHelper.DisplayType.TEXT)
            {
                for (int t = 0; t < length; t += 2)
                {
                    Array.Reverse(valueToWrite, t, 2);
                }
            }

            bool bRet = false;
            int retry = RetryCount;
            while (retry-- > 0)
            {
                if (ClickPLC.APPSTATE != ClickPLC.AppState.Connected)
                {
                    break;
                }
                uint responseLength = 17;
                // Bits use function 15 and others 16. Parameters: address high and low, 0,
                // register count (bytes / 2, at least 1), byte count. The counts go in single
                // bytes, so a byte count of 256 would be sent as 0.
                setFunc(memory.dispType == FENVOTIXHelper.DisplayType.BIT ? (byte)15 : (byte)16);
                setParam(
                    (byte)((nAddress >> 8) & 0xFF),
                    (byte)(nAddress & 0xFF),
                    0,
                    (byte)((nNumOfBytes / 2) == 0 ? 1 : nNumOfBytes / 2),
                    (byte)(nNumOfBytes),
                    0, 0, 0, 0, 0);
                // Staged after setParam because prepareSend reads both. setFunc at the top of each
                // attempt clears the parameters, so all three are repeated on every attempt.
                setData(valueToWrite, (byte)nNumOfBytes);
                Packet? datatosend = prepareSend();
                if (datatosend != null && datatosend.IsValid)
                {
                    Packet? response = await SendAndRecv(datatosend, responseLength);
                    if (response != null && response.IsValid)
                    {
                        bRet = true;
                        break;
                    }
                }
                await Task.Delay(DelayBeforeRetry);
            }

            return bRet;
        }

        /// <summary>
        /// Sends the clear-error-history command: function 0x47 with all parameters cleared, so
        /// makeSendData puts the 24-byte payload raw after the prefix. Only the first 8 payload
        /// bytes are set and the rest are 0. Any valid reply counts as success; exceptions are
        /// logged and leave the result false.
        /// </summary>
        public async System.Threading.Tasks.Task<Boolean> ClearErrorHistory()
        {
            byte[] pWData = new byte[36];
            pWData[0] = 0x00;
            pWData[1] = 0x10;
            pWData[2] = 0x00;
            pWData[3] = 0x1F;
            pWData[4] = 0x1F;
            pWData[5] = 0x04;
            pWData[6] = 0x00;
            pWData[7] = 0x04;
            Packet? response = null;
            try
            {
                int retry = RetryCount;
                while (retry-- > 0)
                {
                    if (ClickPLC.APPSTATE != ClickPLC.AppState.Connected)
                    {
                        break;
                    }
                    setFunc(0x47);
                    setData(pWData, 24);
                    Packet? datatosend = prepareSend();
                    if (datatosend != null && datatosend.IsValid)
                    {
                        response = await SendAndRecv(datatosend, UInt32.MaxValue);
                        if (response != null && response.IsValid)
                        {
                            break;
                        }
                    }
                    await Task.Delay(DelayBeforeRetry);
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError(ex.Message, "Failed to Clear Error History");
            }
            return response != null && response.IsValid;
        }
        /// <summary>
        /// Reads the error count, then the error records. The count request is function 0x43 with
        /// cleared parameters and a 4-byte payload, so it goes out raw, and the count is big-endian
        /// at reply offsets 14 and 15. The records are count * 8 bytes from address 2056, fetched
        /// in two halves and parsed every 8 bytes; entries that PLCError.Parse returns as null are
        /// skipped. A failed count read gives an empty list, and an exception, including a failed
        /// half, gives null.
        /// </summary>
        public async System.Threading.Tasks.Task<List<PLCError>> ReadErrorHistory()
        {
            try
            {
                byte[] datatosend = new byte[4];
                datatosend[0] = 0x08;
                datatosend[1] = 0x00;
                datatosend[2] = 0x00;
                datatosend[3] = 0x08;
                var nResponseLength = (uint)22;
                byte[] pRData = null;
                try
                {
                    Packet? response = null;
                    int retry = RetryCount;
                    while (retry-- > 0)
                    {
                        if (ClickPLC.APPSTATE != ClickPLC.AppState.Connected)
                        {
                            break;
                        }
                        setFunc(0x43);
                        setData(datatosend, 4);
                        Packet? datatoSendPacket = prepareSend();
                        if (datatoSendPacket != null && datatoSendPacket.IsValid)
                        {
                            response = await SendAndRecv(datatoSendPacket, nResponseLength);
                            if (response != null && response.IsValid)
                            {
                                pRData = response.data;
                                break;
                            }
                        }
                        await Task.Delay(DelayBeforeRetry);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogging.LogError(ex.Message, "Failed to Read Error History");
                }
                List<PLCError> lstErrors = new List<PLCError>();
                if (pRData != null)
                {
                    UInt16 nErrCount = (UInt16)(pRData[14] << 8 | pRData[15]);
                    if (nErrCount > 0)
                    {
                        // Example: 3 errors need 24 bytes, 12 from 2056 and 12 from 2068.
                        byte[] data1 = await ReadSPD(2056, (uint)(nErrCount * 8 / 2));
                        byte[] data2 = await ReadSPD((int)(2056 + nErrCount * 8 / 2), (uint)(nErrCount * 8 / 2));
                        data1 = data1.Concat(data2).ToArray();
                        for (int i = 0; i < data1.Length; i += 8)
                        {
                            PLCError error = PLCError.Parse(data1, i);
                            if (error != null)
                            {
                                lstErrors.Add(error);
                            }
                        }
                    }
                }
                return lstErrors;
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("FENVOTIXComm::ReadErrorHistory Failed. " + ex.Message, "");
            }
            return null;
        }

        /// <summary>
        /// Reads bytesToRead bytes from startAddress in chunks of at most 251 bytes, using function
        /// 0x43 with address and byte count as parameters. Each chunk's data is the reply length
        /// minus 14 framing bytes, and the address advances by that amount. Returns null if a chunk
        /// fails all attempts or an exception occurs, and an empty array for 0 bytes with nothing
        /// sent. Example: 300 bytes at 0x100 are read as 251 from 0x100, then 49 from 0x1FB.
        /// </summary>
        public async System.Threading.Tasks.Task<byte[]> ReadSPD(int startAddress, uint bytesToRead)
        {
            var response = new byte[bytesToRead];
            uint totalBytesRead = 0;
            while (bytesToRead > 0)
            {
                int nAddress = startAddress + (int)totalBytesRead;
                uint nBytes = bytesToRead > 251 ? 251 : bytesToRead;
                byte[] rdata = null;
                // Reset for each chunk and passed as UInt32.MaxValue, so any reply length is
                // accepted; after a success it holds the received length.
                uint lengthRead = UInt32.MaxValue;
                try
                {
                    int retry = RetryCount;
                    while (retry-- > 0)
                    {
                        if (ClickPLC.APPSTATE != ClickPLC.AppState.Connected)
                        {
                            break;
                        }
                        setFunc(0x43);
                        setParam(
                            (byte)((nAddress >> 8) & 0xFF),
                            (byte)(nAddress & 0xFF),
                            (byte)((nBytes >> 8) & 0xFF),
                            (byte)(nBytes & 0xFF),
                            0, 0, 0, 0, 0, 0);
                        Packet? datatosend = prepareSend();
                        if (datatosend != null && datatosend.IsValid)
                        {
                            Packet? received = await SendAndRecv(datatosend, lengthRead);
                            if (received != null && received.IsValid)
                            {
                                rdata = received.data;
                                lengthRead = received.length;
                                break;
                            }
                        }
                        await Task.Delay(DelayBeforeRetry);
                    }

                    if (rdata == null)
                    {
                        return null;
                    }
                    // A reply with more data than the space left throws here and ends in null.
                    Array.Copy(rdata, 14, response, totalBytesRead, lengthRead - 14);
                    totalBytesRead += (lengthRead - 14);
                    bytesToRead -= (lengthRead - 14);
                }
                catch (Exception ex)
                {
                    ErrorLogging.LogError("FENVOTIXComm::ReadSPD Failed. " + ex.Message, "");
                    return null;
                }

                rdata = null;
            }
            return response;
        }
        /// <summary>
        /// Logs in with an encrypted admin frame: 0x68, 3 and a zero byte, then the ASCII user name
        /// from offset 15 and the password from offset 48. The 52-byte body ends at offset 61, so
        /// the fields hold 33 and 14 bytes. Reply byte 16 decides the outcome. 0 succeeds after a
        /// secure status read, 3 succeeds without one, 1 and 2 fail with their own toasts, and
        /// anything else or no reply fails. The second result is a 16-bit id read low byte first
        /// from offsets 14 and 15, or 0.
        /// </summary>
        public async Task<(bool, ushort)> Login(string username, string password, bool NoRetries = false)
        {
            var clickId = (ushort)0;

            byte[] datatosend_Admin = new byte[256];
            datatosend_Admin[10] = 0x45;
            datatosend_Admin[11] = /*SessionID*/m_nSessionID;
            datatosend_Admin[12] = 0x68;
            datatosend_Admin[13] = 0x03;
            datatosend_Admin[14] = 0x0;
            byte[] bUser = Encoding.ASCII.GetBytes(username);
            byte[] bPass = Encoding.ASCII.GetBytes(password);

            Array.Copy(bUser, 0, datatosend_Admin, 15, bUser.Length);
            Array.Copy(bPass, 0, datatosend_Admin, 48, bPass.Length);

            if (m_nSeqNo >= 0xff)
            {
                m_nSeqNo = 1;
            }
            else
            {
                m_nSeqNo++;
            }

            SetKOPR(datatosend_Admin, 52, Convert.ToUInt16(m_nSeqNo));
            RSA.EncData(ref datatosend_Admin, 62, m_commonKey);
            SetJSR(datatosend_Admin, 62, Convert.ToUInt16(m_nSeqNo));

            uint responseSize = 17;
            byte[]? pRData = null;
            // NoRetries makes a single attempt.
            int retry = NoRetries ? 1 : RetryCount;
            while (retry-- > 0)
            {
                Packet? response = await SendAndRecv(new Packet(true, datatosend_Admin, 76), responseSize);
                if (response != null && response.IsValid)
                {
                    pRData = response.data;
                    break;
                }
                await Task.Delay(DelayBeforeRetry);
            }
            // Toasts appear only when the top page of the main navigation stack has a type name
            // containing LogInPage, so logins started elsewhere stay silent.
            var topPage = Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.NavigationStack.Last();
            if (pRData == null)
            {
                if (topPage.ToString().Contains("LogInPage"))
                {
                    HelperFunc.ShowToast(AppResource.MessageID_47);
                }
                return (false, clickId);
            }
            switch (pRData[16])
            {
                case 0x00:
                    clickId = (UInt16)(pRData[15] << 8 | pRData[14]);
                    // Result 0 also needs a secure status read to succeed, which refreshes the
                    // cached PLC fields under the new login.
                    if (!await ReadSystemStatus(true))
                    {
                        return (false, clickId);
                    }
                    return (true, clickId);
                case 0x01:
                    if (topPage.ToString().Contains("LogInPage"))
                    {
                        HelperFunc.ShowToast(AppResource.MessageID_45);
                    }
                    return (false, clickId);
                case 0x02:
                    if (topPage.ToString().Contains("LogInPage"))
                    {
                        HelperFunc.ShowToast(AppResource.MessageID_46);
                    }
                    return (false, clickId);
                case 0x03:
                    clickId = (UInt16)(pRData[15] << 8 | pRData[14]);
                    return (true, clickId);
                default:
                    if (topPage.ToString().Contains("LogInPage"))
                    {
                        HelperFunc.ShowToast(AppResource.MessageID_47);
                    }
                    return (false, clickId);
            }
        }
        /// <summary>
        /// Combines the PLC status block, system status and extended status into one
        /// PLCInformation; if any of them is null, or an exception occurs, it returns null. Project
        /// name and date are read only when the mnemonic size is nonzero, and the CRC values are
        /// reported as 0 otherwise. For PLC types 0xE1 to 0xF4 the step count is the mnemonic size
        /// / 4, while other types ask ReadBeforeStepCount. PLCType keeps only the low byte.
        /// </summary>
        public async System.Threading.Tasks.Task<PLCInformation> ReadPLCInformation()
        {
            try
            {
                var plcStatus = await ReadPLCStatus();
                if (plcStatus == null) return null;
                var systemStatus = await ReadSystemStatus();
                if (systemStatus == null) return null;
                var plcStatusEx = await ReadPLCStatusEx();
                if (plcStatusEx == null) return null;
                string projectName = "";
                DateTime dtLastUpdated = DateTime.MinValue;
                if (systemStatus.ProjectNiemonicSize != 0)
                {
                    (_, projectName, dtLastUpdated) = await ReadProjectNameAndDate();
                }
                var information = new PLCInformation
                {
                    PLCType = (ushort)(0x00ff & plcStatus.PLCType),
                    PLCStatus = plcStatus.CPUStatus,
                    FirmwareVersion = systemStatus.FirmwareVersion,
                    FirmwareBuildVersion = systemStatus.FirmwareBuildVersion,
                    InstructionVersion = systemStatus.InstructionLibVersion,
                    ErrorCode = plcStatus.ErrorCode,
                    ProjectNiemonicSize = (plcStatus.PLCType >= 0xE1 && plcStatus.PLCType <= 0xF4) ?
                                            systemStatus.ProjectNiemonicSize / 4 : await ReadBeforeStepCount(),
                    ProjectParameterSize = systemStatus.ProjectParameterSize,
                    ProjectByteCodeSize = systemStatus.ProjectByteCodeSize,
                    ProjectTagCommnetSize = systemStatus.ProjectTagCommnetSize,
                    CRCData = new uint[] { systemStatus.ProjectNiemonicSize == 0 ? 0 : systemStatus.ProjectNiemonicCRC,
                                            systemStatus.ProjectNiemonicSize == 0 ? 0 :systemStatus.ProjectParameterCRC,
                                            systemStatus.ProjectNiemonicSize == 0 ? 0 :systemStatus.ProjectByteCodeCRC},
                    ProjectName = projectName,
                    LastUpdated = dtLastUpdated,
                    BootProgVer = systemStatus.BootProgVer,
                    FROMTypeNo = systemStatus.FROMTypeNo,
                    PLCStatusEx = plcStatusEx.CPUStatus
                };
                return information;
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("FENVOTIXComm::ReadPLCInformation Failed. " + ex.Message, "");
            }
            return null;
        }
        /// <summary>
        /// Reads 16 bytes at address 0: type and mode, then big-endian CPU status, error code and
        /// password setting, then 8 calendar bytes copied into CalenderData. A short or failed read
        /// returns null.
        /// </summary>
        public async System.Threading.Tasks.Task<PLCStatus> ReadPLCStatus()
        {
            try
            {
                byte[] readData = await ReadSPD(0x00, 16);
                if (readData == null || readData.Length != 16) return null;
                var response = new PLCStatus
                {
                    PLCType = readData[0],
                    PLCMode = readData[1],
                    CPUStatus = (ushort)(readData[2] << 8 | readData[3]),
                    ErrorCode = (ushort)(readData[4] << 8 | readData[5]),
                    PasswordSetting = (ushort)(readData[6] << 8 | readData[7])
                };
                Array.Copy(readData, 8, response.CalenderData, 0, 8);
                return response;
            }
            catch
            {
                ErrorLogging.LogError("FENVOTIXComm::ReadPLCStatus Failed.", "");
            }
            return null;
        }
        /// <summary>
        /// Fetches system status with function 0x65 and payload 0, 0 and decodes the 55-byte reply
        /// at fixed offsets from 15; all 32-bit fields are big-endian. Returns null after every
        /// attempt failed or on an exception.
        /// </summary>
        public async System.Threading.Tasks.Task<SystemStatus> ReadSystemStatus()
        {
            try
            {
                byte[] pWData = new byte[2];
                pWData[0] = 0x00;
                pWData[1] = 0x00;
                uint responseSize = 55;
                byte[] pRData = null;
                int retry = RetryCount;
                while (retry-- > 0)
                {
                    if (ClickPLC.APPSTATE != ClickPLC.AppState.Connected)
                    {
                        break;
                    }
                    setFunc(0x65);
                    setData(pWData, 2);
                    Packet? datatosend = prepareSend();
                    if (datatosend != null && datatosend.IsValid)
                    {
                        Packet? response = await SendAndRecv(datatosend, responseSize);
                        if (response != null && response.IsValid)
                        {
                            pRData = response.data;
                            break;
                        }
                    }
                    await Task.Delay(DelayBeforeRetry);
                }

                if (pRData == null) return null;

                // Versions are decoded as decimal digit pairs: low nibble 3 and byte 5 give 0305,
                // which becomes 305, unlike the binary 0x0305 = 773 that ProcessRecvdData caches.
                // The tag comment CRC and size are 0 when the mode byte is 0x7D (125), the mode
                // CanEncrypted rejects.
                var systemStatus = new SystemStatus
                {
                    PLCType = pRData[15],
                    PLCMode = pRData[16],
                    BootProgVer = pRData[17],
                    FROMTypeNo = pRData[18],
                    FirmwareVersion = (UInt16)Int32.Parse(string.Format("{0:00}{1:00}", pRData[19] & 0x0F, pRData[20])),
                    FirmwareBuildVersion = (UInt16)((pRData[19] & 0xF0) >> 4),
                    InstructionLibVersion = (UInt16)Int32.Parse(string.Format("{0:00}{1:00}", pRData[21], pRData[22])),
                    ProjectNiemonicCRC = (UInt32)(pRData[23] << 24 | pRData[24] << 16 | pRData[25] << 8 | pRData[26]),
                    ProjectNiemonicSize = (UInt32)(pRData[27] << 24 | pRData[28] << 16 | pRData[29] << 8 | pRData[30]),
                    ProjectParameterCRC = (UInt32)(pRData[31] << 24 | pRData[32] << 16 | pRData[33] << 8 | pRData[34]),
                    ProjectParameterSize = (UInt32)(pRData[35] << 24 | pRData[36] << 16 | pRData[37] << 8 | pRData[38]),
                    ProjectByteCodeCRC = (UInt32)(pRData[39] << 24 | pRData[40] << 16 | pRData[41] << 8 | pRData[42]),
                    ProjectByteCodeSize = (UInt32)(pRData[43] << 24 | pRData[44] << 16 | pRData[45] << 8 | pRData[46]),
                    ProjectTagCommnetCRC = (UInt32)(pRData[16] != 0x7D ? pRData[47] << 24 | pRData[48] << 16 | pRData[49] << 8 | pRData[50] : 0),
                    ProjectTagCommnetSize = (UInt32)(pRData[16] != 0x7D ? pRData[51] << 24 | pRData[52] << 16 | pRData[53] << 8 | pRData[54] : 0)
                };
                return systemStatus;
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("FENVOTIXComm::ReadSystemStatus Failed. " + ex.Message, "");
            }
            return null;
        }
        /// <summary>
        /// Reads 16 bytes at address 0x50 and keeps only the big-endian CPU status in the first
        /// two.
        /// </summary>
        public async System.Threading.Tasks.Task<PLCStatusEx> ReadPLCStatusEx()
        {
            try
            {
                byte[] readData = await ReadSPD(0x50, 16);
                if (readData == null || readData.Length != 16) return null;
                var response = new PLCStatusEx
                {
                    CPUStatus = (ushort)(readData[0] << 8 | readData[1])
                };
                return response;
            }
            catch
            {
                ErrorLogging.LogError("FENVOTIXComm::ReadPLCStatusEx Failed.", "");
            }
            return null;
        }

        /// <summary>
        /// Reads the project name and last-update time with function 0x65. The payload starts 4, 4
        /// like ReadProjectFile's chunk requests, whose next four bytes are a big-endian address
        /// and whose last byte is a size, so this asks for 0xF0 = 240 bytes at 0x10. A reply byte
        /// 15 of 0xFF or 0 means no name and still counts as success. The name is 120 bytes from
        /// offset 15. The date is an 8-byte double at 135, converted as an OLE Automation date, and
        /// an invalid date gives DateTime.MaxValue.
        /// </summary>
        public async System.Threading.Tasks.Task<(bool, string, DateTime)> ReadProjectNameAndDate()
        {
            string projectName = "";
            DateTime dtLastUpdated = DateTime.MinValue;
            try
            {
                byte[] pWPrjNameData = new byte[7];
                pWPrjNameData[0] = 0x04;
                pWPrjNameData[1] = 0x04;
                pWPrjNameData[2] = 0x00;
                pWPrjNameData[3] = 0x00;
                pWPrjNameData[4] = 0x00;
                pWPrjNameData[5] = 0x10;
                pWPrjNameData[6] = 0xF0;
                byte[] pRPrjNameData = null;
                int retry = RetryCount;
                UInt32 responseSize = UInt32.MaxValue;
                while (retry-- > 0)
                {
                    if (ClickPLC.APPSTATE != ClickPLC.AppState.Connected)
                    {
                        break;
                    }
                    setFunc(0x65);
                    setData(pWPrjNameData, 7);
                    Packet? datatosend = prepareSend();
                    if (datatosend != null && datatosend.IsValid)
                    {
                        Packet? response = await SendAndRecv(datatosend, responseSize);
                        if (response != null && response.IsValid)
                        {
                            pRPrjNameData = response.data;
                            break;
                        }
                    }
                    await Task.Delay(DelayBeforeRetry);
                }
                if (pRPrjNameData == null)
                {
                    return (false, projectName, dtLastUpdated);
                }
                if (pRPrjNameData[15] == 0xFF || pRPrjNameData[15] == 0x00)
                {
                    return (true, projectName, dtLastUpdated);
                }
                // On Android the 120 bytes are decoded as they are, untrimmed. Elsewhere only
                // every other byte is kept and trailing whitespace removed, giving at most 60
                // characters.
                if (DeviceInfo.Current.Platform == DevicePlatform.Android)
                {
                    projectName = Encoding.ASCII.GetString(pRPrjNameData, 15, 120);
                }
                else
                {
                    projectName = Encoding.ASCII.GetString(GetAlternateBytes(pRPrjNameData.Skip(15).Take(120).ToArray())).TrimEnd();
                }
                byte[] date = new byte[8];
                Array.Copy(pRPrjNameData, 135, date, 0, 8);
                try
                {
                    dtLastUpdated = DateTime.FromOADate(BitConverter.ToDouble(date, 0));
                }
                catch
                {
                    dtLastUpdated = DateTime.MaxValue;
                }
                return (true, projectName, dtLastUpdated);
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("FENVOTIXComm::ReadProjectNameAndDate Failed. " + ex.Message, "");
            }
            return (false, projectName, dtLastUpdated);
        }

        /// <summary>
        /// Keeps the bytes at even indices, so a, 0, b, 0 becomes a, b. The loop stops before the
        /// last byte, so for a length of 5 it keeps indices 0 and 2.
        /// </summary>
        private byte[] GetAlternateBytes(byte[] bytes)
        {
            byte[] result = new byte[bytes.Length / 2];
            int counter = 0;
            for (int i = 0; i < bytes.Length - 1; i++)
            {
                if (i % 2 == 0)
                {
                    result[counter] = bytes[i];
                    counter++;
                }
            }
            return result;
        }

        /// <summary>
        /// Requests 240 bytes at 0 of the area selected by 4, 1, the same request form as
        /// ReadProjectNameAndDate. Returns the little-endian 16-bit value at reply offsets 31 and
        /// 32, or 0 on failure.
        /// </summary>
        public async System.Threading.Tasks.Task<uint> ReadBeforeStepCount()
        {
            try
            {
                byte[] pWPrjNameData = new byte[7];
                pWPrjNameData[0] = 0x04;
                pWPrjNameData[1] = 0x01;
                pWPrjNameData[2] = 0x00;
                pWPrjNameData[3] = 0x00;
                pWPrjNameData[4] = 0x00;
                pWPrjNameData[5] = 0x00;
                pWPrjNameData[6] = 0xF0;
                byte[] pRPrjNameData = null;
                int retry = RetryCount;
                while (retry-- > 0)
                {
                    if (ClickPLC.APPSTATE != ClickPLC.AppState.Connected)
                    {
                        break;
                    }
                    setFunc(0x65);
                    setData(pWPrjNameData, 7);
                    UInt32 responseSize = UInt32.MaxValue;
                    Packet? datatosend = prepareSend();
                    if (datatosend != null && datatosend.IsValid)
                    {
                        Packet? response = await SendAndRecv(datatosend, responseSize);
                        if (response != null && response.IsValid)
                        {
                            pRPrjNameData = response.data;
                            break;
                        }
                    }
                    await Task.Delay(DelayBeforeRetry);
                }
                if (pRPrjNameData == null)
                {
                    return 0;
                }
                return (uint)(pRPrjNameData[31] + pRPrjNameData[32] * 256);
            }
            catch
            {
                ErrorLogging.LogError("FENVOTIXComm::ReadBeforeStepCount Failed.", "");
            }
            return 0;
        }

        /// <summary>
        /// Builds the module list. The main block is 160 bytes at 0x100 and 128 at 0x1A0, which
        /// adjoin into 288 bytes, or nine 32-byte records. Records are read until a module ID of 0;
        /// each gives input and output counts, big-endian X and Y addresses, firmware version and
        /// the stored analog settings for its position. Slot modules from GetSlotInformation are
        /// inserted after the first entry before ModuleInfo.UpdateModuleInfo receives the list. Any
        /// failed read or exception returns null.
        /// </summary>
        public async System.Threading.Tasks.Task<List<ModuleData>> GetModuleInformation()
        {
            try
            {
                byte[] pRData = new byte[350];
                for (int nBlockNum = 0; nBlockNum < 2; nBlockNum++)
                {
                    uint nAdd = 0x100;
                    uint nSize = 160;
                    if (nBlockNum != 0)
                    {
                        nAdd = 0x1A0;
                        nSize = 128;
                    }
                    var readData = await ReadSPD((int)nAdd, nSize);
                    if (readData == null)
                    {
                        return null;
                    }
                    if (nBlockNum == 0)
                    {
                        Array.Copy(readData, 0, pRData, 0, nSize);
                    }
                    else
                    {
                        Array.Copy(readData, 0, pRData, 160, nSize);
                    }
                }
                ModuleInfo slotInfo = await GetSlotInformation();
                var mInfo = new ModuleInfo();
                int i = 0;
                for (i = 0; i < 9; i++)
                {
                    int n = i * 32;
                    mInfo.nModuleID[i] = pRData[0 + n];
                    if (mInfo.nModuleID[i] == 0)
                        break;
                    mInfo.nInputNo[i] = pRData[2 + n];
                    mInfo.nOutputNo[i] = pRData[3 + n];
                    mInfo.nAddressX[i] = (uint)((pRData[4 + n] << 8) | (pRData[5 + n]));
                    mInfo.nAddressY[i] = (uint)((pRData[6 + n] << 8) | (pRData[7 + n]));
                    mInfo.nFirmwareVersion[i] = (uint)(pRData[12 + n] << 24 | pRData[13 + n] << 16 | pRData[14 + n] << 8 | pRData[15 + n]);
                    if (i < 9)
                    {
                        switch (i)
                        {
                            case 0:
                                mInfo.analogInfo[i] = ClickPLC.SelectedPLC.remotePLCSettingJson.SystemMonitorAnalogValues.CPU;
                                break;
                            case 1:
                                mInfo.analogInfo[i] = ClickPLC.SelectedPLC.remotePLCSettingJson.SystemMonitorAnalogValues.IO1;
                                break;
                            case 2:
                                mInfo.analogInfo[i] = ClickPLC.SelectedPLC.remotePLCSettingJson.SystemMonitorAnalogValues.IO2;
                                break;
                            case 3:
                                mInfo.analogInfo[i] = ClickPLC.SelectedPLC.remotePLCSettingJson.SystemMonitorAnalogValues.IO3;
                                break;
                            case 4:
                                mInfo.analogInfo[i] = ClickPLC.SelectedPLC.remotePLCSettingJson.SystemMonitorAnalogValues.IO4;
                                break;
                            case 5:
                                mInfo.analogInfo[i] = ClickPLC.SelectedPLC.remotePLCSettingJson.SystemMonitorAnalogValues.IO5;
                                break;
                            case 6:
                                mInfo.analogInfo[i] = ClickPLC.SelectedPLC.remotePLCSettingJson.SystemMonitorAnalogValues.IO6;
                                break;
                            case 7:
                                mInfo.analogInfo[i] = ClickPLC.SelectedPLC.remotePLCSettingJson.SystemMonitorAnalogValues.IO7;
                                break;
                            case 8:
                                mInfo.analogInfo[i] = ClickPLC.SelectedPLC.remotePLCSettingJson.SystemMonitorAnalogValues.IO8;
                                break;
                        }
                    }
                }
                // i is the index of the first empty record, or 9 when all records are used.
                mInfo.nModuleCnt = (uint)i;
                var slotList = slotInfo.ToModuleList();
                var iPLCModules = mInfo.ToModuleList();
                // Slot modules go right after entry 0.
                iPLCModules.InsertRange(1, slotList);
                ModuleInfo.UpdateModuleInfo(iPLCModules);
                return iPLCModules;
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("FENVOTIXComm::GetModuleInformation Failed. " + ex.Message, "");
            }
            return null;
        }

        /// <summary>
        /// Reads 192 bytes at 0xC30 and decodes the first four 32-byte records. An ID of 0, or one
        /// whose low byte is 0xFF, marks a blank slot set to ModuleID.INVALID, and other IDs get
        /// bit 13 ORed in. The count is the last used slot + 1, so slots 0 and 2 in use give 3. The
        /// name is BitConverter's dash-separated hex text of 32 bytes, and analog settings are
        /// attached only to slots 0 and 1. Returns null on a failed read or an exception.
        /// </summary>
        public async System.Threading.Tasks.Task<ModuleInfo> GetSlotInformation()
        {
            try
            {
                uint nAdd = 0xC30;
                uint nSize = 192;
                byte[] pRData = await ReadSPD((int)nAdd, nSize);
                if (pRData == null)
                {
                    return null;
                }
                var mInfo = new ModuleInfo();
                int nCnt = 0;
                for (int i = 0; i < 4; i++)
                {
                    int n = i * 32;
                    mInfo.nModuleID[i] = pRData[0 + n];
                    if (mInfo.nModuleID[i] == 0 || (mInfo.nModuleID[i] & 0xFF) == 0xFF)
                    {
                        mInfo.bBlankPLUSIO[i] = true;
                        mInfo.nModuleID[i] = (uint)ModuleID.INVALID;
                    }
                    else
                    {
                        mInfo.nModuleID[i] |= (1 << 13);
                        nCnt = i + 1;
                        mInfo.nInputNo[i] = pRData[2 + n];
                        mInfo.nOutputNo[i] = pRData[3 + n];
                        mInfo.nAddressX[i] = (uint)((pRData[4 + n] << 8) | (pRData[5 + n]));
                        mInfo.nAddressY[i] = (uint)((pRData[6 + n] << 8) | (pRData[7 + n]));
                        mInfo.nFirmwareVersion[i] = (uint)(pRData[12 + n] << 24 | pRData[13 + n] << 16 | pRData[14 + n] << 8 | pRData[15 + n]);
                        mInfo.nModuleName[i] += BitConverter.ToString(pRData, 16 + n, 32);
                        if (i == 0)
                        {
                            mInfo.analogInfo[i] = ClickPLC.SelectedPLC.remotePLCSettingJson.SystemMonitorAnalogValues.Slot0;
                        }
                        else if (i == 1)
                        {
                            mInfo.analogInfo[i] = ClickPLC.SelectedPLC.remotePLCSettingJson.SystemMonitorAnalogValues.Slot1;
                        }
                    }
                }
                mInfo.nModuleCnt = (uint)nCnt;
                return mInfo;
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("FENVOTIXComm::GetSlotInformation Failed. " + ex.Message, "");
            }
            return null;
        }
        /// <summary>
        /// Run mode is mode 2 or 3 of the cached status; ReadModuleData reads live I/O bits only in
        /// that case.
        /// </summary>
        private bool isRunMode()
        {
            if (m_nPLCMode != 2 && m_nPLCMode != 3)
            {
                return false;
            }
            return true;
        }
        private bool isLowPower()
        {
            return (m_nFROMTypeNo & 0x10) != 0;
        }

        /// <summary>
        /// Refreshes one module's display data. In run mode, output (Y) and input (X) bits come
        /// from Read2 starting one past index * 100, or index * 20 for slot modules; otherwise all
        /// bits read as 0. Analog channels are read from DF memory and shown either as read or as
        /// physical values with units. LED states are then filled from those bits and, for the CPU,
        /// from 90 SC bits and the SD error code. Returns false when an analog or error read fails,
        /// or on an exception.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> ReadModuleData(ModuleData module, bool bScaled, int index, AnalogData analogData)
        {
            try
            {
                byte[] pWData = null;
                byte[] pRData = null;
                if (isRunMode())
                {
                    int modulestartaddress;
                    if (!module.module.IsSlot)
                    {
                        modulestartaddress = module.index * 100;
                    }
                    else
                    {
                        modulestartaddress = module.index * 20;
                    }
                    int address = modulestartaddress;
                    if (module.module.HasOutput)
                    {
                        pWData = await Read2("Y", address + 1, module.OutputCount) as byte[];
                    }
                    if (module.module.HasInput)
                    {
                        pRData = await Read2("X", address + 1, module.InputCount) as byte[];
                    }
                }
                else
                {
                    pWData = new byte[module.OutputCount];
                    pRData = new byte[module.InputCount];
                }

                if (module.analogInfo != null && module.analogInfo.ConfigData != null && module.analogInfo.ConfigData.Count > 0)
                {
                    var strAnalogData = new string[module.analogInfo.ConfigData.Count];
                    int i = 0;
                    foreach (var item in module.analogInfo.ConfigData)
                    {
                        // The digits after a two-character prefix give the DF address, so DF12
                        // gives 12.
                        string data = await Read("DF", Convert.ToInt32(item.address.Substring(2)), 1);
                        if (data == "" || data == "ERR")
                        {
                            return false;
                        }
                        if (!bScaled && ModuleInfo.moduleInfo.slots[index] != null)
                        {
                            // Input channels come first in the physical-value table, and outputs
                            // start at column 8. Example: with 4 inputs, channel 5 is an output at
                            // column 8 + 5 - 4 = 9. In this branch the value read from DF only
                            // serves to detect a failed read.
                            bool isInput = i < ModuleInfo.moduleInfo.slots[index].nINMax;
                            int currentindex = isInput ? i : (8 + i - ModuleInfo.moduleInfo.slots[index].nINMax);
                            double dValue = GetPhysicalValue(module, i, isInput, analogData.physicalValues[index, currentindex]);
                            // Module 0 is shown with two decimals and others with one.
                            if (index == 0)
                            {
                                strAnalogData[i] = dValue.ToString("0.00");
                            }
                            else
                            {
                                strAnalogData[i] = dValue.ToString("0.0");
                            }
                        }
                        else
                        {
                            strAnalogData[i] = data;
                        }
                        i++;
                    }
                    if (!bScaled)
                    {
                        // Units are appended only when there is exactly one per channel.
                        if (module.units != null && module.units.Count() == strAnalogData.Count())
                        {
                            for (int j = 0; j < strAnalogData.Count(); j++)
                            {
                                strAnalogData[j] += module.units[j];
                            }
                        }
                    }
                    module.analogValues = strAnalogData;
                    strAnalogData = null;
                }
                else
                {
                    module.analogValues = null;
                }
                byte[] pSData = null;
                if (module.module.IsCPU)
                {
                    pSData = await Read2("SC", 1, 90) as byte[];
                }
                int nINIndex = 0;
                int nOutIndex = 0;
                // LED_X and LED_Y entries take consecutive runs of the input and output bits in
                // list order; an entry that does not fit in what remains is left unchanged.
                foreach (var led in module.lstLEDs)
                {
                    switch (led.type)
                    {
                        case RemotePLC.Utilities.LEDType.SWITCH_MODE:
                        case RemotePLC.Utilities.LEDType.SWITCH_MODE2:
                            // Indices into the 90 SC bits: 9 for the switch, 10 run, 61 BT, 67 SD
                            // and 83 WLAN.
                            if (pSData != null && pSData.Length >= 90)
                            {
                                led.state[0] = pSData[9];
                            }
                            break;
                        case RemotePLC.Utilities.LEDType.LED_BT:
                            if (pSData != null && pSData.Length >= 90)
                            {
                                led.state[0] = pSData[61];
                            }
                            break;
                        case RemotePLC.Utilities.LEDType.LED_WLAN:
                            if (pSData != null && pSData.Length >= 90)
                            {
                                led.state[0] = pSData[83];
                            }
                            break;
                        case RemotePLC.Utilities.LEDType.LED_PWR:
                            led.state[0] = 1; //Power ON
                            break;
                        case RemotePLC.Utilities.LEDType.LED_RUN:
                            if (pSData != null && pSData.Length >= 90)
                            {
                                led.state[0] = pSData[10];
                            }
                            break;
                        case RemotePLC.Utilities.LEDType.LED_ERR:
                            // Error codes in E100 to E109 or E300 to E308 are fatal and light the
                            // LED steadily. E200 to E205, E310 to E384 and E401 to E424 are
                            // self-clearing and light it on alternate calls. All others leave it
                            // off.
                            var strErrData = await Read("SD", 1, 1);
                            if (strErrData == "" || strErrData == "ERR")
                            {
                                return false;
                            }
                            int nErrCode = string.IsNullOrEmpty(strErrData) ? 0 : Int32.Parse(strErrData);
                            if ((nErrCode >= (int)RemotePLC.Utilities.ErrorCode.E100
                                    && nErrCode < (int)RemotePLC.Utilities.ErrorCode.E110)
                                || (nErrCode >= (int)RemotePLC.Utilities.ErrorCode.E300
                                    && nErrCode <= (int)RemotePLC.Utilities.ErrorCode.E308))
                            {
                                nErrorMode = (int)Error.FATAL;
                            }
                            else if ((nErrCode >= (int)RemotePLC.Utilities.ErrorCode.E200
                                        && nErrCode <= (int)RemotePLC.Utilities.ErrorCode.E205)
                                     || (nErrCode >= (int)RemotePLC.Utilities.ErrorCode.E310
                                        && nErrCode <= (int)RemotePLC.Utilities.ErrorCode.E384)
                                     || (nErrCode >= (int)RemotePLC.Utilities.ErrorCode.E401
                                            && nErrCode <= (int)RemotePLC.Utilities.ErrorCode.E424))
                            {
                                nErrorMode = (int)Error.SELF_CLEARING;
                            }
                            else
                            {
                                nErrorMode = (int)Error.NON_FATAL;
                            }

                            // The toggle flips on every evaluation, so a self-clearing error
                            // blinks across successive refreshes.
                            led.state[0] = (byte)(nErrorMode == (int)Error.FATAL || (nErrorMode == (int)Error.SELF_CLEARING && bErrorToggle) ? 1 : 0);
                            bErrorToggle = !bErrorToggle;
                            break;
                        case RemotePLC.Utilities.LEDType.LED_X:
                            if (pRData != null && pRData.Length - nINIndex >= led.count)
                            {
                                Array.Copy(pRData, nINIndex, led.state, 0, led.count);
                                nINIndex += led.count;
                            }
                            break;
                        case RemotePLC.Utilities.LEDType.LED_Y:
                            if (pWData != null && pWData.Length - nOutIndex >= led.count)
                            {
                                Array.Copy(pWData, nOutIndex, led.state, 0, led.count);
                                nOutIndex += led.count;
                            }
                            break;
                        case RemotePLC.Utilities.LEDType.LED_SD:
                            if (pSData != null && pSData.Length >= 90)
                            {
                                led.state[0] = pSData[67];
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("FENVOTIXComm::ReadModuleData Failed. " + ex.Message, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Error class of the last LED_ERR evaluation and the blink phase; both persist between
        /// calls.
        /// </summary>
        private int nErrorMode;
        private bool bErrorToggle = true;

        /// <summary>
        /// Reads nCHCount big-endian 16-bit channel values from the block at 0x220, 32 bytes per
        /// slot. Example: slot 1 with 4 channels reads 8 bytes at 0x240. A failed read throws on
        /// the null array and returns null.
        /// </summary>
        public async System.Threading.Tasks.Task<ushort[]> GetAnalogPhysicalValue(int nSlot, int nCHCount)
        {
            try
            {
                uint nPos = 0x220;
                int bytesToRead = nCHCount * 2;
                int nStart = (int)nPos + nSlot * 32;
                var readData = await ReadSPD(nStart, (uint)bytesToRead);
                ushort[] data = new ushort[nCHCount];
                for (int i = 0; i < nCHCount; i++)
                {
                    int nHighIndex = i * 2;
                    int nLowIndex = nHighIndex + 1;
                    data[i] = (ushort)((readData[nHighIndex] << 8) | readData[nLowIndex]);
                }
                return data;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Same decoding as GetAnalogPhysicalValue, from the block at 0xCB0.
        /// </summary>
        public async System.Threading.Tasks.Task<ushort[]> GetIOPLUSAnalogPhysicalValue(int nSlot, int nCHCount)
        {
            try
            {
                uint nPos = 0xCB0;
                int bytesToRead = nCHCount * 2;
                int nStart = (int)nPos + nSlot * 32;
                var readData = await ReadSPD(nStart, (uint)bytesToRead);
                ushort[] data = new ushort[nCHCount];
                for (int i = 0; i < nCHCount; i++)
                {
                    int nHighIndex = i * 2;
                    int nLowIndex = nHighIndex + 1;
                    data[i] = (ushort)((readData[nHighIndex] << 8) | readData[nLowIndex]);
                }
                return data;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Converts a raw register value into engineering units for one channel. The converter's
        /// bit count comes from SCC_GetBit, using the input side for combined modules, and gives
        /// full scale 2^bits - 1. IO_C0_04RTD and IO_C0_04THM use signed or unsigned counts times
        /// the configured resolution, or a signal span. Other modules divide by counts per unit of
        /// their current or voltage span. Returns 0 for missing configuration or unparsable range
        /// or resolution text.
        /// </summary>
        private double GetPhysicalValue(ModuleData module, int index, bool bInput, double dRegValue)
        {
            if (module.analogInfo == null || module.analogInfo.ConfigData == null || module.analogInfo.ConfigData.Count <= index)
            {
                return 0;
            }

            int iModuleBits = 0;
            if (module.module.ID == ModuleID.IO_C0_04AD2DA_1 ||
                module.module.ID == ModuleID.IO_C0_04AD2DA_2 ||
                module.module.ID == ModuleID.CPUIO_C2_08D1_4VC ||
                module.module.ID == ModuleID.CPUIO_C2_08D2_4VC ||
                module.module.ID == ModuleID.CPUIO_C2_08DR_4VC ||
                module.module.ID == ModuleID.CPUIO_C2_08AR_4VC ||
                module.module.ID == ModuleID.CPUIO_C2_08D1_6C ||
                module.module.ID == ModuleID.CPUIO_C2_08D2_6C ||
                module.module.ID == ModuleID.CPUIO_C2_08DR_6C ||
                module.module.ID == ModuleID.CPUIO_C2_08AR_6C ||
                module.module.ID == ModuleID.CPUIO_C2_08D1_6V ||
                module.module.ID == ModuleID.CPUIO_C2_08D2_6V ||
                module.module.ID == ModuleID.CPUIO_C2_08DR_6V ||
                module.module.ID == ModuleID.CPUIO_C2_08AR_6V)
            {
                if (bInput)
                {
                    iModuleBits = SCC_GetBit(module.module.ID, false);
                }
                else
                {
                    iModuleBits = SCC_GetBit(module.module.ID, true);
                }
            }
            else
            {
                iModuleBits = SCC_GetBit(module.module.ID, true);
            }

            var configData = module.analogInfo.ConfigData[index];

            double maxVal = 0;
            double minVal = 0;
            double resolution = 0;
            if (!double.TryParse(configData.inputRangeMax, out maxVal) || !double.TryParse(configData.inputRangeMin, out minVal) || !double.TryParse(configData.resolution, out resolution))
            {
                return 0;
            }
            // Example: 12 bits give 4095 counts.
            double analogRange = Math.Pow(2, iModuleBits) - 1;

            double scale = analogRange / (maxVal - minVal);

            // The register value is truncated to 16 bits.
            ushort nRegValue = (ushort)dRegValue;
            double dPhysicalValue = 0;
            double dSignalMax = 5;
            double dSignalMin = 0;
            double dCountsPerUnit = 0;
            if (module.module.ID == ModuleID.IO_C0_04RTD)
            {
                if (configData.inputType == 0
                   || configData.inputType == 1
                   || configData.inputType == 2
                   || configData.inputType == 3
                   || configData.inputType == 4
                   || configData.inputType == 5)
                {
                    // Bit 15 set means a negative two's-complement value: 0xFFF6 becomes 0x0009 +
                    // 1 = 10, giving -10 * resolution.
                    if ((nRegValue & (1 << 15)) != 0)
                    {
                        nRegValue ^= 0xFFFF;
                        nRegValue += 1;
                        dPhysicalValue = nRegValue * resolution;
                        dPhysicalValue *= (-1);
                    }
                    else
                    {
                        dPhysicalValue = nRegValue * resolution;
                    }
                }
                else if (configData.inputType == 11
                         || configData.inputType == 12
                         || configData.inputType == 13)
                {
                    dPhysicalValue = nRegValue * resolution;
                }
                else if (configData.inputType == 14
                         || configData.inputType == 15)
                {
                    dPhysicalValue = nRegValue * resolution;
                }
                else
                {
                    dPhysicalValue = 0;
                }
            }
            else if (module.module.ID == ModuleID.IO_C0_04THM)
            {
                bool bNeg = false;
                switch (configData.inputType)
                {
                    case (int)RTDType.TYPE0000:
                    case (int)RTDType.TYPE0001:
                    case (int)RTDType.TYPE0010:
                    case (int)RTDType.TYPE0011:
                    case (int)RTDType.TYPE0100:
                    case (int)RTDType.TYPE0101:
                    case (int)RTDType.TYPE0110:
                    case (int)RTDType.TYPE0111:
                    case (int)RTDType.TYPE1000:
                        // Only these five types are signed; the rest of this group are read as
                        // unsigned.
                        if (configData.inputType == (int)RTDType.TYPE0000 ||
                               configData.inputType == (int)RTDType.TYPE0001 ||
                               configData.inputType == (int)RTDType.TYPE0010 ||
                               configData.inputType == (int)RTDType.TYPE0101 ||
                               configData.inputType == (int)RTDType.TYPE0111)
                        {
                            if ((nRegValue & (1 << 15)) != 0)
                            {
                                nRegValue ^= 0xFFFF;
                                nRegValue += 1;
                                bNeg = true;
                            }
                        }
                        dPhysicalValue = nRegValue * resolution;
                        if (bNeg)
                        {
                            dPhysicalValue *= (-1);
                        }
                        break;
                    case (int)RTDType.TYPE1010:
                    case (int)RTDType.TYPE1011:
                    case (int)RTDType.TYPE1100:
                    case (int)RTDType.TYPE1101:
                    case (int)RTDType.TYPE1110:
                    case (int)RTDType.TYPE1111:
                        // Types 1011, 1100 and 1110 have symmetric spans and may be negative,
                        // while 1010, 1101 and 1111 start at 0.
                        if (configData.inputType == (int)RTDType.TYPE1011 || configData.inputType == (int)RTDType.TYPE1100 || configData.inputType == (int)RTDType.TYPE1110)
                        {
                            if (configData.inputType == (int)RTDType.TYPE1011)
                            {
                                dSignalMin = -39.0625;
                                dSignalMax = 39.0625;
                            }
                            else if (configData.inputType == (int)RTDType.TYPE1100)
                            {
                                dSignalMin = -78.125;
                                dSignalMax = 78.125;
                            }
                            else if (configData.inputType == (int)RTDType.TYPE1110)
                            {
                                dSignalMin = -156.25;
                                dSignalMax = 156.25;
                            }
                            if ((nRegValue & (1 << 15)) != 0)
                            {
                                bNeg = true;
                                nRegValue ^= 0xFFFF;
                                nRegValue += 1;
                            }
                        }
                        if (configData.inputType == (int)RTDType.TYPE1010)
                        {
                            dSignalMin = 0;
                            dSignalMax = 39.0625;
                        }
                        else if (configData.inputType == (int)RTDType.TYPE1101)
                        {
                            dSignalMin = 0;
                            dSignalMax = 156.25;
                        }
                        else if (configData.inputType == (int)RTDType.TYPE1111)
                        {
                            dSignalMin = 0;
                            dSignalMax = 1.25;
                        }
                        // Counts per unit over the signal span: 16 bits over plus or minus 39.0625
                        // give 65535 / 78.125, about 838.8.
                        dCountsPerUnit = analogRange / (dSignalMax - dSignalMin);
                        dPhysicalValue = nRegValue / dCountsPerUnit;
                        if (bNeg)
                        {
                            dPhysicalValue *= (-1);
                        }
                        break;
                    // Unhandled types leave the value at 0.
                    default:
                        dSignalMin = 0;
                        dSignalMax = 0;
                        break;
                }
            }
            else
            {
                // Signal span per unit setting; an unmatched unit keeps the 0 to 5 default.
                switch (configData.unit)
                {
                    case (int)AnalogChannelSettingDefines.UNIT_0_TO_20MA:
                        dSignalMax = 20;
                        dSignalMin = 0;
                        break;
                    case (int)AnalogChannelSettingDefines.UNIT_4_TO_20MA:
                        dSignalMax = 20;
                        dSignalMin = 4;
                        break;
                    case (int)AnalogChannelSettingDefines.UNIT_0_TO_5V:
                        dSignalMax = 5;
                        dSignalMin = 0;
                        break;
                    case (int)AnalogChannelSettingDefines.UNIT_0_TO_10V:
                        dSignalMax = 10;
                        dSignalMin = 0;
                        break;
                }
                // Example: 12 bits on 0 to 10 V give 4095 / 10 = 409.5 counts per volt, so 2048
                // reads about 5.00. On 4 to 20 mA it is 4095 / 16, about 255.94, so 2048 reads
                // 8.00, then 12.00 after the offset below.
                dCountsPerUnit = analogRange / (dSignalMax - dSignalMin);
                dPhysicalValue = nRegValue / dCountsPerUnit;
            }

            // The 4 mA floor is added back after scaling, for any module whose unit is 4 to 20 mA.
            if (configData.unit == (int)AnalogChannelSettingDefines.UNIT_4_TO_20MA)
            {
                dPhysicalValue += 4;
            }

            return dPhysicalValue;
        }

        /// <summary>
        /// Converter resolution in bits per module type, 12 for anything not listed. Combined AD2DA
        /// modules use 12 bits for outputs and 13 for inputs.
        /// </summary>
        private int SCC_GetBit(ModuleID moduleID, bool blnOut)
        {
            int iBits = 0;
            switch (moduleID)
            {
                case ModuleID.IO_C0_04AD:
                case ModuleID.IO_C0_04AD_1:
                case ModuleID.IO_C0_08AD_1:
                    iBits = 13;
                    break;
                case ModuleID.IO_C0_04AD_2:
                case ModuleID.IO_C0_08AD_2:
                    iBits = 13;
                    break;
                case ModuleID.IO_C0_16ADH_1:
                case ModuleID.IO_C0_16ADH_2:
                    iBits = 16;
                    break;
                case ModuleID.IO_C0_04DA_1:
                case ModuleID.IO_C0_08DA_1:
                    iBits = 12;
                    break;
                case ModuleID.IO_C0_04DA_2:
                case ModuleID.IO_C0_08DA_2:
                    iBits = 12;
                    break;
                case ModuleID.IO_C0_16DAH_1:
                case ModuleID.IO_C0_16DAH_2:
                    iBits = 16;
                    break;
                case ModuleID.IO_C0_04THM:
                    iBits = 16;
                    break;
                case ModuleID.IO_C0_04RTD:
                    iBits = 16;
                    break;
                case ModuleID.IO_C0_04AD2DA_1:
                case ModuleID.IO_C0_04AD2DA_2:
                    {
                        if (blnOut)
                        {
                            iBits = 12;
                        }
                        else
                        {
                            iBits = 13;
                        }
                    }
                    break;
                default:
                    iBits = 12;
                    break;
            }
            return iBits;
        }

        /// <summary>
        /// Re-reads system status to get the project file size, big-endian at reply offsets 51 to
        /// 54, and the checksum, 4 bytes at 47 in host byte order, the same value ProcessRecvdData
        /// caches. When currentChecksum is nonzero and equals the received one, it returns size 0
        /// and true, meaning the existing copy can be kept. Otherwise it returns the received size
        /// and checksum with false. Failure or an exception returns 0, the passed checksum and
        /// false, with nothing logged.
        /// </summary>
        public async System.Threading.Tasks.Task<(int, uint, bool)> GetProjectFileSize(uint currentChecksum, bool bUseExistingData)
        {
            bUseExistingData = false;
            try
            {
                byte[] pWData = new byte[32];
                byte[] pRData = null;
                pWData[0] = 0x00;
                pWData[1] = 0x00;
                UInt32 responseSize = 55;

                bool bRet = false;
                int retry = RetryCount;
                while (retry-- > 0)
                {
                    setFunc(0x65);
                    setData(pWData, 2);
                    responseSize = 0x37;
                    Packet? datatosend = prepareSend();
                    if (datatosend != null && datatosend.IsValid)
                    {
                        Packet? response = await SendAndRecv(datatosend, responseSize);
                        if (response != null && response.IsValid)
                        {
                            pRData = response.data;
                            bRet = true;
                            break;
                        }
                    }
                    await Task.Delay(DelayBeforeRetry);
                }

                if (!bRet)
                {
                    return (0, currentChecksum, bUseExistingData);
                }
                int ProjectSize = 0;
                if (responseSize >= 0x37)
                {
                    ProjectSize = pRData[0 + 51] * 0x1000000;
                    ProjectSize += pRData[52] * 0x10000;
                    ProjectSize += pRData[53] * 0x100;
                    ProjectSize += pRData[54];
                    UInt32 receivedChecksum = BitConverter.ToUInt32(pRData, 47);
                    if (currentChecksum != 0 && currentChecksum == receivedChecksum)
                    {
                        bUseExistingData = true;
                        return (0, currentChecksum, bUseExistingData);
                    }

                    currentChecksum = receivedChecksum;
                }
                return (ProjectSize, currentChecksum, bUseExistingData);
            }
            catch (Exception ex)
            {
            }
            return (0, currentChecksum, bUseExistingData);
        }
        /// <summary>
        /// Downloads nProjectSizeInBytes bytes in chunks of up to 200, each a function 0x65 request
        /// of 4, 4, a big-endian address and a size. If reply byte 14 equals the requested size,
        /// the data is copied and progressfunc gets (total, done). Byte 14 of 4 waits 50 ms and
        /// repeats the chunk. A 15-byte reply or any other length waits 100 ms and counts an error.
        /// More than five errors in a row, or a chunk failing all attempts, returns null. Example:
        /// 450 bytes come as 200, 200, 50.
        /// </summary>
        public async System.Threading.Tasks.Task<byte[]> ReadProjectFile(int nProjectSizeInBytes, HelperFunc.ProgressDelegate progressfunc)
        {
            try
            {
                int nFileSize = nProjectSizeInBytes;
                byte[] pWData = new byte[32];
                byte[] pRData = new byte[255];
                int nAddress = 0;
                int nErr = 0;
                byte[] prjFile = new byte[nFileSize];
                while (nFileSize > 0)
                {
                    pWData = new byte[7];
                    pRData = new byte[255];

                    pWData[0] = 0x04;
                    pWData[1] = 0x04;
                    // Each division by a power of 256 cast to byte keeps one byte of the address,
                    // high byte first.
                    pWData[2] = (byte)(nAddress / 0x1000000);
                    pWData[3] = (byte)(nAddress / 0x10000);
                    pWData[4] = (byte)(nAddress / 0x100);
                    pWData[5] = (byte)nAddress;

                    int nDataSize = 0;

                    if (nFileSize >= 200)
                    {
                        nDataSize = 200;
                    }
                    else
                    {
                        nDataSize = (byte)nFileSize;
                    }

                    pWData[6] = (byte)nDataSize;
                    UInt32 responseSize = 0;
                    bool bRet = false;
                    int retry = RetryCount;
                    while (retry-- > 0)
                    {
                        setFunc(0x65);
                        setData(pWData, 7);
                        responseSize = (uint)(14 + nDataSize);
                        Packet? datatosend = prepareSend();
                        if (datatosend != null && datatosend.IsValid)
                        {
                            Packet? response = await SendAndRecv(datatosend, responseSize);
                            if (response != null && response.IsValid)
                            {
                                pRData = response.data;
                                // The length received, which is 15 when no data came back.
                                responseSize = response.length;
                                bRet = true;
                                break;
                            }
                        }
                        await Task.Delay(DelayBeforeRetry);
                    }

                    if (!bRet)
                    {
                        return null;
                    }

                    // Checked in this order, so a final chunk of exactly 4 bytes matches the data
                    // branch before the byte-14-equals-4 branch.
                    if (responseSize == 15)
                    {
                        await Task.Delay(100);
                        nErr++;
                    }
                    else if (pRData[14] == nDataSize)
                    {
                        Buffer.BlockCopy(pRData, 15, prjFile, nAddress, pRData[14]);
                        nAddress += pRData[14];
                        nFileSize -= pRData[14];
                        nErr = 0;

                        // nFileSize + nAddress stays equal to the total, so the first argument
                        // never changes.
                        progressfunc?.Invoke(nFileSize + nAddress, nAddress);
                    }
                    else if (pRData[14] == 4)
                    {
                        await Task.Delay(50);
                    }
                    else
                    {
                        await Task.Delay(100);
                        nErr++;
                    }


                    if (nErr > 5)
                    {
                        return null;
                    }
                }

                return prjFile;
            }
            catch
            {
                ErrorLogging.LogError("FENVOTIXComm::ReadProjectFile Failed.", "");
            }

            return null;
        }
        /// <summary>
        /// Checks and unwraps a received buffer in place. pLength holds the expected length,
        /// UInt32.MaxValue for any, and is set to the length after unwrapping. Returns 0 on
        /// success, -1 for a bad tag after decryption or an exception, -2 for a CRC mismatch and -3
        /// for a sequence mismatch in WiFi mode. Status replies, with 0x65 and 0 at offsets 12 and
        /// 13, also refresh the cached PLC fields.
        /// </summary>
        public int ProcessRecvdData(byte[] pData, int nRet, ref uint pLength)
        {
            int ret = 0;
            try
            {
                // An outer header, if present, is stripped and the length shortened by 14.
                if (CheckJSRPacket(pData, nRet))
                {
                    nRet -= 14;
                }

                // Decryption runs only when enough bytes arrived; a frame that already starts with
                // the three tag bytes is treated as plain.
                if (pLength == UInt32.MaxValue || pLength <= nRet)
                {
                    if (ret == 0 && m_isEnc && !m_isZeroKeyData)
                    {
                        if (pData[0] != 'K' || pData[1] != 'O' || pData[2] != 'P')
                        {
                            RSA.EncData(ref pData, nRet, m_commonKey);
                            if (pData[0] != 'K' || pData[1] != 'O' || pData[2] != 'P' || pData[3] != 'R')
                            {
                                ret = -1;
                            }
                        }
                    }
                }

                // The CRC check and status caching need an exact length match unless any length is
                // allowed, and key exchange skips both. The CRC covers nRet - 10 bytes from offset
                // 10, the size SetKOPR used.
                if (pLength == UInt32.MaxValue || pLength == nRet)
                {
                    if (ret == 0 && !m_isZeroKeyData)
                    {
                        UInt16 wCrc = Crc16Calculate2(pData.Skip(10).ToArray(), Convert.ToUInt16(nRet - 10));

                        if (pData[6] != (wCrc & 0xff) || pData[7] != (wCrc / 256))
                        {
                            ret = -2;
                        }

                        if (ret == 0 && pData[12] == 0x65 && pData[13] == 0x00 && pData[0] == 'K' && pData[1] == 'O' && pData[2] == 'P')
                        {
                            m_nPLCType = pData[15];
                            m_nPLCMode = pData[16];
                            m_nBootProgVer = pData[17];
                            m_nFROMTypeNo = pData[18];
                            // Binary version: nibble 3 and byte 5 give 773, the value CanEncrypted
                            // compares with 768.
                            m_nFirmwareVersion = (ushort)(((pData[19] & 0x0F) * 256) + pData[20]);
                            m_nFirmwareBuildVersion = (ushort)((pData[19] & 0xF0) / 16);
                            m_PrjFile4Checksum = BitConverter.ToUInt32(pData, 47);
                        }
                    }
                }
                pLength = (uint)nRet;
            }
            catch
            {
                ret = -1;
            }
            if (ret == 0 && Constant.APPMODE == Constant.AppMode.ModeWiFi)
            {
                // Only byte 4, the low byte of the sequence, is compared; m_nSeqNo never exceeds
                // 255, so that byte is the whole value.
                if (bValidateSeqNo && pData[4] != m_nSeqNo)
                {
                    ret = -3; //seq number not matching to send
                }
            }
            return ret;
        }
        /// <summary>
        /// Keep-alive loop for the selected PLC that runs until the session ends, its token is
        /// cancelled or a terminal state is reached. Each round handles any sleep/resume gap, logs
        /// in again if needed and uses a secure status read as the ping. A changed project checksum
        /// ends the loop with a project-change message. Three failed rounds lead to reconnect
        /// handling and finally a disconnect dialog, whose choice reconnects and starts a new loop
        /// or returns to the WiFi page. It always returns false.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> PLCPingStartThread()
        {
            // A token source is created only when none exists; the loop stops when the shared
            // source is set to null or this one is cancelled.
            if (ClickPLC.SelectedPLC._ctsPingThread == null)
            {
                ClickPLC.SelectedPLC._ctsPingThread = new CancellationTokenSource();
            }
            // This loop's own token: EndPing cancels it even when a newer loop has a token of its own.
            var ctsPing = ClickPLC.SelectedPLC._ctsPingThread;
            try
            {
                // Stays set while the loop runs and is cleared just before the disconnect dialog
                // is raised.
                Constant.bIsBackToBePerformed = true;
                bool bReturn = true;
                DateTime dtLastSuccess = DateTime.MinValue;
                // Rounds allowed to fail before timeout handling; reset to 3 after each success.
                int nRetries = 3;
                bool bLoginAgain = true;
                while (true)
                {
                    bool bPingOk = true;
                    if (ClickPLC.SelectedPLC == null || !ClickPLC.SelectedPLC.IsSessionActive || ClickPLC.SelectedPLC._ctsPingThread == null)
                    {
                        break;
                    }
                    if (ClickPLC.SelectedPLC != null && ctsPing.Token.IsCancellationRequested == true)
                    {
                        return false;
                    }

                    // The gap between app sleep and resume decides the action. Under 10 seconds it
                    // only logs, and 10 to 30 seconds forces a new login. 30 seconds or more drops
                    // the session, sets PingResume, sends ConnectionLost and leaves the loop.
                    if (Constant.dtLastSleepTime != DateTime.MinValue && Constant.dtLastResumeTime != DateTime.MinValue)
                    {
                        TimeSpan ts = Constant.dtLastResumeTime - Constant.dtLastSleepTime;
                        if (ts.TotalSeconds < 10)
                        {
                            ErrorLogging.LogError($"Ping Thread >> Returns within 10 seconds, communication continues as it is....", "");
                        }
                    }
                    if (Constant.dtLastSleepTime != DateTime.MinValue && Constant.dtLastResumeTime != DateTime.MinValue)
                    {
                        TimeSpan ts = Constant.dtLastResumeTime - Constant.dtLastSleepTime;
                        if (ts.TotalSeconds >= 10 && ts.TotalSeconds < 30)
                        {
                            ErrorLogging.LogError($"Ping Thread >> Returns within 10 to 30 seconds and login command is sent...", "");
                            bLoginAgain = true;
                        }
                    }
                    if (Constant.dtLastSleepTime != DateTime.MinValue && Constant.dtLastResumeTime != DateTime.MinValue)
                    {
                        TimeSpan ts = Constant.dtLastResumeTime - Constant.dtLastSleepTime;
                        if (ts.TotalSeconds >= 30)
                        {
                            IsSessionActive = false;
                            ClickPLC.APPSTATE = ClickPLC.AppState.PingResume;
                            ErrorLogging.LogError($"Ping Thread >> Returns after 30seconds, Reconnect or Logout popup is displayed...", "");
                            WeakReferenceMessenger.Default.Send(new MyMessage("ConnectionLost"));
                            break;
                        }
                    }
                    // Both times are cleared so a gap is handled only once.
                    Constant.dtLastSleepTime = Constant.dtLastResumeTime = DateTime.MinValue;
                    if (bLoginAgain)
                    {
                        // Single-attempt login; bLoginAgain stays set until one succeeds.
                        bPingOk = await ClickPLC.SelectedPLC.Login(NoRetries: true);
                        bLoginAgain = !bPingOk;
                    }
                    if (bPingOk)
                    {
                        // The status read serves as the ping and refreshes m_PrjFile4Checksum
                        // through ProcessRecvdData.
                        bPingOk = await ReadSystemStatus(true);
                    }
                    // A stored nonzero checksum that differs from the PLC's means a new project:
                    // the state becomes ProjectChanged, the UI is told and the loop ends. If a
                    // reconnect was in progress, its dialog is closed first and ProjChange is
                    // sent; otherwise ProjUpdated is sent.
                    if (bPingOk && AppSetting.CheckSum != 0 && m_PrjFile4Checksum != AppSetting.CheckSum)
                    {
                        if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
                        {
                            await Task.Delay(400);
                        }
                        ClickPLC.SelectedPLC.NewCheckSum = m_PrjFile4Checksum.ToString();
                        if (ClickPLC.APPSTATE == ClickPLC.AppState.Reconnecting)
                        {
                            ClickPLC.APPSTATE = ClickPLC.AppState.ProjectChanged;
                            WeakReferenceMessenger.Default.Send(new MyMessage("CloseReconnectDialogForcefully"));
                            await Task.Delay(400);
                            WeakReferenceMessenger.Default.Send(new MyMessage("ProjChange"));
                        }
                        else
                        {
                            ClickPLC.APPSTATE = ClickPLC.AppState.ProjectChanged;
                            WeakReferenceMessenger.Default.Send(new MyMessage("ProjUpdated"));
                        }
                        break;
                    }
                    else if (bPingOk && ClickPLC.APPSTATE == ClickPLC.AppState.Reconnecting)
                    {
                        WeakReferenceMessenger.Default.Send(new MyMessage("CloseReconnectDialogForcefully"));
                    }
                    // A failure counts down nRetries. If the last success is more than 3 seconds
                    // old, or there was none, the next round logs in again.
                    if (!bPingOk && !Constant.IsActionSheetVisible)
                    {
                        ClickPLC.APPSTATE = ClickPLC.AppState.PingFail;
                        nRetries--;
                        TimeSpan ts;
                        if (dtLastSuccess != DateTime.MinValue && (ts = DateTime.Now - dtLastSuccess).TotalSeconds <= 3)
                        {
                        }
                        else
                        {
                            bLoginAgain = true;
                        }
                    }
                    else
                    {
                        // Success: notify, restore Connected and restart data reads if the state
                        // had changed, then reset the counters.
                        WeakReferenceMessenger.Default.Send(new MyMessage("PingStatus"));
                        if (ClickPLC.APPSTATE != ClickPLC.AppState.Connected)
                        {
                            ClickPLC.APPSTATE = ClickPLC.AppState.Connected;
                            WeakReferenceMessenger.Default.Send(new MyMessage("StartReadDataFromPLC"));
                        }
                        dtLastSuccess = DateTime.Now;
                        nRetries = 3;
                        bReturn = true;
                        bLoginAgain = false;
                    }
                    // After three failures within 10 seconds of the last success, the state
                    // becomes Reconnecting, the Reconnecting message goes out once and the loop
                    // retries every 500 ms. nRetries stays below 1, so each later failure returns
                    // here until 10 seconds have passed.
                    if (nRetries < 1)
                    {
                        WeakReferenceMessenger.Default.Send(new MyMessage("PingTimeout"));
                        if (dtLastSuccess != DateTime.MinValue)
                        {
                            TimeSpan ts;
                            if ((ts = DateTime.Now - dtLastSuccess).TotalSeconds < 10)
                            {
                                ClickPLC.APPSTATE = ClickPLC.AppState.Reconnecting;
                                if (bReturn)
                                {
                                    WeakReferenceMessenger.Default.Send(new MyMessage("Reconnecting"));
                                    bReturn = false;
                                }
                                await Task.Delay(500);
                                continue;
                            }
                        }
                        if (ClickPLC.SelectedPLC.bIsReconnectDlgOpen)
                        {
                            WeakReferenceMessenger.Default.Send(new MyMessage("CloseReconnectDialogForcefully"));
                        }
                        Constant.bIsBackToBePerformed = false;
                        //If Action Sheet is displayed then dont send the disconnect notifiaction.
                        if (!Constant.IsActionSheetVisible)
                        {
                            if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
                            {
                                await Task.Delay(400);
                            }
                            // Waits in 100 ms steps for the user's dialog choice. Meanwhile the
                            // state is Reconnecting within 30 seconds of the last success and
                            // Disconnected after.
                            WeakReferenceMessenger.Default.Send(new MyMessage("ConnectionLost"));
                            bool bIsReconnectClicked = false;
                            while (true)
                            {
                                TimeSpan ts;
                                if (dtLastSuccess != DateTime.MinValue && (ts = DateTime.Now - dtLastSuccess).TotalSeconds <= 30)
                                {
                                    ClickPLC.APPSTATE = ClickPLC.AppState.Reconnecting;
                                }
                                else
                                {
                                    ClickPLC.APPSTATE = ClickPLC.AppState.Disconnected;
                                }
                                // After a failed reconnect attempt the dialog is closed and shown
                                // again.
                                if(nDisconnectDlgSelValue == -1 && bIsReconnectClicked)
                                {
                                    WeakReferenceMessenger.Default.Send(new MyMessage("CloseReconnectDialogForcefully"));
                                    await Task.Delay(400);
                                    WeakReferenceMessenger.Default.Send(new MyMessage("ConnectionLost"));
                                    bIsReconnectClicked = false;
                                }
                                if (nDisconnectDlgSelValue == 0 || nDisconnectDlgSelValue == 1)
                                {
                                    switch (nDisconnectDlgSelValue)
                                    {
                                        // Reconnect: re-establish the BLE link if it dropped, then
                                        // try a single login, falling back to a new session plus
                                        // login. On success the dialog is closed, the choice reset
                                        // and a new ping loop started, and this loop returns. On
                                        // failure a toast is shown and the wait continues.
                                        case 0:
                                            if (Constant.APPMODE == Constant.AppMode.ModeBLE && ClickPLC.SelectedPLC.BLEDevice.State != Plugin.BLE.Abstractions.DeviceState.Connected)
                                            {
                                                //Ask for reconnect 
                                                if (!await ClickPLC.SelectedPLC.objBLESPPAdapter.ConnectAsync(ClickPLC.SelectedPLC.BLEDevice))
                                                {
                                                    HelperFunc.ShowToast(AppResource.MessageID_32);
                                                    bIsReconnectClicked = true;
                                                    nDisconnectDlgSelValue = -1;
                                                    continue;
                                                }
                                            }
                                            {
                                                if (!await ClickPLC.SelectedPLC.Login(NoRetries: true))
                                                {
                                                    ECommResults ret = await ClickPLC.SelectedPLC.CreateSessionAndLogin();
                                                    if (ret != ECommResults.Login_OK)
                                                    {
                                                        //Ask for reconnect 
                                                        HelperFunc.ShowToast(AppResource.MessageID_32);
                                                        bIsReconnectClicked = true;
                                                        nDisconnectDlgSelValue = -1;
                                                        continue;
                                                    }
                                                    WeakReferenceMessenger.Default.Send(new MyMessage("CloseReconnectDialogForcefully"));
                                                    nDisconnectDlgSelValue = -1;
                                                    ClickPLC.SelectedPLC.BeginPing();
                                                    return false;
                                                }
                                                else
                                                {
                                                    WeakReferenceMessenger.Default.Send(new MyMessage("CloseReconnectDialogForcefully"));
                                                    nDisconnectDlgSelValue = -1;
                                                    ClickPLC.SelectedPLC.BeginPing();
                                                    return false;
                                                }
                                            }
                                        // Go back: the UI returns to the WiFi page and this loop
                                        // ends.
                                        case 1:
                                            WeakReferenceMessenger.Default.Send(new MyMessage("BackToWiFiPage"));
                                            nDisconnectDlgSelValue = -1;
                                            return false;
                                        default:
                                            break;
                                    }
                                    return false;
                                }
                                await Task.Delay(100);
                            }
                        }
                    }
                    else if (bPingOk == false)
                    {
                        await Task.Delay(100);
                        continue;
                    }
                    // Pause between rounds.
                    await Task.Delay(1000);
                }

            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("FENVOTIXComm::PLCPingStartThread failed. " + ex.Message, "");
            }
            return false;
        }
    }
}
