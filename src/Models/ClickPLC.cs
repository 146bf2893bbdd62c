/*
 * Represents one PLC found while browsing. It holds the PLC's network or BLE identity and, once
 * connected, the comm layer, module data, project data and database for it. SelectedPLC and
 * APPSTATE are static and shared app-wide; AnalogData, for example, reaches the comm layer through
 * SelectedPLC. Connecting runs InitializeCommLayer, which picks an Ethernet or BLE transport from
 * Constant.APPMODE, then StartSession and Login. The read and write wrappers return empty, null or
 * false without calling the PLC when no active session exists. EndSession and OnLogout tear this
 * down. The project file read from the PLC is cached in a directory keyed by the clickID that
 * login returns.
 */
using Microsoft.Maui.Controls.Shapes;
using Plugin.BLE.Abstractions.Contracts;
using RemotePLC.FENVOTIXComm;
using RemotePLC.Models.JsonData;
using RemotePLC.Models.SQLite;
using RemotePLC.Utilities;
using RemotePLC.Utilities.Database;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using static RemotePLC.FENVOTIXComm.FENVOTIXHelper;
using static RemotePLC.Utilities.Constant;
using static RemotePLC.Utilities.HelperFunc;
using BLE;
using System.IO;

namespace RemotePLC.Models
{
    public class ClickPLC
    {
        public enum AppState
        {
            /// <summary>
            /// Reads require Connected. EndSession skips logout when the state is LoggedOut and
            /// skips ending the session when it is Disconnected.
            /// </summary>
            Connected, PingFail, Reconnecting, Disconnected,ProjectChanged,LoggedOut,PingResume,
        }
        public IDevice BLEDevice
        {
            get;
            set;
        }
        public BLESPPAdapter objBLESPPAdapter
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }
        public string IPAddress
        {
            get;
            set;
        }

        public string CPUName
        {
            get
            {
                return ModuleList.GetName(CPUID);
            }
        }

        public string MAC
        {
            get;
            set;
        }
        public byte Result
        {
            get;
            set;
        }

        public int DeviceNo
        {
            get;
            set;
        }
        public bool IsDHCP
        {
            get;
            set;
        }
        public string SubnetMask
        {
            get;
            set;
        }
        public string DefaultGateway
        {
            get;
            set;
        }
        public ModuleID CPUID
        {
            get;
            set;
        }
        public byte FWVerMajor
        {
            get;
            set;
        }
        public byte FWVerMinor
        {
            get;
            set;
        }
        public PLCMode PLCMode
        {
            get;
            set;
        }
        public ushort CPUStatus
        {
            get;
            set;
        }
        public bool PasswordLock
        {
            get;
            set;
        }

        public string NewCheckSum
        {
            get;
            set;
        }

        public LoginCredentials loginCredentials = new LoginCredentials();
        public ResourcesColor rc = new ResourcesColor();
        /// <summary>
        /// A single state for the whole app, not per PLC; it starts as LoggedOut, and EndSession
        /// sets it back to LoggedOut.
        /// </summary>
        public static ClickPLC.AppState APPSTATE=ClickPLC.AppState.LoggedOut;
        /// <summary>
        /// The PLC the app is working with. AnalogData's constructor reads its comm layer, and
        /// OnLogout sets it to null.
        /// </summary>
        public static ClickPLC SelectedPLC = null;

        public ImageSource ImgSrcBlinkButton { get; set; }
               
        /// <summary>
        /// Creates a new Command on every get, each bound to this PLC's BlinkButtonTapped.
        /// </summary>
        public System.Windows.Input.ICommand CmdBlinkButton { get => new Command(BlinkButtonTapped); }
        /// <summary>
        /// In WiFi mode, sends the blink request by IP and MAC and shows a toast. In BLE mode, the
        /// send runs on a background task that is not awaited, so no toast appears and the method
        /// returns before the send finishes. Exceptions thrown in this method are caught and
        /// dropped.
        /// </summary>
        private void BlinkButtonTapped()
        {
            try
            {
                FENVOTIXBroadcast objFENVOTIXBroadcast = new FENVOTIXBroadcast();
                if (Constant.APPMODE == AppMode.ModeWiFi)
                {
                    objFENVOTIXBroadcast.SendBlinkCommand(IPAddress, MAC);
                    ShowToast(Resources.AppResource.MessageID_50);
                }
                else
                {
                    Task.Run(async () =>
                    {
                        await objFENVOTIXBroadcast.SendBlinkCommandBLE(BLEDevice);
                    });
                }
            }
            catch (Exception exp)
            {
            }
        }

        public ClickPLC()
        {
            ImgSrcBlinkButton = ImageSource.FromFile("fluorescent_fill0_wght400_grad0_opsz.png");
        }
        public ClickPLC(String name, string ipaddress,ModuleID cpuid, String mac)
        {
            this.Name = name;
            this.IPAddress = ipaddress;
            this.CPUID = cpuid;
            this.MAC = mac;
            ImgSrcBlinkButton = ImageSource.FromFile("fluorescent_fill0_wght400_grad0_opsz.png");
        }

        public String AccountName
        {
            get
            {
                return loginCredentials.AccountName;
            }
        }

        public bool IsSessionActive
        {
            get
            {
                if(FenvotixComm != null)
                    return FenvotixComm.IsSessionActive;
                return false;
            }
        }

        public bool IsSessionResumable
        {
            get
            {
               // True whenever a comm object exists, even after its session has ended. Only
               // EndSession(true), a failed EndSession, or a failed login clears it.
               return FenvotixComm == null ? false : true;   
            }
        }

        public bool bIsReconnectDlgOpen;

        /// <summary>
        /// Set from the ID that a successful login returns. It names the project data directory, so
        /// before login it is 0.
        /// </summary>
        public ushort clickID;

        /// <summary>
        /// Filled by GetModuleInformation; AnalogData treats position 0 as the CPU.
        /// </summary>
        public List<ModuleData> lstModuleData;
        public AnalogData analogData;

        public static BLESPPAdapter browseBleAdapter=null;

        public List<DataViewAddressSQLite> addressTable;
        public List<QRDataSQLite> qrData;
        public RemotePLCJsonDataFinal remotePLCSettingJson;
        public DataViewJsonDataFinal dataViewJson;
        public MqttData mqttData;
        public Database DB;
        public bool IsAlertVisible;

        /// <summary>
        /// On Android, takes the last 12 characters of the Android ID; elsewhere, the text after
        /// the last '-'. Either way the text goes through StringToByteArray, so it must be hex
        /// digits; 12 digits give 6 bytes. CA1416, the platform-compatibility warning, is
        /// suppressed around these calls.
        /// </summary>
        public byte[] BLEMAC
        {
            get
            {
#pragma warning disable CA1416
                string? id = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);

                return StringToByteArray(DeviceInfo.Current.Platform == DevicePlatform.Android ? id.Substring(id.Length - 12) : id.Substring(id.LastIndexOf('-') + 1));
#pragma warning restore CA1416
            }
        }
        public string BLEMACString
        {
            get
            {
                // On Android the native device's text is returned as is; other platforms pass it
                // through HelperFunc.GetBLEMACiOS.
                if (DeviceInfo.Current.Platform == DevicePlatform.Android)
                {
                    return BLEDevice.NativeDevice.ToString();
                }
                else
                    return HelperFunc.GetBLEMACiOS(BLEDevice.NativeDevice.ToString());
            }

        }

        /// <summary>
        /// Turns each pair of hex digits into one byte, so "0A1B" gives 0x0A, 0x1B. An odd digit
        /// count makes the last Substring throw.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                .Where(x => x % 2 == 0)
                .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                .ToArray();
        }
        /// <summary>
        /// Creates a new Database, replacing any previous one, and waits for its setup.
        /// </summary>
        public async Task CreateDB()
        {
            DB = new Database();
            await DB.CreateDB();

        }
    
        public FENVOTIXComm.FENVOTIXComm FenvotixComm;

        public CancellationTokenSource? _ctsPingThread=null;

        /// <summary>
        /// Replaces any existing comm object with a new one for the current mode. It does not start
        /// a session and always returns true.
        /// </summary>
        public bool InitializeCommLayer()
        {
            if (Constant.APPMODE == AppMode.ModeWiFi)
            {
                FenvotixComm = new EtherFENVOTIX(IPAddress,true);
            }
            else
                FenvotixComm = new BleFENVOTIX(true);
            
            return true;
        }
        /// <summary>
        /// Builds a new comm layer, calls StartSession, then logs in with the stored credentials. A
        /// failed start returns its result unchanged. A failed login ends the session with a reset,
        /// leaving FenvotixComm null, and returns Login_NG.
        /// </summary>
        public  async Task<FENVOTIXComm.FENVOTIXComm.ECommResults> CreateSessionAndLogin()
        {
            InitializeCommLayer();
            FENVOTIXComm.FENVOTIXComm.ECommResults ret=await FenvotixComm.StartSession();
            if (ret != FENVOTIXComm.FENVOTIXComm.ECommResults.StartSession_OK)
                return ret;
            
            if(!(await Login()))
            {
                await EndSession(true);
                return FENVOTIXComm.FENVOTIXComm.ECommResults.Login_NG;
            }
            return FENVOTIXComm.FENVOTIXComm.ECommResults.Login_OK;
        }

        /// <summary>
        /// Uses loginCredentials, so they must be filled in before this is called.
        /// </summary>
        public async Task<bool> Login(bool NoRetries=false)
        {
            return await AuthenticateUser(loginCredentials.AccountName, loginCredentials.Password, NoRetries);            
        }

        public void BeginPing()
        {
            // Stops a ping loop still running; the comm layer's new loop makes a token of its own.
            EndPing();
            FenvotixComm.PLCPingStartThread();
            
        }

        public void EndPing()
        {
            if (_ctsPingThread != null)
                _ctsPingThread.Cancel();
            _ctsPingThread = null;
        }

        /// <summary>
        /// Logs out unless already LoggedOut, and ends the session unless Disconnected, in which
        /// case the result stays false. It then sets APPSTATE to LoggedOut and stops the ping loop.
        /// bResetComm drops the comm object, so the next connect builds a new one.
        /// </summary>
        public async Task<bool> EndSession(bool bResetComm=false)
        {
            try
            {
                Boolean bRet=false;
                
                if(APPSTATE!=AppState.LoggedOut)
                    await FenvotixComm.Logout();
                if (APPSTATE != AppState.Disconnected)
                    bRet=await FenvotixComm.EndSession();

                APPSTATE = AppState.LoggedOut;
                EndPing();

                if (bResetComm)
                {
                    FenvotixComm = null;
                }
                
                
                return bRet;
            }
            catch (Exception exp)
            {
                // On any failure, the state and comm object are both reset, whatever bResetComm
                // says.
                APPSTATE = AppState.LoggedOut;
                FenvotixComm = null;
                ErrorLogging.LogError("ClickPLC::EndSession Failed. " + exp.Message, "End Session Failed");
                return false;
            }
        }
        public async Task<bool> Write(MonitorItem item)
        {
            // Writes need only an active session, whereas most reads also require APPSTATE to be
            // Connected.
            return (FenvotixComm != null && FenvotixComm.IsSessionActive && await FenvotixComm.Write(item)); 
        }
        public async Task<bool> Write(string memoryType, int startAddress, int length,string value)
        {
            return (FenvotixComm != null && FenvotixComm.IsSessionActive && await FenvotixComm.Write(memoryType, startAddress,length,value));
        }
        public async Task<string?> Read(string memoryType, int startAddress, int length)
        {
            // Returns an empty string, not null, when there is no active, connected session.
            return (FenvotixComm != null && FenvotixComm.IsSessionActive && APPSTATE==AppState.Connected) ? await FenvotixComm.Read(memoryType, startAddress, length) : "";
        }

        public async Task<dynamic?> Read2(string memoryType, int startAddress, int length)
        {
            return (FenvotixComm != null && FenvotixComm.IsSessionActive && APPSTATE == AppState.Connected) ? await FenvotixComm.Read2(memoryType, startAddress, length) : null;
        }

        public async Task<List<PLCError>?> ReadErrorHistory()
        {
            return (FenvotixComm != null && FenvotixComm.IsSessionActive && APPSTATE == AppState.Connected) ? await FenvotixComm.ReadErrorHistory() : null;
        }
        public async Task<bool> ClearErrorHistory()
        {
            return (FenvotixComm != null && FenvotixComm.IsSessionActive) && await FenvotixComm.ClearErrorHistory();
        }
        public async Task<PLCInformation> ReadPLCInformation()
        {
            return (FenvotixComm != null && FenvotixComm.IsSessionActive && APPSTATE == AppState.Connected) ? await FenvotixComm.ReadPLCInformation() : null;
        }

        /// <summary>
        /// Declared async void, so callers cannot await it or catch its exceptions; failures are
        /// logged instead. The finally block always runs: in BLE mode it disconnects the selected
        /// device, then it sets SelectedPLC to null and raises Constant.bIsBackToBePerformed.
        /// </summary>
        public static async void OnLogout()
        {
            
            try
            {
                await SelectedPLC.EndSession();
                if (ClickPLC.SelectedPLC != null && ClickPLC.SelectedPLC.DB != null)
                {
                    ClickPLC.SelectedPLC.DB.DBClose(); ;
                }
            }
            catch (Exception exp)
            {
                ErrorLogging.LogError("ClickPLC::OnLogout failed. " + exp.Message);
            }
            finally
            {
                if (Constant.APPMODE == AppMode.ModeBLE)
                {
                    if (ClickPLC.SelectedPLC != null)
                        await ClickPLC.SelectedPLC.objBLESPPAdapter.DisconnectAsync( ClickPLC.SelectedPLC.BLEDevice);
                }
                ClickPLC.SelectedPLC = null;
                Constant.bIsBackToBePerformed = true;       //screen should go back to login
            }
        }


        /// <summary>
        /// Fetches the module list and builds AnalogData from it; any exception returns false. If
        /// the fetch succeeds but AnalogData's constructor throws, lstModuleData has already been
        /// replaced while analogData keeps its old value.
        /// </summary>
        public async Task<bool> GetModuleInformation()
        {
            if (FenvotixComm != null && FenvotixComm.IsSessionActive)
            {
                try
                {
                    this.lstModuleData = await FenvotixComm.GetModuleInformation();
                    this.analogData = new AnalogData(this.lstModuleData);
                    return true;
                }
                catch {
                }
            }
            return false;
        }
        public async Task<bool> ReadModuleData(ModuleData module, bool bScaled, int index, AnalogData analogData)
        {
            return (FenvotixComm != null && FenvotixComm.IsSessionActive && APPSTATE==AppState.Connected)? await FenvotixComm.ReadModuleData(module, bScaled, index, analogData): false;
        }

        /// <summary>
        /// Returns the project file path and whether a cached copy was used. Throws if no session
        /// is active, or if the download fails or comes back at the wrong length.
        /// </summary>
        public async Task<(string,bool)> ReadPLCData(bool bUseExisting, HelperFunc.ProgressDelegate progressfunc)
        {
            // The caller's value is overwritten, so the reuse decision comes only from
            // GetProjectFileSize.
            bUseExisting = false;
            if (FenvotixComm != null && FenvotixComm.IsSessionActive)
            {
                bool isDataPresent = IsDataPresent();
                 // GetProjectFileSize receives the stored checksum only when a cached file exists,
                 // otherwise 0. It returns the size, the checksum to keep and the reuse flag.
                 uint currentChecksum = isDataPresent ? AppSetting.CheckSum:  0;
                 
                (int nProjectSizeInBytes, currentChecksum, bUseExisting) = await FenvotixComm.GetProjectFileSize(currentChecksum,bUseExisting);
                
                if(bUseExisting)
                {
                    //return existing data
                    return (DirectoryPath +"/data.lzi",bUseExisting);
                }

                if (nProjectSizeInBytes > 0)
                {
                    byte[]? data = await FenvotixComm.ReadProjectFile(nProjectSizeInBytes, progressfunc);
                    if (data != null && data.Length == nProjectSizeInBytes)
                    {
                        if (!bUseExisting)
                        {
                            // The old data and checksum are cleared before the new checksum is
                            // saved and the file is written.
                            ClearPLCData();
                            AppSetting.CheckSum = currentChecksum;
                        }
         
                        File.WriteAllBytes(DirectoryPath + "/data.lzi", data);
                        return (DirectoryPath + "/data.lzi", bUseExisting);
                    }
                }
            }
            throw new Exception("Failed to Read Project from PLC.");
        }

        public string DirectoryPath {
            get
            {
                try
                {

                    // One directory per clickID under the PLC data directory; any error is logged
                    // and gives null.
                    return System.IO.Path.Combine(Database.PLCDataDirectory(), clickID.ToString()); 
                }
                catch (Exception exx)
                {
                    ErrorLogging.LogError("ClickPLC::DirectoryPath failed. " + exx.Message);
                    return null;
                }

            }

        }
        public bool IsDataPresent()
        {
            return File.Exists(DirectoryPath + @"/data.lzi");
        }
        public void ClearPLCData()
        {
            try
            {   
                HelperFunc.DeleteAllData(DirectoryPath);
                AppSetting.ClearChecksum(this);
            }
            catch (Exception exx)
            {
                ErrorLogging.LogError("ClickPLC::ClearPLCData failed. " + exx.Message);
            }
        }


        /// <summary>
        /// Works only with an active session. A successful login stores the returned ID in clickID,
        /// which selects the project data directory.
        /// </summary>
        public async Task<bool> AuthenticateUser(string accountName, string password, bool NoRetries = false)
        {

            if (FenvotixComm != null && FenvotixComm.IsSessionActive)
            {
                (bool ack, ushort id) = await FenvotixComm.Login(accountName, password, NoRetries);
                if (!ack)
                    return false;

                clickID = id;
                return true;
            }
            else
                return false;
        }




    }
}
