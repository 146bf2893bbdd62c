/*
 * Holds the bindable state of a data view popup: visibility flags, images, entry text and keyboard
 * for its portrait and landscape edit layouts, plus the monitor items it shows. It only stores
 * values and has no commands or logic. Properties that go through SetProperty raise
 * PropertyChanged. Those with plain setters (most from IsSwitchWriteValueToggled on, and every
 * landscape and viewer one) change silently, so a bound view sees only the value present when it
 * last read the binding.
 */
using CommunityToolkit.Maui.Views;
using RemotePLC.Models.SQLite;
using RemotePLC.Resources;
using RemotePLC.Utilities;
using System.ComponentModel;
using System.Net.Sockets;
using System.Windows.Input;

namespace RemotePLC.PopupViewModels
{
    public class DataViewPopupVM : INotifyPropertyChanged
    {

        #region PropertyChanged
        //Eventhandler for property changed
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills caller with the calling member's name; unlike SetProperty, it
        /// raises the event with no equality check.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string caller = "")
        {
            // Raise the PropertyChanged event, passing the name of the property whose value has changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(caller));
        }

        /// <summary>
        /// Compares with object.Equals, which accepts null on either side and compares value types
        /// by value. Only on a difference is the field written and the event raised with the
        /// caller's property name. Example: setting IsVisibleDataViewPopup to true twice raises one
        /// event and returns true, then false.
        /// </summary>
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

        #region Public Properties
        /// <summary>
        /// Auto-property that raises no PropertyChanged when replaced.
        /// </summary>
        public Models.MonitorItem monitorItem { get; set; }
        /// <summary>
        /// A public field, not a property, so XAML bindings can't reach it; it is only usable from
        /// code.
        /// </summary>
        public Models.MonitorItem selectedItem;
        #endregion

        #region For Portrait Mode
        private string _txtBtnOnBulkOrEdit;
        private ImageSource _imgSrcClose;
        private bool _IsVisibleDataEditViewPopupPortrait;
        private bool _isVisibleDataEditViewPopupLndscpe;
        private bool _isVisibleDataViewPopup;
        private bool _isVisibleEntryNewValue;
        private bool _isSwitchWriteValueToggled;
        private bool _isSwitchWriteValueVisible;
        private bool _isVisibleEnrtyNewValueHexOnly;
        private ImageSource _imgValidTick;
        private string _entryNewValue;
        private bool _isVisibleInvalidTick;
        private bool _isVisibleValidTick;
        private bool _isVisibleGridIfAddressText;
        private Keyboard _entryKeyboard;
        private string _entryRange;
        public string TxtBtnOnBulkOrEdit
        {
            get => _txtBtnOnBulkOrEdit;
            set => SetProperty(ref _txtBtnOnBulkOrEdit, value);
        }

        public ImageSource ImgSrcClose
        {
            get => _imgSrcClose;
            set => SetProperty(ref _imgSrcClose, value);
        }

        public bool IsVisibleDataEditViewPopupPortrait
        {
            get => _IsVisibleDataEditViewPopupPortrait;
            set => SetProperty(ref _IsVisibleDataEditViewPopupPortrait, value);
        }

        public bool IsVisibleDataEditViewPopupLndscpe
        {
            get => _isVisibleDataEditViewPopupLndscpe;
            set => SetProperty(ref _isVisibleDataEditViewPopupLndscpe, value);
        }

        public bool IsVisibleDataViewPopup
        {
            get => _isVisibleDataViewPopup;
            set => SetProperty(ref _isVisibleDataViewPopup, value);
        }

        public bool IsVisibleEntryNewValue
        {
            get => _isVisibleEntryNewValue;
            set => SetProperty(ref _isVisibleEntryNewValue, value);
        }

        /// <summary>
        /// This and the setters after it assign the field directly and raise no PropertyChanged,
        /// except ImgValidTick and EntryNewValue.
        /// </summary>
        public bool IsSwitchWriteValueToggled
        {
            get => _isSwitchWriteValueToggled;
            set => _isSwitchWriteValueToggled = value;
        }

        public bool IsSwitchWriteValueVisible
        {
            get => _isSwitchWriteValueVisible;
            set => _isSwitchWriteValueVisible = value;
        }

        public bool IsVisibleEnrtyNewValueHexOnly
        {
            get => _isVisibleEnrtyNewValueHexOnly;
            set => _isVisibleEnrtyNewValueHexOnly = value;
        }

        public ImageSource ImgValidTick
        {
            get
            {
                return _imgValidTick;
            }
            set
            {
                // The reference check skips SetProperty when the same ImageSource instance is
                // assigned again; a different instance still goes through SetProperty's own Equals
                // test before notifying.
                if (_imgValidTick != value)
                {
                    SetProperty(ref _imgValidTick, value);
                }
            }
        }

        public string EntryNewValue
        {
            get => _entryNewValue;
            set => SetProperty(ref _entryNewValue, value);
        }

        public bool IsVisibleInvalidTick
        {
            get => _isVisibleInvalidTick;
            set => _isVisibleInvalidTick = value;
        }

        public bool IsVisibleValidTick
        {
            get => _isVisibleValidTick;
            set => _isVisibleValidTick = value;
        }

        public bool IsVisibleGridIfAddressText
        {
            get => _isVisibleGridIfAddressText;
            set => _isVisibleGridIfAddressText = value;
        }

        public Keyboard EntryKeyboard
        {
            get => _entryKeyboard;
            set => _entryKeyboard = value;
        }

        public string EntryRange
        {
            get => _entryRange;
            set => _entryRange = value;
        }
        #endregion

        #region For Lndscpe Mode
        /// <summary>
        /// The backing fields here and in the viewer region are public, so code can write them
        /// directly; neither that nor the property setters notify bound views.
        /// </summary>
        public string _entryView2Address;
        public string EntryView2Address
        {
            get => _entryView2Address;
            set => _entryView2Address = value;
        }
        public string _entryView2Nickname;
        public string EntryView2Nickname
        {
            get => _entryView2Nickname;
            set => _entryView2Nickname = value;
        }

        public string _entryView2Vlaue;
        public string EntryView2Vlaue
        {
            get => _entryView2Vlaue;
            set => _entryView2Vlaue = value;
        }

        public string _entryView2Comment;
        public string EntryView2Comment
        {
            get => _entryView2Comment;
            set => _entryView2Comment = value;
        }
        #endregion

        #region Viewer
        public string _lblPlcEngineLogin;
        public string LblPlcEngineLogin
        {
            get => _lblPlcEngineLogin;
            set => _lblPlcEngineLogin = value;
        }
        #endregion

    }
}
