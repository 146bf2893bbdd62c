/*
 * Static helpers used across the app: a double clamp extension, byte and string utilities, and
 * toasts posted to the UI thread. It also reads the JSON and CSV files that
 * RemotePLCZipParser.Parse writes under RemotePLCZipParser.FileName, and gives ranges and hex text
 * per FENVOTIXHelper.DisplayType. Other helpers clear a folder, extract zips, keep per-device
 * credentials in SecureStorage keyed by MAC, and split PLC memory addresses into prefix and
 * number. Several helpers log failures through ErrorLogging and return null, false or an empty
 * string, while the four file readers rethrow them wrapped in a new Exception.
 */
using Microsoft.Maui.Devices;
using RemotePLC.ViewModels;
using System.Collections.Generic;
using CommunityToolkit.Maui.Alerts;
using System.Threading;
using Newtonsoft.Json;
using ICSharpCode.SharpZipLib.Zip;
using RemotePLC.Models.JsonData;
using Microsoft.Maui.Storage;
using RemotePLC.Models;
using RemotePLC.Models.SQLite;
using RemotePLC.FENVOTIXComm;

namespace RemotePLC.Utilities
{
    // This is a static class
    public static class ClampValue
    {
        /// <summary>
        /// If min exceeds max the result is always max, because Math.Min is applied last. For
        /// example, 5.0.Clamp(0, 3) gives 3 and -1.0.Clamp(0, 3) gives 0.
        /// </summary>
        public static double Clamp(this double self, double min, double max)
        {
            return Math.Min(max, Math.Max(self, min));
        }
    }
    public class HelperFunc
    {
        public delegate void ProgressDelegate(int total, int completed);
        // Safe way to get the index of the nth instance of a character
        public static int IndexOfNth(string str, char c, int n)
        {
            // n counts from 1, and each pass searches just past the previous hit. For "a,b,c" with
            // ',' and n = 2 the hits are 1 then 3, giving 3. n <= 0 returns -1, as does running
            // out of matches.
            int index = -1;

            for (int i = 0; i < n; i++)
            {
                index = str.IndexOf(c, index + 1);
                if (index == -1)
                    break;
            }
            return index;
        }
        public static byte[] TrimEnd(byte[] array)
        {
            // Only trailing zeros are removed: {1, 0, 2, 0, 0} becomes {1, 0, 2}. An empty or
            // all-zero array gives index -1 and so an empty array. Resize copies into a new array
            // when shrinking, so the caller's array keeps its length.
            int lastIndex = Array.FindLastIndex(array, b => b != 0);

            Array.Resize(ref array, lastIndex + 1);

            return array;
        }
        public static string ToReadableByteArray(byte[] bytes)
        {
            // Formats uppercase hex pairs joined by hyphens, e.g. {0x01, 0xAB} gives "01-AB".
            return BitConverter.ToString(bytes);
        }
        public static void ShowToast(string message)
        {
            try
            {
                // The toast is posted to the UI thread so background callers can use it, and the
                // method returns before the toast is shown.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    var cancellationTokenSource = new CancellationTokenSource();
                    var toast = CommunityToolkit.Maui.Alerts.Toast.Make(message, CommunityToolkit.Maui.Core.ToastDuration.Short, 14);
                    toast.Show(cancellationTokenSource.Token);
                    return;
                });
            }
            catch (Exception)
            {
            }
        }
        public static string GetBLEMACiOS(string identifier)
        {
            try
            {
                // Returns the last 12 characters of the first comma-separated part containing
                // "identifier". If no part matches the result is "", and a matching part shorter
                // than 12 characters throws inside the try, is logged, and also yields "".
                var parts = identifier.Split(',');

                foreach (var part in parts)
                {
                    if (part.Contains("identifier"))
                    {
                        return part.Substring(part.Length - 12);
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogging.LogError("HelperFunc::GetBLEMACiOS failed. " + e.Message);
            }

            return "";
        }
        public static RemotePLCJsonDataFinal ReadRemotePLCSettingJson(string sFolderPath)
        {
            try
            {
                string sJson;
                string sFilePath = sFolderPath + "/" + RemotePLCZipParser.FileName[(int)RemotePLCZipParser.FileTypes.RemotePLCSetting];
                // A missing file gives null rather than an error. Read or JSON failures are
                // rethrown as a new Exception that holds only the original message.
                if (File.Exists(sFilePath))
                {
                    using StreamReader r = new StreamReader(sFilePath);
                    sJson = r.ReadToEnd();
                    return JsonConvert.DeserializeObject<RemotePLCJsonDataFinal>(sJson);
                }
            }
            catch (Exception e)
            {
                throw new Exception("HelperFunc:ReadRemotePLCSettingJson failed. " + e.Message);
            }

            return null;
        }
        public static DataViewJsonDataFinal ReadDataViewJson(string sFolderPath)
        {
            try
            {
                string sJson;
                string sFilePath = sFolderPath + "/" + RemotePLCZipParser.FileName[(int)RemotePLCZipParser.FileTypes.RemotePLCDataView];
                // Same contract as the setting reader: null when the DataView file is absent, a
                // wrapped exception on failure.
                if (File.Exists(sFilePath))
                {
                    using StreamReader r = new StreamReader(sFilePath);
                    sJson = r.ReadToEnd();
                    return JsonConvert.DeserializeObject<DataViewJsonDataFinal>(sJson);
                }
            }
            catch (Exception e)
            {
                throw new Exception("HelperFunc:RetrieveDataViewFromJson failed. " + e.Message);
            }

            return null;
        }

        public static List<DataViewAddressSQLite> ReadAddressTableCsv(string sFolderPath)
        {
            try
            {
                string sCsv;
                string sFilePath = sFolderPath + "/" + RemotePLCZipParser.FileName[(int)RemotePLCZipParser.FileTypes.AddressTable];
                // There is no existence check here, so a missing address table surfaces as the
                // wrapped exception instead of null.
                using (StreamReader r = new StreamReader(sFilePath))
                {
                    sCsv = r.ReadToEnd();
                }

                // Rows must end in CRLF. A file with bare LF endings stays one entry, which
                // Skip(1) drops, so the list comes back empty. Blank lines are removed before the
                // header is skipped.
                return sCsv
                    .Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries) // "\r\n" for newline
                    .Skip(1) // skip the first row of header
                    .Select(x => DataViewAddressSQLite.GetAddressData(x)) // "," for column separator
                    .ToList();
            }
            catch (Exception e)
            {
                throw new Exception("HelperFunc:ReadAddressTableCsv failed. " + e.Message);
            }
        }

        public static List<QRDataSQLite> ReadQrCsv(string sFolderPath)
        {
            try
            {
                string sCsv;
                string sFilePath = sFolderPath + "/" + RemotePLCZipParser.FileName[(int)RemotePLCZipParser.FileTypes.QR];
                // Unlike the address table, a missing QR file returns null.
                if (File.Exists(sFilePath))
                {
                    using (StreamReader r = new StreamReader(sFilePath))
                    {
                        sCsv = r.ReadToEnd();
                    }
                    return sCsv
                        .Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries) // "\r\n" for newline
                        .Skip(1) // skip the first row of header
                        .Select(x => QRDataSQLite.GetQRData(x)) // "," for column separator
                        .ToList();
                }
            }
            catch (Exception e)
            {
                throw new Exception("HelperFunc:ReadQrCsv failed. " + e.Message);
            }

            return null;
        }
        public static void MqttDataRead(string sFolderPath)
        {
            // Replaces the selected PLC's whole mqttData with the parse result; nothing is merged
            // with the earlier values.
            ClickPLC.SelectedPLC.mqttData = CMqttFileParser.Parse(sFolderPath);
        }

        public static object MinRange(FENVOTIXHelper.DisplayType type)
        {
            // Each case returns a boxed value of a different type (short, int, float, ushort,
            // uint, and int 0 for any other type), so callers must unbox to the matching type.
            // Single.MinValue is the most negative float, about -3.4e38, not the smallest positive
            // one.
            switch (type)
            {
                case FENVOTIXHelper.DisplayType.INT:
                    return Int16.MinValue;
                case FENVOTIXHelper.DisplayType.INT2:
                    return Int32.MinValue;
                case FENVOTIXHelper.DisplayType.FLOAT:
                    return Single.MinValue;
                case FENVOTIXHelper.DisplayType.HEX:
                    return UInt16.MinValue;
                case FENVOTIXHelper.DisplayType.HEX2:
                    return UInt32.MinValue;
                default:
                    return 0;
            }
        }
        public static object MaxRange(FENVOTIXHelper.DisplayType type)
        {
            // Pairs with MinRange: HEX gives 65535 boxed as ushort, and INT gives 32767 boxed as
            // short.
            switch (type)
            {
                case FENVOTIXHelper.DisplayType.INT:
                    return Int16.MaxValue;
                case FENVOTIXHelper.DisplayType.INT2:
                    return Int32.MaxValue;
                case FENVOTIXHelper.DisplayType.FLOAT:
                    return Single.MaxValue;
                case FENVOTIXHelper.DisplayType.HEX:
                    return UInt16.MaxValue;
                case FENVOTIXHelper.DisplayType.HEX2:
                    return UInt32.MaxValue;
                default:
                    return 0;
            }
        }
        public static string DisplayTypeToString(FENVOTIXHelper.DisplayType type, object value)
        {
            switch (type)
            {
                case FENVOTIXHelper.DisplayType.INT:
                case FENVOTIXHelper.DisplayType.INT2:
                case FENVOTIXHelper.DisplayType.FLOAT:
                    return value.ToString();
                case FENVOTIXHelper.DisplayType.HEX:
                    // Unboxing needs value to be a boxed UInt16 here (UInt32 for HEX2); a boxed
                    // int throws InvalidCastException. 255 formats as "00FFh", and 4096 under HEX2
                    // as "00001000h".
                    return ((UInt16)value).ToString("X4") + "h";
                case FENVOTIXHelper.DisplayType.HEX2:
                    return ((UInt32)value).ToString("X8") + "h";
                default:
                    return "";
            }
        }

        public static void DeleteAllData(string path)
        {
            try
            {
                // Empties the folder but keeps the folder itself; a missing folder does nothing.
                if (!Directory.Exists(path)) return;

                var files = Directory.GetFiles(path);
                var directories = Directory.GetDirectories(path);

                foreach (var file in files)
                {
                    // Setting attributes to Normal first means a read-only flag does not block
                    // File.Delete.
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }
                foreach (var directory in directories)
                {
                    Directory.Delete(directory, true);
                }
            }
            catch (Exception e)
            {
                // A failure part-way leaves the earlier deletions done; the error is only logged.
                ErrorLogging.LogError("HelperFunc::DeleteAllData failed. " + e.Message);
            }
        }
        public static bool UnZip(string zipFilePath, string unzipFolderPath, string sPassword)
        {
            try
            {
                ZipEntry theEntry = new ZipEntry(Path.GetFileNameWithoutExtension(zipFilePath));
                using FileStream zipFileStream = new FileStream(zipFilePath, FileMode.Open, FileAccess.Read);

                using ZipInputStream zipInputStream = new ZipInputStream(zipFileStream);

                theEntry = zipInputStream.GetNextEntry();

                // The full target path with one trailing separator is the prefix every extracted
                // path must start with. Without the separator, a sibling folder such as "out2"
                // would pass a check against "out".
                string unzipFolderFullPath = Path.GetFullPath(unzipFolderPath + "/");
                if (!unzipFolderFullPath.EndsWith(Path.DirectorySeparatorChar))
                {
                    unzipFolderFullPath += Path.DirectorySeparatorChar;
                }

                // Extraction stops at the first entry that cannot be decompressed, and later
                // entries are not read.
                while (theEntry != null && theEntry.CanDecompress)
                {
                    // The password is set once an encrypted entry is reached and stays set for
                    // later entries.
                    if (theEntry.IsCrypted)
                    {
                        zipInputStream.Password = sPassword;
                    }
                    string unzipFilePath = unzipFolderPath + "/" + theEntry.Name;
                    // An entry whose resolved path leaves the target folder, such as "../x.txt",
                    // is skipped rather than failing the whole extraction.
                    if (!Path.GetFullPath(unzipFilePath).StartsWith(unzipFolderFullPath, StringComparison.Ordinal))
                    {
                        theEntry = zipInputStream.GetNextEntry();
                        continue;
                    }
                    // Creates the folders in the entry's path; directory entries stop here and
                    // write no file.
                    string unzipDirectory = Path.GetDirectoryName(unzipFilePath);

                    if (!Directory.Exists(unzipDirectory))
                    {
                        Directory.CreateDirectory(unzipDirectory);
                    }

                    if (theEntry.IsFile)
                    {
                        using FileStream outputStream = new FileStream(unzipFilePath, FileMode.Create, FileAccess.Write);
                        int size;
                        byte[] data = new byte[4096];
                        // Read returns 0 at the end of the current entry, and the final zero-byte
                        // Write has no effect.
                        do
                        {
                            size = zipInputStream.Read(data, 0, data.Length);
                            outputStream.Write(data, 0, size);
                        }
                        while (size > 0);


                        outputStream.Close();
                    }

                    theEntry = zipInputStream.GetNextEntry();
                }
                zipInputStream.Close();

                zipFileStream.Close();

                // Returns true even when the loop stopped early at an entry it could not
                // decompress; false only when an exception was logged.
                return true;
            }
            catch (Exception e)
            {
                ErrorLogging.LogError("HelperFunc::UnZip failed. " + e.Message);
            }
            return false;
        }
        public static async Task<LoginCredentials> GetLoginInformation(string MAC)
        {
            LoginCredentials loginCredentials = null;
            try
            {
                // Keys are MAC + "_AccountID" and MAC + "_Password", so each device has its own
                // pair. A missing key reads as null, and a failed read returns the object with
                // whatever fields were set before the error.
                loginCredentials = new LoginCredentials();
                loginCredentials.AccountName = await SecureStorage.Default.GetAsync(MAC + "_AccountID");
                loginCredentials.Password = await SecureStorage.Default.GetAsync(MAC + "_Password");
            }
            catch (Exception e)
            {
                ErrorLogging.LogError("HelperFunc::GetLoginInformation failed. " + e.Message);
            }
            return loginCredentials;
        }
        public static async Task SetLoginInformation(string MAC, LoginCredentials loginCredentials)
        {
            try
            {
                // A null argument clears this device's stored pair instead of saving one.
                if(loginCredentials != null)
                {
                    await SecureStorage.Default.SetAsync(MAC + "_AccountID", loginCredentials.AccountName);
                    await SecureStorage.Default.SetAsync(MAC + "_Password", loginCredentials.Password);
                }
                else
                {
                    SecureStorage.Default.Remove(MAC + "_AccountID");
                    SecureStorage.Default.Remove(MAC + "_Password");
                }
            }
            catch (Exception e)
            {
                ErrorLogging.LogError("HelperFunc::SetLoginInformation failed. " + e.Message);
            }
        }
        public static void DeleteLoginInformation()
        {
            try
            {
                // Removes every SecureStorage entry the app holds, for all devices, not just the
                // login keys.
                SecureStorage.Default.RemoveAll();
            }
            catch (Exception e)
            {
                ErrorLogging.LogError("HelperFunc::DeleteLoginInformation failed. " + e.Message);
            }
        }
        public static bool IsAccountNameReadOnly(string AccountName)
        {
            // The comparison is exact and case-sensitive, so "admin" is not read-only.
            return AccountName == "Admin";
        }
        public static bool ParseMemoryAddress(string memoryAddress, out string memory, out int address)
        {
            // Uppercasing makes the prefix match case-insensitive.
            string upperMemoryAddress = memoryAddress.ToUpper();
            memory = "";
            address = 0;

            int totalMemoryAddress = 16;
            // Order matters: longer names come before shorter ones with the same start ("XD"
            // before "X", "CTD" before "CT" before "C"), so the first hit at position 0 is the
            // longest prefix. The switch relies on the AddressType values matching these
            // positions.
            string[] memoryNames = new string[] { "XD", "X", "YD", "Y", "TXT", "TD", "T", "CTD", "CT", "C", "SC", "SD", "DD", "DH", "DF", "DS" };

            for (int index = 0; index < totalMemoryAddress; ++index)
            {
                // IndexOf finds a name anywhere, so hits not at 0 are passed over. For "CTD12",
                // "TD" and "T" match at 1 and are skipped until "CTD" matches at 0, giving memory
                // "CTD" and address 12.
                int i = upperMemoryAddress.IndexOf(memoryNames[index]);
                if (i != -1)
                {
                    // found a match. Now check if the position is at the beginning of the string
                    if(i == 0)
                    {
                        // Parse rules for memory and address
                        switch (index)
                        {
                            case (int)AddressType.X:
                            case (int)AddressType.Y:
                            case (int)AddressType.T:
                            case (int)AddressType.C:
                                memory = upperMemoryAddress.Substring(0, 1);
                                // The rest must be a whole integer. For "X1A", memory stays "X",
                                // address becomes 0 and the method returns false.
                                if(Int32.TryParse(upperMemoryAddress.Substring(1), out address))
                                {
                                    return true;
                                }
                                break;
                            case (int)AddressType.XD:
                            case (int)AddressType.YD:
                            case (int)AddressType.TD:
                            case (int)AddressType.CT:
                            case (int)AddressType.SC:
                            case (int)AddressType.SD:
                            case (int)AddressType.DD:
                            case (int)AddressType.DH:
                            case (int)AddressType.DF:
                            case (int)AddressType.DS:
                                memory = upperMemoryAddress.Substring(0, 2);
                                if (Int32.TryParse(upperMemoryAddress.Substring(2), out address))
                                {
                                    return true;
                                }
                                break;
                            case (int)AddressType.TXT:
                            case (int)AddressType.CTD:
                                memory = upperMemoryAddress.Substring(0, 3);
                                if (Int32.TryParse(upperMemoryAddress.Substring(3), out address))
                                {
                                    return true;
                                }
                                break;
                        }

                        // The first prefix found at position 0 ends the search even if its number
                        // failed to parse; shorter prefixes are not retried.
                        break;
                    }

                    // if false, keep going as we are not at the beginning of the string
                }
            }
            return false;
        }
    }
}
