/*
 * A view model backs the popup that shows or edits one monitored PLC item. Each keystroke passes
 * to EntryValueChanged, which runs it through CheckValueIsValid; that returns either the new text
 * or the previous text, and since EntryNewValue notifies, a rejected keystroke is pushed back into
 * the entry. The parsed value is then checked against the item's min and max, cast to the width of
 * its display type, and the tick image turns green or red. OnCommandOK reads that image as its
 * validity gate, stores the value or an ON/OFF bit into selectedItem and, when the button reads
 * "Write", sends it to the PLC.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RemotePLC.FENVOTIXComm;
using RemotePLC.Models;
using RemotePLC.Utilities;
using RemotePLC.Resources;
using System.Text;
using System.Windows.Input;
using System.Runtime.ConstrainedExecution;
using static RemotePLC.FENVOTIXComm.FENVOTIXHelper;
using static RemotePLC.Utilities.GetCurrentTheme;
using static RemotePLC.Utilities.ColorCodes;
using System.Text.RegularExpressions;
using static RemotePLC.Utilities.Constant;
using static RemotePLC.Utilities.ErrorLogging;
using System.Globalization;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Devices;

namespace RemotePLC.PopupViewModels
{
    /// <summary>
    /// Only some properties raise PropertyChanged; those with plain setters (switch, hex-only, tick
    /// visibility, keyboard, view-2 entries, login label) give bindings no notice when assigned
    /// later.
    /// </summary>
    public class DataViewEditPopupVM : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string caller = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(caller));

        /// <summary>
        /// Raises PropertyChanged only when Equals finds the new value different, and returns
        /// whether it did.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T newValue, [CallerMemberName] string propertyName = null)
        {
            if (!Equals(field, newValue))
            {
                field = newValue;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                return true;
            }
            return false;
        }

        /// <summary>
        /// The handlers here read selectedItem, not this property; OnCommandOK declares a local of
        /// the same name that hides it inside that method.
        /// </summary>
        public MonitorItem monitorItem { get; set; }
        string _txtBtnOnBulkOrEdit;
        ImageSource _imgSrcClose;
        bool _IsVisibleDataEditViewPopupPortrait, _isVisibleDataEditViewPopupLndscpe, _isVisibleDataViewPopup, _isVisibleEntryNewValue,
            _isSwitchWriteValueToggled, _isSwitchWriteValueVisible, _isVisibleEnrtyNewValueHexOnly;
        ImageSource _imgValidTick;
        string _entryNewValue;
        bool _isVisibleInvalidTick, _isVisibleValidTick, _isVisibleGridIfAddressText;
        Keyboard _entryKeyboard;
        string _entryRange;
        /// <summary>
        /// Must be set before typing or pressing OK: EntryValueChanged does nothing while it is
        /// null, and OnCommandOK reads its display type directly.
        /// </summary>
        public MonitorItem selectedItem;
        public string _entryView2Address, _entryView2Nickname, _entryView2Vlaue, _entryView2Comment;
        public string _lblPlcEngineLogin;

        public string TxtBtnOnBulkOrEdit
        {
            get { return _txtBtnOnBulkOrEdit; }
            set { SetProperty(ref _txtBtnOnBulkOrEdit, value); }
        }
        public ImageSource ImgSrcClose
        {
            get { return _imgSrcClose; }
            set { SetProperty(ref _imgSrcClose, value); }
        }
        public bool IsVisibleDataEditViewPopupPortrait
        {
            get { return _IsVisibleDataEditViewPopupPortrait; }
            set { SetProperty(ref _IsVisibleDataEditViewPopupPortrait, value); }
        }
        public bool IsVisibleDataEditViewPopupLndscpe
        {
            get { return _isVisibleDataEditViewPopupLndscpe; }
            set { SetProperty(ref _isVisibleDataEditViewPopupLndscpe, value); }
        }
        public bool IsVisibleDataViewPopup
        {
            get { return _isVisibleDataViewPopup; }
            set { SetProperty(ref _isVisibleDataViewPopup, value); }
        }
        public bool IsVisibleEntryNewValue
        {
            get { return _isVisibleEntryNewValue; }
            set { SetProperty(ref _isVisibleEntryNewValue, value); }
        }

        public bool IsSwitchWriteValueToggled
        {
            get { return _isSwitchWriteValueToggled; }
            set { _isSwitchWriteValueToggled = value; }
        }

        public bool IsSwitchWriteValueVisible
        {
            get { return _isSwitchWriteValueVisible; }
            set { _isSwitchWriteValueVisible = value; }
        }

        public bool IsVisibleEnrtyNewValueHexOnly
        {
            get { return _isVisibleEnrtyNewValueHexOnly; }
            set { _isVisibleEnrtyNewValueHexOnly = value; }
        }

        public ImageSource ImgValidTick
        {
            get { return _imgValidTick; }
            // Compares against the current image before SetProperty, so reassigning the same image
            // raises no change.
            set { if (_imgValidTick == value) return; SetProperty(ref _imgValidTick, value); }
        }

        public string EntryNewValue
        {
            get { return _entryNewValue; }
            set { SetProperty(ref _entryNewValue, value); }
        }
        public bool IsVisibleInvalidTick
        {
            get { return _isVisibleInvalidTick; }
            set { _isVisibleInvalidTick = value; }
        }
        public bool IsVisibleValidTick
        {
            get { return _isVisibleValidTick; }
            set { _isVisibleValidTick = value; }
        }
        public bool IsVisibleGridIfAddressText
        {
            get { return _isVisibleGridIfAddressText; }
            set { _isVisibleGridIfAddressText = value; }
        }
        public Keyboard EntryKeyboard
        {
            get { return _entryKeyboard; }
            set { _entryKeyboard = value; }
        }
        public string EntryRange
        {
            get { return _entryRange; }
            set { SetProperty(ref _entryRange, value); }
        }
        public string EntryView2Address
        {
            get { return _entryView2Address; }
            set { _entryView2Address = value; }
        }
        public string EntryView2Nickname
        {
            get { return _entryView2Nickname; }
            set { _entryView2Nickname = value; }
        }
        public string EntryView2Vlaue
        {
            get { return _entryView2Vlaue; }
            set { _entryView2Vlaue = value; }
        }
        public string EntryView2Comment
        {
            get { return _entryView2Comment; }
            set { _entryView2Comment = value; }
        }
        public string LblPlcEngineLogin
        {
            get { return _lblPlcEngineLogin; }
            set { _lblPlcEngineLogin = value; }
        }

        /// <summary>
        /// Validity is read back by comparing ImgValidTick with svgtickimageRed, so every
        /// assignment must reuse these two static instances; an image built by a fresh FromFile
        /// call would not compare equal to them.
        /// </summary>
        static readonly ImageSource svgtickimageRed = ImageSource.FromFile(@"svgtickimagered.png");
        static readonly ImageSource svgtickimageGreen = ImageSource.FromFile(@"svgtickimagegreen.png");

        public DataViewEditPopupVM()
        {
            ImgSrcClose = ImageSource.FromFile(@"close.png");
            // Starting red means an untouched entry counts as invalid, and OnCommandOK refuses it
            // for any non-BIT item.
            ImgValidTick = svgtickimageRed;
        }

        /// <summary>
        /// The binding passes the entry's TextChangedEventArgs as the command parameter, which
        /// EntryValueChanged casts back.
        /// </summary>
        public ICommand EntryValueChangedCommand => new Command(EntryValueChanged);

        /// <summary>
        /// Clearing the entry, or EntryNewValue being empty, turns the tick red at once; otherwise
        /// the branch for the item's display type filters the text and range-checks it. A few
        /// partial inputs, such as a lone "-" or a float ending in ".", skip the range check.
        /// </summary>
        public void EntryValueChanged(object obj)
        {
            try
            {
                if (selectedItem != null)
                {
                    TextChangedEventArgs e = obj as TextChangedEventArgs;

                    if (string.IsNullOrEmpty(e.NewTextValue) || string.IsNullOrEmpty(EntryNewValue))
                    {
                        if (selectedItem._displaytype == DisplayType.TEXT)
                        {
                            EntryRange = string.Format(AppResource.MessageID_71, Constant.CHAR_MIN_RANGE, Convert.ToString(selectedItem.TypeLength));
                        }
                        ImgValidTick = svgtickimageRed;
                        return;
                    }
                    long lValue = 0;
                    switch (selectedItem._displaytype)
                    {
                        case DisplayType.INT:
                            {
                                // A lone minus sign is a valid start but not a number yet, so it
                                // stays in the entry with a red tick and skips the regex filter.
                                if (EntryNewValue.Length == 1 && EntryNewValue == "-")
                                {
                                    if (ImgValidTick != svgtickimageRed)
                                        ImgValidTick = svgtickimageRed;
                                    break;
                                }
                                EntryNewValue = CheckValueIsValid(e, Constant.REGEX_INT);
                                // An empty filtered value leaves the tick unchanged; otherwise the
                                // text is at most 18 characters by CheckValueIsValid, so even 18
                                // nines (999,999,999,999,999,999) stay below long.MaxValue (about
                                // 9.22e18) for Convert.ToInt64.
                                if (string.IsNullOrEmpty(EntryNewValue)) break;
                                else lValue = Convert.ToInt64(EntryNewValue);
                                // Bounds are narrowed to short while the comparison runs in long;
                                // if GetMax gave 32767, typing 40000 leaves lValue at 40000, above
                                // the bound, and the tick goes red.
                                short shortMin = (short)selectedItem.GetMin();
                                short shortMax = (short)selectedItem.GetMax();
                                if (lValue >= shortMin && lValue <= shortMax)
                                {
                                    if (ImgValidTick == svgtickimageRed)
                                        ImgValidTick = svgtickimageGreen;
                                }
                                else
                                {
                                    if (ImgValidTick != svgtickimageRed)
                                        ImgValidTick = svgtickimageRed;
                                }
                                break;
                            }
                        case DisplayType.INT2:
                            if (EntryNewValue.Length == 1 && EntryNewValue == "-")
                            {
                                if (ImgValidTick != svgtickimageRed)
                                    ImgValidTick = svgtickimageRed;
                                break;
                            }
                            EntryNewValue = CheckValueIsValid(e, Constant.REGEX_INT);
                            if (string.IsNullOrEmpty(EntryNewValue)) break;
                            else lValue = Convert.ToInt64(EntryNewValue);
                            // Same check as INT, with the bounds narrowed to int instead of short.
                            int intMin = (int)selectedItem.GetMin();
                            int intMax = (int)selectedItem.GetMax();
                            if (lValue >= intMin && lValue <= intMax)
                            {
                                if (ImgValidTick == svgtickimageRed)
                                    ImgValidTick = svgtickimageGreen;
                            }
                            else
                            {
                                if (ImgValidTick != svgtickimageRed)
                                    ImgValidTick = svgtickimageRed;
                            }
                            break;
                        case DisplayType.FLOAT:
                            // "-", "." and "-." are valid starts of a float but not numbers, so
                            // they stay typed with a red tick.
                            if ((EntryNewValue.Length == 1 && (EntryNewValue == "-" || EntryNewValue == ".")) ||
                                (EntryNewValue.Length == 2 && EntryNewValue == "-."))
                            {
                                if (ImgValidTick != svgtickimageRed)
                                    ImgValidTick = svgtickimageRed;
                                break;
                            }
                            EntryNewValue = CheckValueIsValid(e, Constant.REGEX_FLOAT);
                            if (string.IsNullOrEmpty(EntryNewValue) || EntryNewValue == ".") break;
                            // A value ending in a dot, such as "12.", keeps whatever tick it had
                            // until a digit follows.
                            if (EntryNewValue[EntryNewValue.Length - 1] == '.') break;
                            // Parsed with the invariant culture, as REGEX_FLOAT takes a dot as the
                            // decimal separator whatever the device locale.
                            if (float.TryParse(EntryNewValue, NumberStyles.Float, CultureInfo.InvariantCulture, out float result))
                            {
                                if (EntryNewValue != "-")
                                {
                                    if (result >= (float)selectedItem.GetMin() && result <= (float)selectedItem.GetMax())
                                    {
                                        if (ImgValidTick == svgtickimageRed)
                                            ImgValidTick = svgtickimageGreen;
                                    }
                                    else
                                    {
                                        if (ImgValidTick != svgtickimageRed)
                                            ImgValidTick = svgtickimageRed;
                                    }
                                }
                                else
                                {
                                    if (ImgValidTick != svgtickimageRed)
                                        ImgValidTick = svgtickimageRed;
                                }
                            }
                            else
                            {
                                if (ImgValidTick != svgtickimageRed)
                                    ImgValidTick = svgtickimageRed;
                            }
                            break;
                        // HEX text is parsed in base 16, so "FFFF" gives 65535, and is then
                        // compared with the bounds narrowed to ushort.
                        case DisplayType.HEX:
                            EntryNewValue = CheckValueIsValid(e, Constant.REGEX_HEX);
                            if (string.IsNullOrEmpty(EntryNewValue)) break;
                            lValue = long.Parse(EntryNewValue, NumberStyles.HexNumber);
                            ushort ushortMin = (ushort)selectedItem.GetMin();
                            ushort ushortMax = (ushort)selectedItem.GetMax();
                            if (lValue >= ushortMin && lValue <= ushortMax)
                            {
                                if (ImgValidTick == svgtickimageRed)
                                    ImgValidTick = svgtickimageGreen;
                            }
                            else
                            {
                                if (ImgValidTick != svgtickimageRed)
                                    ImgValidTick = svgtickimageRed;
                            }
                            break;
                        case DisplayType.HEX2:
                            EntryNewValue = CheckValueIsValid(e, Constant.REGEX_HEX);
                            if (string.IsNullOrEmpty(EntryNewValue)) break;
                            lValue = long.Parse(EntryNewValue, NumberStyles.HexNumber);
                            // Same as HEX but with the bounds narrowed to uint, so the same digits
                            // can pass here and fail there.
                            uint uintMin = (uint)selectedItem.GetMin();
                            uint uintMax = (uint)selectedItem.GetMax();
                            if (lValue >= uintMin && lValue <= uintMax)
                            {
                                if (ImgValidTick == svgtickimageRed)
                                    ImgValidTick = svgtickimageGreen;
                            }
                            else
                            {
                                if (ImgValidTick != svgtickimageRed)
                                    ImgValidTick = svgtickimageRed;
                            }

                            break;
                        // Text has no min or max; the range label shows characters typed against
                        // TypeLength, so "AB" with TypeLength 8 is formatted with 2 and "8". Any
                        // accepted non-empty text turns the tick green.
                        case DisplayType.TEXT:
                            EntryNewValue = CheckValueIsValid(e, Constant.REGEX_TEXT);
                            if (!string.IsNullOrEmpty(EntryNewValue))
                            {
                                EntryRange = string.Format(AppResource.MessageID_71, EntryNewValue.Length, Convert.ToString(selectedItem.TypeLength));
                                if (ImgValidTick == svgtickimageRed)
                                    ImgValidTick = svgtickimageGreen;
                                break;
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError(@"DataViewEditPopupVM::EntryValueChanged failed. " + ex.Message, "");
            }
        }

        /// <summary>
        /// Each rule below rejects the keystroke by returning OldTextValue, which the caller writes
        /// back into EntryNewValue; only text passing every rule and the final regex is returned as
        /// typed.
        /// </summary>
        private string CheckValueIsValid(TextChangedEventArgs e, string regex)
        {
            try
            {
                // A newline from the return key is refused on every platform but Android.
                if (DeviceInfo.Current.Platform != DevicePlatform.Android && e.NewTextValue.Contains("\n"))
                    return e.OldTextValue;
                if (selectedItem._displaytype == DisplayType.FLOAT && e.NewTextValue == ".")
                    return e.OldTextValue;
                // On iOS a second decimal point is refused here, before the regex; "1.2." has two
                // dots and reverts to "1.2".
                if (DeviceInfo.Current.Platform == DevicePlatform.iOS && selectedItem._displaytype == DisplayType.FLOAT)
                {
                    int dotCount = e.NewTextValue.Count(c => c == '.');
                    if (dotCount > 1)
                        return e.OldTextValue;
                }
                // For every non-TEXT type a minus is accepted only as the first character, so
                // "12-" reverts to "12".
                if (e.NewTextValue.Length > 1 && selectedItem._displaytype != DisplayType.TEXT)
                    if (e.NewTextValue.Last() == '-') return e.OldTextValue;
                // The 18-character cap applies to INT, INT2 and FLOAT only; it keeps their text
                // small enough for the long conversion in EntryValueChanged.
                if (e.NewTextValue.Length > 18 && selectedItem._displaytype != DisplayType.TEXT && selectedItem._displaytype != DisplayType.HEX && selectedItem._displaytype != DisplayType.HEX2)
                    return e.OldTextValue;
                if (selectedItem._displaytype == DisplayType.TEXT && e.NewTextValue.Length > selectedItem.TypeLength)
                    return e.OldTextValue;
                if (selectedItem._displaytype == DisplayType.TEXT)
                {
                    // Encoding.ASCII replaces any non-ASCII character with '?' (byte 63), so a
                    // last byte of 63 with a last character other than '?' means a non-ASCII
                    // character was just typed; byte 10 is a line feed.
                    byte[] bytes = Encoding.ASCII.GetBytes(e.NewTextValue);
                    char lastchar = e.NewTextValue.Last();
                    int lastbyte = bytes.Last();
                    if (lastbyte == 63 && lastchar != '?')
                        return e.OldTextValue;
                    if (lastbyte == 10)
                        return e.OldTextValue;
                }

                return Regex.IsMatch(e.NewTextValue, regex) ? e.NewTextValue : e.OldTextValue;
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError(@"DataViewEditPopupVM::CheckValueIsValid failed. " + ex.Message, "");
            }
            // After a logged exception the previous text is kept, so an error while filtering acts
            // like a rejected keystroke.
            return e.OldTextValue;
        }
        /// <summary>
        /// Guards against a second OK tap while a write is still awaited; every return path below
        /// clears it.
        /// </summary>
        bool bIsCommandOkRunning;
        /// <summary>
        /// Returns true when the value is accepted and, in Write mode, written; returns false on a
        /// repeat tap, an empty or red entry, a failed write or an exception.
        /// </summary>
        public async Task<bool> OnCommandOK(EventArgs e)
        {
            try
            {
                if (bIsCommandOkRunning == true) { return false; }
                bIsCommandOkRunning = true;
                if (selectedItem._displaytype != DisplayType.BIT)
                {
                    if (string.IsNullOrWhiteSpace(EntryNewValue))
                    {
                        await DisplayAlert(@"The entered value is illegal.");
                        bIsCommandOkRunning = false;
                        return false;
                    }
                    // A red tick covers both out-of-range numbers and partial inputs such as "-"
                    // or "12.", all reported with this one message.
                    if (ImgValidTick == svgtickimageRed)
                    {
                        await DisplayAlert(@"Out of range: Please enter a new value.");
                        bIsCommandOkRunning = false;
                        return false;
                    }
                }
                MonitorItem monitorItem = selectedItem;
                string oldValue = monitorItem.Value;
                if (monitorItem._displaytype == DisplayType.BIT)
                {
                    // BIT items take their value from the switch instead of the text entry, and
                    // the background colour follows the result and the current theme.
                    monitorItem.Value = IsSwitchWriteValueToggled ? "ON" : "OFF";
                    switch (monitorItem.Value)
                    {
                        case "ON":
                            monitorItem.BgColorBitValue = GetCurrentTheme.GetCurrentThemeName() != Microsoft.Maui.ApplicationModel.AppTheme.Light ? BitValueONDarkColor : BitValueONColor;
                            break;
                        case "OFF":
                            monitorItem.BgColorBitValue = DisabledValueColor;
                            break;
                        default:
                            monitorItem.BgColorBitValue = ColorCodes.TransparentColor;
                            break;
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(EntryNewValue))
                    {
                        bIsCommandOkRunning = false;
                        return false;
                    }
                    // This changes the shared selectedItem before any write; a failed write puts
                    // the old value back below.
                    monitorItem.Value = EntryNewValue;
                }
                // newValue mirrors Value and the item is flagged for bulk edit whether or not a
                // write follows.
                monitorItem.newValue = monitorItem.Value;
                monitorItem.CheckBoxValueOnBulkEdit = true;

                // Only when the button text is exactly "Write" does the value reach the PLC; in
                // any other mode the change stays in the item.
                if (TxtBtnOnBulkOrEdit == "Write")
                {
                    if (!await ClickPLC.SelectedPLC.Write(monitorItem))
                    {
                        // A refused write puts the earlier Value back, so the list does not show a
                        // value the PLC never took.
                        monitorItem.Value = oldValue;
                        HelperFunc.ShowToast(AppResource.MessageID_68);
                        bIsCommandOkRunning = false;
                        return false;
                    }
                }
                bIsCommandOkRunning = false;
                return true;
            }
            catch (Exception ex)
            {
                LogError(@"DataViewEditPopupVM::OnCommandOK failed. " + ex.Message, "");
                bIsCommandOkRunning = false;
                return false;
            }
        }

        /// <summary>
        /// Failures of the alert are logged and swallowed, so OnCommandOK always goes on to clear
        /// its running flag and return.
        /// </summary>
        private async Task DisplayAlert(string message)
        {
            try
            {
                await Application.Current.MainPage.DisplayAlert(@"Alert", message, "OK");
            }
            catch (Exception ex)
            {
                LogError(@"DataViewEditPopupVM::DisplayAlert failed. " + ex.Message, "");
            }
        }
    }
}
