/*
 * Stores per-device app settings in MAUI Preferences, with each key built from a PLC. The data
 * view type and the three QR feedback flags are keyed by ClickPLC.SelectedPLC.AccountName plus a
 * fixed suffix. The checksum is keyed by the PLC's clickID plus "CheckSum", and a comma-terminated
 * list of the PLCs' MAC values sits under the shared key "MAC". All accessors except
 * BroadcastAddress and ClearChecksum read SelectedPLC, so one must be selected first. Any
 * exception is logged and swallowed: setters then store nothing and getters return their default
 * (-1, true for vibration, false for sound and light, 0 for the checksum).
 */
using Microsoft.Maui.Controls;
using RemotePLC.Utilities;

namespace RemotePLC.Models
{
    public class AppSetting
    {
        /// <summary>
        /// Per account; -1 means nothing is stored for the selected account or the read failed.
        /// </summary>
        public static int DataViewViewType
        {
            get { return GetDataViewType(); }
            set { SaveDataViewType(value); }
        }

        /// <summary>
        /// Defaults to true when unset, unlike QRSound and QRLight, which default to false.
        /// </summary>
        public static bool QRVibration
        {
            get { return GetDataQRVibration(); }
            set { SaveDataQRVibration(value); }
        }

        /// <summary>
        /// Stored under the suffix "QrSound", not "QRSound", so any other reader of this setting
        /// must use that exact spelling.
        /// </summary>
        public static bool QRSound
        {
            get { return GetDataQrSound(); }
            set { SaveDataQRSound(value); }
        }

        public static bool QRLight
        {
            get { return GetDataQRLight(); }
            set { SaveDataQRLight(value); }
        }

        /// <summary>
        /// Keyed by clickID rather than AccountName, so selecting any PLC with the same clickID
        /// reads and writes the same entry.
        /// </summary>
        public static uint CheckSum
        {
            get { return GetChecksum(); }
            set { SetChecksum(value); }
        }

        // Where browse and blink are broadcast; a run on one machine points it at its test host.
        public static string BroadcastAddress
        {
            // The key is the property name, and the default is the limited broadcast address; this
            // class has no setter for it.
            get { return Preferences.Get(nameof(BroadcastAddress), "255.255.255.255"); }
        }
        static void SaveDataViewType(int dataViewViewType)
        {
            try
            {
                Preferences.Set(ClickPLC.SelectedPLC.AccountName + "DataView", dataViewViewType);
            }
            catch (Exception exc)
            {
                ErrorLogging.LogError($"AppSetting::{System.Reflection.MethodBase.GetCurrentMethod().Name} failed. " + exc.Message, "");
            }
        }

        static int GetDataViewType()
        {
            try
            {
                // The key is checked first so that an unset value falls through to the -1 below;
                // the Get default of -1 matches it.
                if (Preferences.ContainsKey(ClickPLC.SelectedPLC.AccountName + "DataView"))
                {
                    return Preferences.Get(ClickPLC.SelectedPLC.AccountName + "DataView", -1);
                }
            }
            catch (Exception exc)
            {
                ErrorLogging.LogError($"AppSetting::{System.Reflection.MethodBase.GetCurrentMethod().Name} failed. " + exc.Message, "");
            }

            return -1;

        }

        static void SaveDataQRVibration(bool QrVibration)
        {
            try
            {
                Preferences.Set(ClickPLC.SelectedPLC.AccountName + "QRVibration", QrVibration);
            }
            catch (Exception exc)
            {
                ErrorLogging.LogError($"AppSetting::{System.Reflection.MethodBase.GetCurrentMethod().Name} failed. " + exc.Message, "");
            }
        }
        static bool GetDataQRVibration()
        {
            try
            {
                if (Preferences.ContainsKey(ClickPLC.SelectedPLC.AccountName + "QRVibration"))
                {
                    return Preferences.Get(ClickPLC.SelectedPLC.AccountName + "QRVibration", true);
                }
            }
            catch (Exception exc)
            {
                ErrorLogging.LogError($"AppSetting::{System.Reflection.MethodBase.GetCurrentMethod().Name} failed. " + exc.Message, "");
            }

            return true;

        }

        static void SaveDataQRSound(bool QrSound)
        {
            try
            {
                Preferences.Set(ClickPLC.SelectedPLC.AccountName + "QrSound", QrSound);
            }
            catch (Exception exc)
            {
                ErrorLogging.LogError($"AppSetting::{System.Reflection.MethodBase.GetCurrentMethod().Name} failed. " + exc.Message, "");
            }
        }
        static bool GetDataQrSound()
        {
            try
            {
                if (Preferences.ContainsKey(ClickPLC.SelectedPLC.AccountName + "QrSound"))
                {
                    return Preferences.Get(ClickPLC.SelectedPLC.AccountName + "QrSound", false);
                }
            }
            catch (Exception exc)
            {
                ErrorLogging.LogError($"AppSetting::{System.Reflection.MethodBase.GetCurrentMethod().Name} failed. " + exc.Message, "");
            }

            return false;

        }

        static void SaveDataQRLight(bool QRLight)
        {
            try
            {
                Preferences.Set(ClickPLC.SelectedPLC.AccountName + "QRLight", QRLight);
            }
            catch (Exception exc)
            {
                ErrorLogging.LogError($"AppSetting::{System.Reflection.MethodBase.GetCurrentMethod().Name} failed. " + exc.Message, "");
            }
        }

        static bool GetDataQRLight()
        {
            try
            {
                if (Preferences.ContainsKey(ClickPLC.SelectedPLC.AccountName + "QRLight"))
                {
                    return Preferences.Get(ClickPLC.SelectedPLC.AccountName + "QRLight", false);
                }
            }
            catch (Exception exc)
            {
                ErrorLogging.LogError($"AppSetting::{System.Reflection.MethodBase.GetCurrentMethod().Name} failed. " + exc.Message, "");
            }

            return false;
        }

        public static void SetChecksum(uint CheckSum)
        {
            try
            {
                // Zero is never stored because GetChecksum uses 0 for "no value"; setting 0 leaves
                // any earlier checksum and the MAC list as they were.
                if (CheckSum != 0)
                {
                    // Preferences has no uint overload, so the value goes in as a long; every uint
                    // fits, e.g. 4000000000 round-trips unchanged through GetChecksum's cast.
                    Preferences.Set((ClickPLC.SelectedPLC.clickID).ToString() + "CheckSum", (long)CheckSum);

                    string Macs = "";
                    if (Preferences.ContainsKey("MAC"))
                        Macs = Preferences.Get("MAC", "");

                    // Each MAC is stored with a trailing comma, so the list is searched for MAC
                    // plus ",". Example: list "X," and MAC "Y" becomes "X,Y,", and a second call
                    // with "Y" adds nothing.
                    if (!Macs.Contains(ClickPLC.SelectedPLC.MAC + ","))
                    {
                        Macs = Macs + ClickPLC.SelectedPLC.MAC + ",";
                        Preferences.Set("MAC", Macs);
                    }

                }


            }
            catch (Exception exc)
            {
                ErrorLogging.LogError($"AppSetting::{System.Reflection.MethodBase.GetCurrentMethod().Name} failed. " + exc.Message, "");
            }
        }
        public static uint GetChecksum()
        {
            uint CheckSum = 0;
            try
            {
                if (Preferences.ContainsKey((ClickPLC.SelectedPLC.clickID).ToString() + "CheckSum"))
                {
                    // Preferences take no uint, so the value is stored as a long and cast back here.
                    CheckSum = (uint)Preferences.Get((ClickPLC.SelectedPLC.clickID).ToString() + "CheckSum", (long)CheckSum);
                }

                return CheckSum;
            }
            catch (Exception exc)
            {
                ErrorLogging.LogError($"AppSetting::{System.Reflection.MethodBase.GetCurrentMethod().Name} failed. " + exc.Message, "");
            }
            return CheckSum;
        }

        /// <summary>
        /// Works on the passed plc, not SelectedPLC, and removes only its checksum; the MAC list
        /// keeps that PLC's entry.
        /// </summary>
        public static void ClearChecksum(ClickPLC plc)
        {
            try
            {
                if (Preferences.ContainsKey((plc.clickID).ToString() + "CheckSum"))
                {
                    Preferences.Remove((plc.clickID).ToString() + "CheckSum");
                }
            }
            catch (Exception exc)
            {
                ErrorLogging.LogError($"AppSetting::{System.Reflection.MethodBase.GetCurrentMethod().Name} failed. " + exc.Message, "");
            }
        }
    }
}
