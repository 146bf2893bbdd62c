/*
 * Drives a popup that writes a typed or scanned text value to the selected PLC. Each text change
 * goes through EntryValueChanged, which filters it with CheckValueIsValid and then compares its
 * length with _QRSelectedPartMaxRange. From that it sets the range message, the tick image, the
 * limit label and which of the write or read-only buttons shows. CmdWriteBtnTapped sends the text,
 * optionally followed by _TerminationCode, to itemToWrite's address, sets that item's completion
 * flag ON after a successful write, and saves a QR history row for the account.
 */
using CommunityToolkit.Maui.Views;
using RemotePLC.Models;
using RemotePLC.Models.SQLite;
using RemotePLC.Resources;
using RemotePLC.Utilities;
using System.ComponentModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Input;

namespace RemotePLC.PopupViewModels
{
    public class QR_WriteValuePopupVM : INotifyPropertyChanged
    {

        #region PropertyChanged
        //Eventhandler for property changed
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string caller = "")
        {
            // Raise the PropertyChanged event, passing the name of the property whose value has changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(caller));
        }

        protected bool SetProperty<T>(ref T field, T newValue, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (!object.Equals(field, newValue))
            {
                field = newValue;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                return true;
            }
            return false;
        }
        #endregion

        #region Private Values
        private ImageSource _imgSrcClose;
        private ImageSource _imgValidTick;
        private bool _isVisibleTxtLimitExceed;
        private bool _isVisibleReadOnlyBtn;
        private bool _isVisibleWriteBtn;
        private string _entryRange;
        private string _entryNewValue;
        private Keyboard _entryKeyboard;
        /// <summary>
        /// Public fields read below but set nowhere in this class, so they must be filled before a
        /// text change or write. itemToWrite gives the target memory type, address, length and
        /// completion flag address, and _QRSelectedPartMaxRange caps the text length.
        /// </summary>
        public string _listName;
        public QRDataSQLite itemToWrite;
        public int _QRSelectedPartMaxRange;
        public bool _BUseTerminationCode;
        public bool bIsScannedWrite;
        /// <summary>
        /// Appended to the written and logged value only when _BUseTerminationCode is true;
        /// defaults to the character '0'.
        /// </summary>
        public char _TerminationCode = '0';
        #endregion

        #region Public Values

        public ImageSource ImgSrcClose
        {
            get => _imgSrcClose;
            set => SetProperty(ref _imgSrcClose, value);
        }

        public ImageSource ImgValidTick
        {
            get
            {
                return _imgValidTick;
            }
            set
            {
                if (_imgValidTick != value)
                {
                    SetProperty(ref _imgValidTick, value);
                }
            }
        }

        public bool IsVisibleTxtLimitExceed
        {
            get => _isVisibleTxtLimitExceed;
            set => SetProperty(ref _isVisibleTxtLimitExceed, value);
        }

        public bool IsVisibleReadOnlyBtn
        {
            get => _isVisibleReadOnlyBtn;
            set => SetProperty(ref _isVisibleReadOnlyBtn, value);
        }

        public bool IsVisibleWriteBtn
        {
            get => _isVisibleWriteBtn;
            set => SetProperty(ref _isVisibleWriteBtn, value);
        }

        public string EntryRange
        {
            get => _entryRange;
            set => SetProperty(ref _entryRange, value);
        }

        public string EntryNewValue
        {
            get => _entryNewValue;
            set => SetProperty(ref _entryNewValue, value);
        }

        public Keyboard EntryKeyboard
        {
            get => _entryKeyboard;
            set => SetProperty(ref _entryKeyboard, value);
        }

        public string ListName
        {
            get => _listName;
            set => _listName = value;
        }
        #endregion

        #region Predefined Values
        /// <summary>
        /// Static, so all instances share these two images; ImgValidTick switches between them.
        /// </summary>
        private static readonly ImageSource svgtickimageRed = ImageSource.FromFile("svgtickimagered.png");
        private static readonly ImageSource svgtickimageGreen = ImageSource.FromFile("svgtickimagegreen.png");
        #endregion

        public QR_WriteValuePopupVM()
        {
            ImgValidTick = svgtickimageRed;
            ImgSrcClose = ImageSource.FromFile("close.png");
            EntryKeyboard = Keyboard.Default;
        }

        #region Property Methods
        /// <summary>
        /// Expression-bodied, so each read builds a new Command around EntryValueChanged.
        /// </summary>
        public ICommand EntryValueChangedCommand => new Command(EntryValueChanged);

        public void EntryValueChanged(object obj)
        {
            try
            {
                // If obj is not a TextChangedEventArgs, e is null and the next line throws; the
                // catch only logs it and leaves every state unchanged.
                TextChangedEventArgs e = obj as TextChangedEventArgs;
                // If either the new text or the current EntryNewValue is empty, the else branch
                // resets the count to the minimum, shows a red tick and shows only the read-only
                // button.
                if (!string.IsNullOrEmpty(e.NewTextValue) && !string.IsNullOrEmpty(EntryNewValue))
                {
                    EntryNewValue = CheckValueIsValid(e, Constant.REGEX_TEXT);
                    // E.g. 5 characters with a maximum of 20 formats MessageID_69 with 5 and 20; a
                    // length equal to the maximum still counts as valid.
                    EntryRange = string.Format(AppResource.MessageID_69, EntryNewValue.Length, _QRSelectedPartMaxRange);
                    if (EntryNewValue.Length <= _QRSelectedPartMaxRange)
                    {
                        ImgValidTick = svgtickimageGreen;
                        IsVisibleTxtLimitExceed = false;
                        IsVisibleReadOnlyBtn = false;
                        IsVisibleWriteBtn = true;
                    }
                    else
                    {
                        // Reached only when CheckValueIsValid lets over-length text through, which
                        // happens for a scanned write or when OldTextValue is null.
                        ImgValidTick = svgtickimageRed;
                        IsVisibleTxtLimitExceed = true;
                        IsVisibleReadOnlyBtn = true;
                        IsVisibleWriteBtn = false;
                    }
                }
                else
                {
                    EntryRange = string.Format(AppResource.MessageID_69, Constant.CHAR_MIN_RANGE, _QRSelectedPartMaxRange);
                    ImgValidTick = svgtickimageRed;
                    IsVisibleReadOnlyBtn = true;
                    IsVisibleWriteBtn = false;
                    IsVisibleTxtLimitExceed = false;
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError($"QR_WriteValuePopupVM::{System.Reflection.MethodBase.GetCurrentMethod().Name} failed. " + ex.Message, "");
            }
        }

        /// <summary>
        /// Returns either the new or the old text, checking in this order: a trailing newline is
        /// refused, over-length text is kept only for a scanned write, and any shortening is
        /// accepted. After that, the last character must be ASCII and the whole text must match
        /// regex. NewTextValue must be non-empty, or Substring(-1) throws.
        /// </summary>
        private string CheckValueIsValid(TextChangedEventArgs e, string regex)
        {
            if (e.NewTextValue.Substring(e.NewTextValue.Length - 1) == "\n")
            {
                return e.OldTextValue;
            }

            if (e.OldTextValue != null && e.NewTextValue.Length > _QRSelectedPartMaxRange && bIsScannedWrite)
            {
                return e.NewTextValue;
            }
            else if (e.OldTextValue != null && e.NewTextValue.Length > _QRSelectedPartMaxRange)
            {
                return e.OldTextValue;
            }

            if (e.OldTextValue != null && e.NewTextValue.Length < e.OldTextValue.Length)
            {
                return e.NewTextValue;
            }

            // Encoding.ASCII writes '?' (63) for each non-ASCII char, so a final byte of 63 whose
            // char isn't '?' means a non-ASCII last char. Example: old "AB" and new "ABé" give
            // bytes 65, 66, 63, so "AB" is returned.
            byte[] bytes = Encoding.ASCII.GetBytes(e.NewTextValue);

            char lastChar = e.NewTextValue.Last();
            byte finalByte = bytes.Last();

            if (finalByte == 63 && lastChar != '?')
            {
                return e.OldTextValue; // Disallow
            }
            else if (!Regex.IsMatch(e.NewTextValue, regex))
            {
                return e.OldTextValue;
            }
            else
            {
                // Allow
                return e.NewTextValue;
            }
        }

        /// <summary>
        /// The async lambda awaits CmdWriteBtnTapped, whose own catch logs its failures.
        /// </summary>
        public ICommand CmdWriteBtn => new Command(async () => await CmdWriteBtnTapped());
        public async Task CmdWriteBtnTapped()
        {
            try
            {
                //Send the write to the PLC.
                // The returned flag gates the completion flag write; the scan history row below is
                // saved whether or not the write succeeded.
                bool didWrite = await ClickPLC.SelectedPLC.Write(itemToWrite.MemType, itemToWrite.Address, itemToWrite.Length, _BUseTerminationCode ? $"{EntryNewValue}{_TerminationCode}" : EntryNewValue);
                if (didWrite)
                {
                    // The completion flag is looked up by address in the PLC's database; if it is
                    // missing, MessageID_41 is shown as a toast and no flag is set.
                    DataViewAddressSQLite address = await ClickPLC.SelectedPLC.DB.GetAddressAsync(itemToWrite.CompletionFlagAddress);
                    if (address == null)
                    {
                        HelperFunc.ShowToast(AppResource.MessageID_41);
                    }
                    else
                    {
                        await ClickPLC.SelectedPLC.Write(address.MemoryType, address.Address, 1, "ON");
                    }
                }

                // Records the same text that was sent, with the date in the invariant culture so
                // it always reads MM/dd/yyyy with slashes, whatever the device culture.
                QRHistorySQLite historyEntry = new QRHistorySQLite { ScanValue = _BUseTerminationCode ? $"{EntryNewValue}{_TerminationCode}" : EntryNewValue, DataWrite = ListName, ScanDate = DateTime.Now.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture), IsChecked = false, AccountName = ClickPLC.SelectedPLC.AccountName };
                await ClickPLC.SelectedPLC.DB.SaveQRHistoryAsync(historyEntry);
            }
            catch (Exception ex)
            {
                // An exception from the write or the database ends the method here, so steps after
                // it, such as saving history, don't run.
                ErrorLogging.LogError($"QR_WriteValuePopupVM::{nameof(CmdWriteBtnTapped)} failed. " + ex.Message, "");
            }
        }
        #endregion

    }
}
