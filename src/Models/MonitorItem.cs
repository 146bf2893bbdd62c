/*
 * Models one monitored PLC memory entry as a bindable row. Each property setter goes through
 * SetProperty, which raises PropertyChanged only when the value really changes, so a bound view
 * refreshes per field. The full constructor normalizes plain X/Y bit addresses, stores identity,
 * value and range text, and picks layout flags and alignment from the display type. GetMin and
 * GetMax turn the optional Min/Max text into a typed boxed number, falling back to HelperFunc
 * defaults, and GetRangeText formats both. Static helpers map a display type to a short code, a
 * full name and a color.
 */
using System.ComponentModel;
using System.Windows.Input;
using Microsoft.Maui.Graphics;
using RemotePLC.FENVOTIXComm;
using RemotePLC.Utilities;
using System.Runtime.CompilerServices;
using System.Globalization;
using RemotePLC.Resources;

namespace RemotePLC.Models
{
    public class MonitorItem : INotifyPropertyChanged
    {
        private int _iD;
        public int ID
        {
            get => _iD;
            set { SetProperty(ref _iD, value); }
        }

        private string _memoryAddress;
        public string MemoryAddress
        {
            get => _memoryAddress;
            set { SetProperty(ref _memoryAddress, value); }
        }

        private int _address;
        public int Address
        {
            get => _address;
            set { SetProperty(ref _address, value); }
        }

        private string _memoryType;
        public string MemoryType
        {
            get => _memoryType;
            set { SetProperty(ref _memoryType, value); }
        }

        private string _nickName;
        public string NickName
        {
            get => _nickName;
            set { SetProperty(ref _nickName, value); }
        }

        private string _comment;
        public string Comment
        {
            get => _comment;
            set { SetProperty(ref _comment, value); }
        }

        private ImageSource _imgValidTick;
        /// <summary>
        /// Yellow tick image, loaded for each instance and assigned to ImgValidTick by the full
        /// constructor.
        /// </summary>
        ImageSource svgtickimageYellow = ImageSource.FromFile("svgtickimageyellow.png");

        public ImageSource ImgValidTick
        {
            get => _imgValidTick;
            set { SetProperty(ref _imgValidTick, value); }
        }

        /// <summary>
        /// Backing field of Value; it is public, so writing it directly changes the value without
        /// raising PropertyChanged.
        /// </summary>
        public string ActualValue;
        public string newValue;

        /// <summary>
        /// Routes through SetProperty, so only this setter, not a direct write to ActualValue,
        /// notifies listeners.
        /// </summary>
        public string Value
        {
            get => ActualValue;
            set { SetProperty(ref ActualValue, value); }
        }

        private string _dispType;

        public string DispType
        {
            get => _dispType;
            set { SetProperty(ref _dispType, value); }
        }

        private FENVOTIXHelper.DisplayType _dsplaytype;
        /// <summary>
        /// Public property whose name starts with an underscore; GetMin, GetMax and GetRangeText
        /// read it under this exact name.
        /// </summary>
        public FENVOTIXHelper.DisplayType _displaytype
        {
            get => _dsplaytype;
            set { SetProperty(ref _dsplaytype, value); }
        }

        private Color _typeColor;

        public Color TypeColor
        {
            get => _typeColor;
            set { SetProperty(ref _typeColor, value); }
        }

        private Color _bgColorBitValue;

        public Color BgColorBitValue
        {
            get => _bgColorBitValue;
            set { SetProperty(ref _bgColorBitValue, value); }
        }

        private bool _isVisibleAddressInGrid;

        public bool IsVisibleAddressInGrid
        {
            get => _isVisibleAddressInGrid;
            set { SetProperty(ref _isVisibleAddressInGrid, value); }
        }

        private bool _isVisibleNickNameBelowDisplayType;

        public bool IsVisibleNickNameBelowDisplayType
        {
            get => _isVisibleNickNameBelowDisplayType;
            set { SetProperty(ref _isVisibleNickNameBelowDisplayType, value); }
        }

        private bool _checkBoxValueOnBulkEdit;
        public bool CheckBoxValueOnBulkEdit
        {
            get => _checkBoxValueOnBulkEdit;
            set { SetProperty(ref _checkBoxValueOnBulkEdit, value); }
        }

        private bool _isAddressReadOnly;

        public bool IsAddressReadOnly
        {
            get => _isAddressReadOnly;
            set { SetProperty(ref _isAddressReadOnly, value); }
        }

        private Color _pLCFrameBGColor;

        public Color PLCFrameBGColor
        {
            get => _pLCFrameBGColor;
            set { SetProperty(ref _pLCFrameBGColor, value); }
        }

        private Color _valueTxtColor;
        public Color ValueTxtColor
        {
            get => _valueTxtColor;
            set { SetProperty(ref _valueTxtColor, value); }
        }

        private bool _isVisibleNickNameAddressOnSame;

        public bool IsVisibleNickNameAddressOnSame
        {
            get => _isVisibleNickNameAddressOnSame;
            set { SetProperty(ref _isVisibleNickNameAddressOnSame, value); }
        }

        private bool _isEnabledCheckBoxOnBulkView;

        public bool IsEnabledCheckBoxOnBulkView
        {
            get => _isEnabledCheckBoxOnBulkView;
            set { SetProperty(ref _isEnabledCheckBoxOnBulkView, value); }
        }

        private Color _checkBoxOutlineColor;

        public Color CheckBoxOutlineColor
        {
            get => _checkBoxOutlineColor;
            set { SetProperty(ref _checkBoxOutlineColor, value); }
        }

        private bool _isVisibleValueEndDisplayType;

        public bool IsVisibleValueEndDisplayType
        {
            get => _isVisibleValueEndDisplayType;
            set { SetProperty(ref _isVisibleValueEndDisplayType, value); }
        }

        private bool _isVisibleValueBitWidth;

        public bool IsVisibleValueBitWidth
        {
            get => _isVisibleValueBitWidth;
            set { SetProperty(ref _isVisibleValueBitWidth, value); }
        }

        private bool _isVisibleValueBelowDisplayType;

        public bool IsVisibleValueBelowDisplayType
        {
            get => _isVisibleValueBelowDisplayType;
            set { SetProperty(ref _isVisibleValueBelowDisplayType, value); }
        }

        private int _itemValueRowSpan;

        public int ItemValueRowSpan
        {
            get => _itemValueRowSpan;
            set { SetProperty(ref _itemValueRowSpan, value); }
        }

        private TextAlignment _horizontalValueAlignment;

        public TextAlignment HorizontalValueAlignment
        {
            get => _horizontalValueAlignment;
            set { SetProperty(ref _horizontalValueAlignment, value); }
        }

        /// <summary>
        /// Optional bound as text in the notation of the display type, as GetMin and GetMax parse
        /// it: decimal for INT and INT2, dot-decimal for FLOAT, hex digits for HEX and HEX2; empty
        /// means the default range.
        /// </summary>
        private string _max;

        public string Max
        {
            get => _max;
            set { SetProperty(ref _max, value); }
        }

        private string _min;

        public string Min
        {
            get => _min;
            set { SetProperty(ref _min, value); }
        }

        private int _typeLength;

        public int TypeLength
        {
            get => _typeLength;
            set { SetProperty(ref _typeLength, value); }
        }

        private bool _isVisibleCommentBelowDisplayType;

        public bool IsVisibleCommentBelowDisplayType
        {
            get => _isVisibleCommentBelowDisplayType;
            set { SetProperty(ref _isVisibleCommentBelowDisplayType, value); }
        }

        private long _lastUpdated;

        /// <summary>
        /// Timestamp in DateTime ticks, i.e. 100-nanosecond units; the full constructor sets it
        /// from local time.
        /// </summary>
        public long LastUpdated
        {
            get => _lastUpdated;
            set { SetProperty(ref _lastUpdated, value); }
        }

        private bool _isVisibleCommentAddressOnSame;

        public bool IsVisibleCommentAddressOnSame
        {
            get => _isVisibleCommentAddressOnSame;
            set { SetProperty(ref _isVisibleCommentAddressOnSame, value); }
        }

        private bool _isVisibleEditAction;

        public bool IsVisibleEditAction
        {
            get => _isVisibleEditAction;
            set { SetProperty(ref _isVisibleEditAction, value); }
        }

        private bool _isVisibleViewModeGrid;

        public bool IsVisibleViewModeGrid
        {
            get => _isVisibleViewModeGrid;
            set { SetProperty(ref _isVisibleViewModeGrid, value); }
        }

        private bool _isWriteStackVisible;
        public bool IsWriteStackVisible
        {
            get => _isWriteStackVisible;
            set { SetProperty(ref _isWriteStackVisible, value); }
        }

        private bool _isSwitchVisible;
        public bool IsSwitchVisible
        {
            get => _isSwitchVisible;
            set { SetProperty(ref _isSwitchVisible, value); }
        }

        private bool _isVisibleEntryRange;
        public bool IsVisibleEntryRange
        {
            get => _isVisibleEntryRange;
            set { SetProperty(ref _isVisibleEntryRange, value); }
        }

        private bool _isToggledNewValue;
        public bool IsToggledNewValue
        {
            get => _isToggledNewValue;
            set { SetProperty(ref _isToggledNewValue, value); }
        }

        private string _entryRange;
        public string EntryRange
        {
            get => _entryRange;
            set { SetProperty(ref _entryRange, value); }
        }

        private Keyboard _entryKeyboard;
        public Keyboard EntryKeyboard
        {
            get => _entryKeyboard;
            set { SetProperty(ref _entryKeyboard, value); }
        }

        private string _entryNewValue;
        public string EntryNewValue
        {
            get => _entryNewValue;
            set { SetProperty(ref _entryNewValue, value); }
        }

        private Keyboard _keyboardType;
        public Keyboard KeyboardType
        {
            get => _keyboardType;
            set { SetProperty(ref _keyboardType, value); }
        }

        private bool _isDummyGridVisible;
        public bool IsDummyGridVisible
        {
            get => _isDummyGridVisible;
            set { SetProperty(ref _isDummyGridVisible, value); }
        }

        private double _dummyGridHeight;
        public double DummyGridHeight
        {
            get => _dummyGridHeight;
            set { SetProperty(ref _dummyGridHeight, value); }
        }
        private bool _isEnabledViewCell;
        public bool IsEnabledViewCell
        {
            get => _isEnabledViewCell;
            set { SetProperty(ref _isEnabledViewCell, value); }
        }
        /// <summary>
        /// Leaves every field at its default: null strings and colors, false flags, zero numbers
        /// and no tick image; only the full constructor sets up layout.
        /// </summary>
        public MonitorItem()
        {
        }

        /// <summary>
        /// Optional max and min default to empty, so GetMin and GetMax fall back to the type's
        /// default range unless a bound is given.
        /// </summary>
        public MonitorItem(int id, string memoryAddress, string memtype, int addr, string nickname, string comment, FENVOTIXHelper.DisplayType dispType, string value, bool isAddressReadOnly = false, string max = "", string min = "", int typelength = 0)
        {
            this.ID = id;
            this.MemoryAddress = memoryAddress;
            // Only plain X or Y bit addresses are reparsed, while word areas starting with XD or
            // YD take the else branch; in this branch the memtype and addr arguments are ignored.
            if((memoryAddress.StartsWith('X') && !memoryAddress.StartsWith("XD")) || (memoryAddress.StartsWith('Y') && !memoryAddress.StartsWith("YD")))
            {
                string parsedMemoryType;
                int parsedAddress;
                HelperFunc.ParseMemoryAddress(memoryAddress, out parsedMemoryType, out parsedAddress);
                this.Address = parsedAddress;
                this.MemoryType = parsedMemoryType;
                // Rebuilds the address with the number padded to at least three digits, e.g.
                // parsed type "X" and address 1 give "X001", while 1234 stays "X1234".
                this.MemoryAddress = parsedMemoryType + parsedAddress.ToString("000");
            }
            else
            {
                // Any other address keeps the caller's type and number as given.
                this.Address = addr;
                this.MemoryType = memtype;
            }
            this.NickName = nickname;
			this.Comment = comment;
            this._displaytype = dispType;
            // Assigned to the field rather than Value, so no PropertyChanged is raised for Value
            // here.
            this.ActualValue = value;
            this.IsVisibleAddressInGrid = true;
            this.IsVisibleNickNameBelowDisplayType = true;
            this.CheckBoxValueOnBulkEdit = false;
            this.IsAddressReadOnly = isAddressReadOnly;
            this.IsVisibleNickNameAddressOnSame = false;
            // The bulk-edit checkbox is enabled exactly when the address is writable.
            this.IsEnabledCheckBoxOnBulkView = !isAddressReadOnly;
            this.CheckBoxOutlineColor = Color.FromArgb("#808080");
            this.ItemValueRowSpan = 2;
            // BIT values are centered with the bit-width view shown and the trailing type marker
            // hidden; every other type is end-aligned with the marker shown.
            this.HorizontalValueAlignment = (dispType == FENVOTIXHelper.DisplayType.BIT) ? TextAlignment.Center : TextAlignment.End;
            this.IsVisibleValueBitWidth = (dispType == FENVOTIXHelper.DisplayType.BIT) ? true : false;
            this.IsVisibleValueEndDisplayType = (dispType == FENVOTIXHelper.DisplayType.BIT) ? false : true;
            this.Max = max;
            this.Min = min;
            this.TypeLength = typelength;
            this.IsVisibleCommentBelowDisplayType = true;
            this.LastUpdated = DateTime.Now.Ticks;
            this.ImgValidTick = svgtickimageYellow;
            this.IsVisibleEditAction = false;
            this.IsWriteStackVisible = false;
            this.IsVisibleEntryRange = false;
            this.IsSwitchVisible = false;
            this.IsVisibleViewModeGrid = true;
        }

        /// <summary>
        /// Returns the lower bound as a boxed value whose CLR type depends on _displaytype: short
        /// for INT, int for INT2, float for FLOAT, ushort for HEX, uint for HEX2; unboxing it as
        /// another type throws InvalidCastException.
        /// </summary>
        public object GetMin()
        {
            // Null or empty Min means no custom bound, so the type's default from
            // HelperFunc.MinRange is returned instead.
            if (string.IsNullOrEmpty(this.Min))
                return HelperFunc.MinRange(this._displaytype);
            switch(_displaytype)
            {
                // Parse throws on text that is not a number or does not fit the type, e.g. "40000"
                // overflows short for INT.
                case FENVOTIXHelper.DisplayType.INT:
                    return short.Parse(this.Min);
                case FENVOTIXHelper.DisplayType.INT2:
                    return int.Parse(this.Min);
                case FENVOTIXHelper.DisplayType.FLOAT:
                    // Invariant culture makes the dot the decimal separator whatever the device
                    // locale is.
                    return float.Parse(this.Min, CultureInfo.InvariantCulture);
                case FENVOTIXHelper.DisplayType.HEX:
                    // Hex text is read as bare hex digits, e.g. "FF" becomes 255 and "FFFF"
                    // becomes 65535 as a ushort.
                    return ushort.Parse(this.Min, NumberStyles.HexNumber);
                case FENVOTIXHelper.DisplayType.HEX2:
                    return uint.Parse(this.Min, NumberStyles.HexNumber);
            }
            // BIT, TEXT and any other type with a non-empty Min fall through to a boxed int 0.
            return 0;
        }

        /// <summary>
        /// Mirror of GetMin for the upper bound, with the same boxed type for each display type,
        /// the HelperFunc.MaxRange fallback and the same parse exceptions.
        /// </summary>
        public object GetMax()
        {
            if (string.IsNullOrEmpty(this.Max))
                return HelperFunc.MaxRange(this._displaytype);
            switch (_displaytype)
            {
                case FENVOTIXHelper.DisplayType.INT:
                    return short.Parse(this.Max);
                case FENVOTIXHelper.DisplayType.INT2:
                    return int.Parse(this.Max);
                case FENVOTIXHelper.DisplayType.FLOAT:
                    return float.Parse(this.Max, CultureInfo.InvariantCulture);
                case FENVOTIXHelper.DisplayType.HEX:
                    return ushort.Parse(this.Max, NumberStyles.HexNumber);
                case FENVOTIXHelper.DisplayType.HEX2:
                    return uint.Parse(this.Max, NumberStyles.HexNumber);
            }
            return 0;
        }

        /// <summary>
        /// Passes both bounds, each rendered by HelperFunc.DisplayTypeToString for this item's
        /// type, as format arguments to the MessageID_72 resource; a parse exception from GetMin or
        /// GetMax propagates to the caller.
        /// </summary>
        public string GetRangeText()
        {
            return string.Format(AppResource.MessageID_72, HelperFunc.DisplayTypeToString(this._displaytype, this.GetMin()),
                HelperFunc.DisplayTypeToString(this._displaytype, this.GetMax()));
        }

        /// <summary>
        /// Maps a display type to a short code, e.g. INT2 gives "I2" and HEX2 gives "H2"; unlisted
        /// types give an empty string.
        /// </summary>
        public static string TypeIdentifier(FENVOTIXHelper.DisplayType _type)
        {
            switch (_type)
            {
                case FENVOTIXHelper.DisplayType.BIT: return "B";
                case FENVOTIXHelper.DisplayType.INT: return "I";
                case FENVOTIXHelper.DisplayType.INT2: return "I2";
                case FENVOTIXHelper.DisplayType.FLOAT: return "F";
                case FENVOTIXHelper.DisplayType.HEX: return "H";
                case FENVOTIXHelper.DisplayType.HEX2: return "H2";
                case FENVOTIXHelper.DisplayType.TEXT: return "T";
                default: return "";
            };
        }

        /// <summary>
        /// Literal English names, not read from AppResource, with an empty string for unlisted
        /// types.
        /// </summary>
        public static string TypeIdentifierFullName(FENVOTIXHelper.DisplayType _type)
        {
            switch (_type)
            {
                case FENVOTIXHelper.DisplayType.BIT: return "Bit";
                case FENVOTIXHelper.DisplayType.INT: return "Integer";
                case FENVOTIXHelper.DisplayType.INT2: return "Integer(2Words)";
                case FENVOTIXHelper.DisplayType.FLOAT: return "Floating Point";
                case FENVOTIXHelper.DisplayType.HEX: return "HEX";
                case FENVOTIXHelper.DisplayType.HEX2: return "HEX(2Words)";
                case FENVOTIXHelper.DisplayType.TEXT: return "Text";
                default: return "";
            };
        }

        private readonly ResourcesColor rc = new ResourcesColor();

        /// <summary>
        /// Reads the current theme, but each case returns the same color for dark and light, so the
        /// result depends only on the type; HEX and HEX2 share red, and unlisted types get gray.
        /// </summary>
        public static Color Typecolor(FENVOTIXHelper.DisplayType _type)
        {
            var cTheme = GetCurrentTheme.GetCurrentThemeName();
            switch (_type)
            {
                case FENVOTIXHelper.DisplayType.BIT:
                    if (cTheme == AppTheme.Dark) //D : B
                        return Color.FromArgb("#84F5E7");
                    else
                        return Color.FromArgb("#84F5E7");
                case FENVOTIXHelper.DisplayType.INT:
                    if (cTheme == AppTheme.Dark) //D : Int
                        return Color.FromArgb("#5FF65E");
                    else
                        return Color.FromArgb("#5FF65E");
                case FENVOTIXHelper.DisplayType.INT2:
                    if (cTheme == AppTheme.Dark) //D : Int2
                        return Color.FromArgb("#2A882A");
                    else
                        return Color.FromArgb("#2A882A");
                case FENVOTIXHelper.DisplayType.FLOAT:
                    if (cTheme == AppTheme.Dark) //D : F
                        return Color.FromArgb("#F054E6");
                    else
                        return Color.FromArgb("#F054E6");
                case FENVOTIXHelper.DisplayType.HEX:
                    if (cTheme == AppTheme.Dark) //D : H
                        return Color.FromArgb("#FF0000");
                    else
                        return Color.FromArgb("#FF0000");
                case FENVOTIXHelper.DisplayType.HEX2:
                    if (cTheme == AppTheme.Dark) //D : H
                        return Color.FromArgb("#FF0000");
                    else
                        return Color.FromArgb("#FF0000");
                case FENVOTIXHelper.DisplayType.TEXT:
                    if (cTheme == AppTheme.Dark) //D : T
                        return Color.FromArgb("#EDE94F");
                    else
                        return Color.FromArgb("#EDE94F");
                default: return Color.FromArgb("#808080");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string caller = "") =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(caller));

        /// <summary>
        /// Stores the new value and raises PropertyChanged with the calling property's name only
        /// when object.Equals reports a difference, then returns whether it changed; value types
        /// are boxed for the comparison, and assigning an equal value raises nothing.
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
    }
}
