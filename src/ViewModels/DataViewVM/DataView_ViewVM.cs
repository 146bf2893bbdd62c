/*
 * Polls a chosen list of PLC addresses and lets the user view, edit, bulk-edit and write their
 * values. Navigation or the list picker calls UpdateEngineInitial, which builds MonitorItem rows
 * from the stored list and the SQLite address table and caches them by list name. StartReadThread
 * then runs a main-thread loop that reads each row from ClickPLC.SelectedPLC and recolors it.
 * PageTitle ("Remote PLC Monitor", "Edit", "Bulk Edit") and IsToggle select the mode, and
 * LightYellow or Gray row frames mark pending edits that WriteCommand sends. The static bViewIndex
 * picks one of five row layouts.
 */
namespace RemotePLC.ViewModels.DataViewVM
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows.Input;
    using CommunityToolkit.Maui.Views;
    using Microsoft.Maui.ApplicationModel;
    using Microsoft.Maui.Controls;
    using Microsoft.Maui.Devices;
    using Microsoft.Maui.Graphics;
    using RemotePLC.FENVOTIXComm;
    using RemotePLC.Models;
    using RemotePLC.Models.JsonData;
    using RemotePLC.Models.SQLite;
    using RemotePLC.PopupViewModels;
    using RemotePLC.PopupViews;
    using RemotePLC.Resources;
    using RemotePLC.Utilities;
    using Application = Microsoft.Maui.Controls.Application;
    using Command = Microsoft.Maui.Controls.Command;
    using Environment = System.Environment;
    using ImageSource = Microsoft.Maui.Controls.ImageSource;
    using Keyboard = Microsoft.Maui.Keyboard;
    using Page = Microsoft.Maui.Controls.Page;
    using Task = System.Threading.Tasks.Task;

    /// <summary>
    /// Shell navigation puts the "selectedEngine" query value into Value, which OnNavigatedTo uses
    /// as the list to show when EngineInsp is still null.
    /// </summary>
    [QueryProperty(nameof(Value), "selectedEngine")]
    public class DataView_ViewVM : MyBaseViewModel
    {
        #region Constructor

        /// <summary>
        /// Calls OnPageLoad before the edit popup model and the commands are assigned, so its
        /// first-time block fills icons and labels at once. That block and GetCurrentViewSelection
        /// read ClickPLC.SelectedPLC and its account settings, so a PLC must already be selected
        /// when this view model is built.
        /// </summary>
        public DataView_ViewVM(DataViewPopupVM dataviewpopupvm, DataViewEditPopupVM datavieweditpopupvm, CommPopupVM commpopupvm)
            : base(commpopupvm)
        {
            this.dataviewpopupvm = dataviewpopupvm;
            this.OnPageLoad(this.AppTheme);
            this.datavieweditpopupvm = datavieweditpopupvm;
            // Both commands receive the tapped MonitorItem as their parameter, which entrycommand
            // and TogglecommandTapped need in order to update just that row.
            this.FocusedCommand = new Microsoft.Maui.Controls.Command<MonitorItem>(this.entrycommand);
            this.ToggleCommand = new Microsoft.Maui.Controls.Command<MonitorItem>(this.TogglecommandTapped);
            // Starts empty: rows join it only once an edit becomes valid or a bit switch differs
            // from the PLC, so the write button stays disabled until then.
            this.filledItems = new Dictionary<MonitorItem, bool>();
        }

        #endregion

        #region Custom Methods

        /// <summary>
        /// UpdateEngineInitial is async void and is not awaited, so the legend and the read loop
        /// start while the rows may still be loading; the loop waits in one-second steps until
        /// PLCAddressCharacteristics is set.
        /// </summary>
        public override void OnNavigatedTo()
        {
            try
            {
                base.OnNavigatedTo();

                // The list shown last, so a page shown again (after a popup) keeps a switched list.
                string engine = this.EngineInsp ?? this.Value;
                this.UpdateEngineInitial(engine);
                this.FillStaticLegend();
                this.StartReadThread();
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("DataView_ViewVM::OnNavigatedTo failed. " + ex.Message);
            }
        }

        public override void OnNavigatedFrom()
        {
            try
            {
                // Cancelling the token before base navigation handling lets the loop end at its
                // next check instead of reading for a page that is leaving.
                this.StopReadThread();
                base.OnNavigatedFrom();
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("DataView_ViewVM::OnNavigatedFrom failed. " + ex.Message);
            }
        }

        /// <summary>
        /// Called through Task.Run, so the token swap below happens on a pool thread while the loop
        /// itself is posted to the main thread, where every row value and color change is made.
        /// </summary>
        private void ReadDataFromPLC()
        {
            // Each loop owns its token source and cancels the one before, so only one loop runs.
            this._ctsReadThread?.Cancel();
            // The lambda captures this local cts, so a later call that replaces _ctsReadThread
            // cannot keep this loop alive: it still sees its own cancelled token.
            var cts = this._ctsReadThread = new CancellationTokenSource();

            // The polling loop runs on the main thread, so every await yields to the UI instead of
            // blocking it. It stops when the app state is Disconnected, when its token is
            // cancelled, or when the token source has been cleared by StopReadThread.
            MainThread
                .BeginInvokeOnMainThread(
                async () =>
                {
                    // Each pass reads every non-dummy row once, then pauses 100 ms, or 2000 ms in
                    // edit mode; only the breaks on the outer checks end the while loop.
                    while (true)
                    {
                        try
                        {
                            // StopReadThread sets the field to null, which ends this loop on its
                            // next pass even before the token check.
                            if (this._ctsReadThread != null)
                            {
                                if (ClickPLC.APPSTATE == ClickPLC.AppState.Disconnected)
                                {
                                    break;
                                }
                                else if (cts.Token.IsCancellationRequested)
                                {
                                    break;
                                }

                                // While the base model reports no connection the loop checks every
                                // 100 ms without reading anything.
                                if (!MyBaseViewModel.bIsPLCConnected)
                                {
                                    await Task.Delay(100);
                                    continue;
                                }

                                // No selected PLC, no active session, no rows loaded yet, or a
                                // PingResume state: wait one second and try again without leaving
                                // the loop.
                                if (ClickPLC.SelectedPLC == null || !ClickPLC.SelectedPLC.IsSessionActive || this.PLCAddressCharacteristics == null || ClickPLC.APPSTATE == ClickPLC.AppState.PingResume)
                                {
                                    await Task.Delay(1000);
                                    continue;
                                }
                                // The list and layout methods replace PLCAddressCharacteristics
                                // instead of changing it, so a pass already underway keeps
                                // enumerating the old collection; rows that are the same objects
                                // in both still receive their values.
                                foreach (var item in this.PLCAddressCharacteristics)
                                {
                                    if (!item.IsDummyGridVisible)
                                    {
                                        // The breaks inside this foreach end only the current
                                        // pass; the pause at the bottom of the while loop and the
                                        // checks at its top then decide whether to stop.
                                        if (cts.Token.IsCancellationRequested)
                                        {
                                            break;
                                        }

                                        if (!MyBaseViewModel.bIsPLCConnected)
                                        {
                                            await Task.Delay(100);
                                            break;
                                        }

                                        if (ClickPLC.SelectedPLC == null || !ClickPLC.SelectedPLC.IsSessionActive)
                                        {
                                            break;
                                        }

                                        // Read takes the row's memory type, address and type
                                        // length; an empty string or "ERR" counts as a failed
                                        // read.
                                        var result = await ClickPLC.SelectedPLC.Read(item.MemoryType, item.Address, item.TypeLength);
                                        if (result == string.Empty || result == "ERR")
                                        {
                                            // After a failed read, continue moves on to the next
                                            // row of this pass while still connected; if the
                                            // connection dropped meanwhile, the pass ends instead.
                                            await Task.Delay(100);
                                            if (MyBaseViewModel.bIsPLCConnected)
                                            {
                                                continue;
                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }

                                        // Value is stored on every successful read, while the
                                        // colors below are refreshed only when more than a second
                                        // has passed since LastUpdated.
                                        item.Value = result;

                                        // TimeSpan.TicksPerSecond is 10,000,000, so a row whose
                                        // LastUpdated lies 12,000,000 ticks back is recolored and
                                        // one 5,000,000 ticks back is not.
                                        if (DateTime.Now.Ticks - item.LastUpdated > TimeSpan.TicksPerSecond)
                                        {
                                            if (string.IsNullOrEmpty(item.Value))
                                            {
                                                ErrorLogging.LogError("Read Failed!!!");
                                            }

                                            // Outside monitor mode read-only rows keep a
                                            // transparent bit cell, in line with the gray styling
                                            // UpdateOnBulkEdit gives them.
                                            if (item.IsAddressReadOnly && this.PageTitle != "Remote PLC Monitor")
                                            {
                                                item.BgColorBitValue = ColorCodes.TransparentColor;
                                            }
                                            else
                                            {
                                                // Only the strings "ON" and "OFF" color the bit
                                                // cell; any other value, including numbers and text,
                                                // gets a transparent background.
                                                switch (item.Value)
                                                {
                                                    case "ON":
                                                        item.BgColorBitValue = this.AppTheme == AppTheme.Light ? ColorCodes.BitValueONColor : ColorCodes.BitValueONDarkColor;
                                                        break;
                                                    case "OFF":
                                                        item.BgColorBitValue = ColorCodes.DisabledValueColor;
                                                        break;
                                                    default:
                                                        item.BgColorBitValue = ColorCodes.TransparentColor;
                                                        break;
                                                }
                                            }

                                            item.ValueTxtColor = this.AppTheme == AppTheme.Light ? ColorCodes.BlackColor : ColorCodes.SmokeColor;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLogging.LogError("DataView_ViewVM::ReadDataFromPLC failed. " + ex.Message);
                        }

                        // Edit mode reads far less often, one pass per two seconds, than view mode
                        // with its 100 ms pause.
                        if (this.IsToggle)
                        {
                            await Task.Delay(2000);
                        }
                        else
                        {
                            await Task.Delay(100);
                        }
                    }
                });
        }

        /// <summary>
        /// Runs from the constructor and again later with a theme; the colors set here and in the
        /// row methods read AppTheme, so re-running the mode setup below recolors the visible rows.
        /// </summary>
        public override void OnPageLoad(AppTheme oSAppTheme)
        {
            try
            {
                base.OnPageLoad(oSAppTheme);
                // A null title means the page starts in monitor mode; the title string is compared
                // throughout as the mode key, so changing the text breaks those checks.
                this.PageTitle = this.PageTitle ?? "Remote PLC Monitor";
                this.IsVisibleCancelMode = !this.IsVisibleStkMode;

                // bOnce limits icon loading and the starting labels to the first call; later calls
                // keep whatever mode labels are current.
                if (this.bOnce)
                {
                    this.bOnce = false;
                    this.IsVisibleSelectedItemView = true;
                    this.IsVisibleStkListName = true;
                    this.IsVisibleWriteBtn = false;
                    this.IsWriteBtnEnable = false;
                    this.LblSelectedMode = "View Mode";
                    // Needs ClickPLC.SelectedPLC; if it is null this line throws, the catch logs
                    // it, and the rest of the setup is skipped.
                    this.LblPLCName = "PLC Name: " + ClickPLC.SelectedPLC.Name;
                    this.ImgSrcBulkEdit = ImageSource.FromFile("bulkedit.png");
                    this.ImgSrcEdit = ImageSource.FromFile("edit_fill0_wght400_grad0_opsz.png");
                    this.ImgSrcDataView = ImageSource.FromFile("listchange.png");
                    this.ImgWrite = ImageSource.FromFile("writetoplc.png");
                    this.ImgCancel = ImageSource.FromFile("cancel_fill0_wght400_grad0_opsz.png");
                    this.IsEnableWrite = false;
                    this.WriteFrameBG = Colors.Gray;
                }

                this.ImgSrcBack = Constant.ImgBack(this.AppTheme == AppTheme.Dark);
                this.ImgSrcSetting = ImageSource.FromFile("settings_fill0_wght400_grad0_opsz.png");
                this.ImgSrcList = ImageSource.FromFile("listchange.png");

                // Order matters: GetCurrentViewSelection sets bViewIndex, which both the label
                // colors and the row layout applied next depend on.
                this.GetCurrentViewSelection();
                this.UpdateViewColorOnSettingFrame();

                // With a list already shown, the current mode is entered again so rows get this
                // theme's colors; the default branch passes the same list name and so only
                // restyles the cached rows.
                if (this.EngineInsp != null)
                {
                    switch (this.PageTitle)
                    {
                        case "Bulk Edit":
                            this.OnBulkEdit();
                            break;
                        case "Edit":
                            this.CommandEditClicked();
                            break;
                        default:
                            this.UpdateEngineInitial(this.EngineInsp);
                            break;
                    }

                    this.FillStaticLegend();
                }

                // Edit mode keeps its label after a reload, since the first-time block above sets
                // "View Mode".
                if (this.IsToggle)
                {
                    this.LblSelectedMode = "Edit Mode";
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("DataView_ViewVM::OnPageLoad failed. " + ex.Message);
            }
        }

        /// <summary>
        /// Reads the account's ViewSelect flags, whose positions 0 to 4 follow the ViewList values,
        /// and picks the active layout index into the static bViewIndex.
        /// </summary>
        private void GetCurrentViewSelection()
        {
            // The stored account name is lower-cased but SelectedPLC.AccountName is compared as it
            // is, so a match needs that name already in lower case; no match leaves accountInfo
            // null and the next line throws.
            var accountInfo = ClickPLC.SelectedPLC.remotePLCSettingJson.AccountsInfo.Find(x => x.AccountName.ToLower() == ClickPLC.SelectedPLC.AccountName);
            // ViewSelect needs at least five entries; Convert.ToBoolean makes any non-zero entry
            // visible, so [1, 0, 1, 1, 0] shows the first, third and fourth layout options.
            int[] viewSelect = accountInfo.ViewSelect.ToArray();

            this.IsVisibleAddressNNickNValue = Convert.ToBoolean(viewSelect[0]);
            this.IsVisibleAddressNCommentNValue = Convert.ToBoolean(viewSelect[1]);
            this.IsVisibleAddressNValue = Convert.ToBoolean(viewSelect[2]);
            this.IsVisibleNickNValue = Convert.ToBoolean(viewSelect[3]);
            this.IsVisibleCommentNValue = Convert.ToBoolean(viewSelect[4]);

            // -1 means no layout has been chosen on this device yet; the account's DefaultView is
            // used then, e.g. 2 selects AddressNValue.
            if (AppSetting.DataViewViewType == -1)
            {
                bViewIndex = accountInfo.DefaultView;
            }
            else
            {
                bViewIndex = AppSetting.DataViewViewType;
            }
        }

        /// <summary>
        /// Highlights the settings-frame label of the current layout: four labels get the theme's
        /// normal color and the one for bViewIndex the selected color; an index outside 0 to 4
        /// leaves all five labels as they were.
        /// </summary>
        private void UpdateViewColorOnSettingFrame()
        {
            try
            {
                Color normalColor = this.AppTheme == AppTheme.Light ? ColorCodes.BlackColor : ColorCodes.SmokeColor;
                Color selectedColor = this.AppTheme == AppTheme.Light ? ColorCodes.LightLblSelectedColor : ColorCodes.DarkLblSelectedColor;

                switch (bViewIndex)
                {
                    case (int)ViewList.AddressNNicknameNValue:
                        this.LblCommentNValueTextColor = normalColor;
                        this.LblNickNValueTextColor = normalColor;
                        this.LblAddressNValueTextColor = normalColor;
                        this.LblAddressNCommentNValueTextColor = normalColor;
                        this.LblAddressNNickNValueTextColor = selectedColor;
                        break;
                    case (int)ViewList.AddressNCommentNValue:
                        this.LblCommentNValueTextColor = normalColor;
                        this.LblNickNValueTextColor = normalColor;
                        this.LblAddressNValueTextColor = normalColor;
                        this.LblAddressNNickNValueTextColor = normalColor;
                        this.LblAddressNCommentNValueTextColor = selectedColor;
                        break;
                    case (int)ViewList.AddressNValue:
                        this.LblCommentNValueTextColor = normalColor;
                        this.LblNickNValueTextColor = normalColor;
                        this.LblAddressNCommentNValueTextColor = normalColor;
                        this.LblAddressNNickNValueTextColor = normalColor;
                        this.LblAddressNValueTextColor = selectedColor;
                        break;
                    case (int)ViewList.NicknameNValue:
                        this.LblCommentNValueTextColor = normalColor;
                        this.LblAddressNValueTextColor = normalColor;
                        this.LblAddressNCommentNValueTextColor = normalColor;
                        this.LblAddressNNickNValueTextColor = normalColor;
                        this.LblNickNValueTextColor = selectedColor;
                        break;
                    case (int)ViewList.CommentNValue:
                        this.LblNickNValueTextColor = normalColor;
                        this.LblAddressNValueTextColor = normalColor;
                        this.LblAddressNCommentNValueTextColor = normalColor;
                        this.LblAddressNNickNValueTextColor = normalColor;
                        this.LblCommentNValueTextColor = selectedColor;
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("DataView_ViewVM::UpdateViewColorOnSettingFrame failed. " + ex.Message);
            }
        }

        /// <summary>
        /// Builds the legend of type markers shown with the list, one entry per distinct
        /// TypeIdentifier, in enum order.
        /// </summary>
        private void FillStaticLegend()
        {
            try
            {
                // A fresh collection on each call, so showing the page again does not pile up
                // duplicate legend entries.
                this.AddressesDispType = new ObservableCollection<AddressDisplayTypeList>();

                foreach (FENVOTIXHelper.DisplayType displayType in Enum.GetValues(typeof(FENVOTIXHelper.DisplayType)))
                {
                    // Skips a type whose short identifier is already listed, so when two display
                    // types share an identifier the first in enum order supplies the full name and
                    // color.
                    if (this.AddressesDispType.FirstOrDefault(i => i.AddressDataType == MonitorItem.TypeIdentifier(displayType)) == null)
                    {
                        var addressDisplayType = new AddressDisplayTypeList
                        {
                            AddressDataType = MonitorItem.TypeIdentifier(displayType),
                            AddressDataTypeFullName = MonitorItem.TypeIdentifierFullName(displayType),
                            TypeColor = MonitorItem.Typecolor(displayType),
                        };

                        // Entries carrying HEX2's full name are left out of the legend.
                        if (addressDisplayType.AddressDataTypeFullName != MonitorItem.TypeIdentifierFullName(FENVOTIXHelper.DisplayType.HEX2))
                        {
                            this.AddressesDispType.Add(addressDisplayType);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("DataView_ViewVM::FillStaticLegend failed. " + ex.Message);
            }
        }

        /// <summary>
        /// async void, so callers cannot await it and its exceptions end in its own catch. It turns
        /// bViewIndex into layout flags, loads the named list's rows when that list is not the one
        /// shown, resets each row's display state, and refreshes the list names the picker offers.
        /// </summary>
        private async void UpdateEngineInitial(string engineInsp)
        {
            try
            {
                bool bisVisibleAddr = false;
                bool bisVisibleNN = false;
                bool bisVisibleNNAddrOnSame = false;
                bool bisVisibleComment = false;
                bool bisVisibleCommentAddrOnSame = false;
                // Defaults to a two-row value span; if bViewIndex matches no case, every
                // visibility flag stays false with span 2.
                int itemValueRowSpan = 2;

                // A null name, before any list is chosen, leaves the page untouched, including the
                // picker names.
                if (engineInsp == null)
                {
                    return;
                }

                // These cases mirror the arguments the five Show…Tapped commands pass to
                // ChangeInAddressListFromSettings; a layout changed in one place must be changed
                // in the other.
                switch (bViewIndex)
                {
                    case (int)ViewList.AddressNNicknameNValue:
                        bisVisibleAddr = true;
                        bisVisibleNN = true;
                        itemValueRowSpan = 2;
                        break;
                    case (int)ViewList.AddressNCommentNValue:
                        bisVisibleAddr = true;
                        bisVisibleComment = true;
                        itemValueRowSpan = 2;
                        break;
                    case (int)ViewList.AddressNValue:
                        bisVisibleAddr = true;
                        itemValueRowSpan = 1;
                        break;
                    case (int)ViewList.NicknameNValue:
                        bisVisibleNNAddrOnSame = true;
                        itemValueRowSpan = 1;
                        break;
                    case (int)ViewList.CommentNValue:
                        bisVisibleCommentAddrOnSame = true;
                        itemValueRowSpan = 1;
                        break;
                }

                // Rows are reloaded only on the first call or when the list name changes; picking
                // the shown list again just restyles its current rows.
                if (this.bAppearsFirstTime || engineInsp != this.EngineInsp)
                {
                    // EngineInsp is set before the await, so a call made while the rows are still
                    // loading already sees the new name.
                    this.EngineInsp = engineInsp;
                    var collectionTemp = new ObservableCollection<MonitorItem>();
                    // GetCurrentListData hands back cached MonitorItem objects, so showing a list
                    // again returns the same row instances with whatever state was left on them.
                    List<MonitorItem> listItems = await this.GetCurrentListData(this.EngineInsp);
                    // Records each shown row's ID and the value it had at load time.
                    this.lstdataViewValueUpdates = new List<DataViewLastValue>();

                    foreach (MonitorItem listItem in listItems)
                    {
                        // Dummy rows from the cached list are not put into the shown collection.
                        if (!listItem.IsDummyGridVisible)
                        {
                            listItem.IsEnabledViewCell = true;
                            collectionTemp.Add(listItem);
                            this.lstdataViewValueUpdates.Add(new DataViewLastValue { ID = listItem.ID, Value = listItem.Value });
                        }
                    }

                    // Assigning an empty collection and then the filled one raises two change
                    // notifications, so the list view is rebound to a new instance rather than
                    // updated item by item.
                    this.PLCAddressCharacteristics = new ObservableCollection<MonitorItem>();
                    this.PLCAddressCharacteristics = collectionTemp;
                    this.bAppearsFirstTime = false;
                }

                // Every shown row is reset for the current layout; Value becomes a single space,
                // so old readings disappear until the read loop fills them in again.
                foreach (MonitorItem item in this.PLCAddressCharacteristics)
                {
                    if (item.IsDummyGridVisible)
                    {
                        item.PLCFrameBGColor = Colors.Transparent;
                    }
                    else
                    {
                        item.Value = " ";
                        item.DispType = MonitorItem.TypeIdentifier(item._displaytype);
                        item.TypeColor = MonitorItem.Typecolor(item._displaytype);
                        item.IsVisibleAddressInGrid = bisVisibleAddr;
                        item.IsVisibleNickNameBelowDisplayType = bisVisibleNN;
                        item.IsVisibleNickNameAddressOnSame = bisVisibleNNAddrOnSame;
                        item.ItemValueRowSpan = itemValueRowSpan;
                        item.IsVisibleCommentBelowDisplayType = bisVisibleComment;
                        item.IsVisibleCommentAddressOnSame = bisVisibleCommentAddrOnSame;

                        // The two-line layouts show the value at the end of the type marker line
                        // for every type.
                        if (bViewIndex == Convert.ToInt32(ViewList.AddressNNicknameNValue) || bViewIndex == Convert.ToInt32(ViewList.AddressNCommentNValue))
                        {
                            item.IsVisibleValueEndDisplayType = true;
                            item.IsVisibleValueBelowDisplayType = false;
                        }

                        // In the one-line layouts a TEXT value goes below the marker, while other
                        // types keep it at the end of the line.
                        if (bViewIndex == Convert.ToInt32(ViewList.AddressNValue) || bViewIndex == Convert.ToInt32(ViewList.NicknameNValue) || bViewIndex == Convert.ToInt32(ViewList.CommentNValue))
                        {
                            if (item._displaytype != FENVOTIXHelper.DisplayType.TEXT)
                            {
                                item.IsVisibleValueEndDisplayType = true;
                                item.IsVisibleValueBelowDisplayType = false;
                            }
                            else
                            {
                                item.IsVisibleValueEndDisplayType = false;
                                item.IsVisibleValueBelowDisplayType = true;
                            }
                        }

                        // BIT rows use the fixed-width bit cell instead of the end-of-line value,
                        // whatever layout is active.
                        item.IsVisibleValueBitWidth = item._displaytype == FENVOTIXHelper.DisplayType.BIT;
                        if (item._displaytype == FENVOTIXHelper.DisplayType.BIT)
                        {
                            item.IsVisibleValueEndDisplayType = false;
                        }

                        // Monitor mode gets the plain frame and value text colors; under other
                        // titles the colors set by the edit methods stay.
                        if (this.PageTitle == "Remote PLC Monitor")
                        {
                            item.PLCFrameBGColor = this.AppTheme == AppTheme.Light ? ColorCodes.SmokeColor : ColorCodes.DarkPLCFrameBgColor;
                            item.ValueTxtColor = this.AppTheme == AppTheme.Light ? ColorCodes.BlackColor : ColorCodes.SmokeColor;
                        }

                        if (item.IsAddressReadOnly && this.PageTitle != "Remote PLC Monitor")
                        {
                            item.BgColorBitValue = ColorCodes.TransparentColor;
                        }
                        else
                        {
                            switch (item.Value)
                            {
                                case "ON":
                                    item.BgColorBitValue = this.AppTheme == AppTheme.Light ? ColorCodes.BitValueONColor : ColorCodes.BitValueONDarkColor;
                                    break;
                                case "OFF":
                                    item.BgColorBitValue = ColorCodes.DisabledValueColor;
                                    break;
                                default:
                                    item.BgColorBitValue = ColorCodes.TransparentColor;
                                    break;
                            }
                        }
                    }
                }

                // Only lists whose UseThisList flag is set are offered in the picker that
                // OnEngineInsp opens; this uses the same account lookup as
                // GetCurrentViewSelection.
                List<DataViewItem> dataViewItems = ClickPLC.SelectedPLC.remotePLCSettingJson.AccountsInfo.Find(x => x.AccountName.ToLower() == ClickPLC.SelectedPLC.AccountName).RemotePLCSettingItems.DataView;
                var listNames = new List<string>();
                foreach (DataViewItem dataViewItem in dataViewItems)
                {
                    if (dataViewItem.UseThisList)
                    {
                        listNames.Add(dataViewItem.ListName);
                    }
                }

                this.strEngineNames = listNames.ToArray();
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("DataView_ViewVM::UpdateEngineInitial failed. " + ex.Message);
            }
        }

        /// <summary>
        /// Builds the rows of a named list once and caches them in mapEngineList; later calls for
        /// that name return the cached rows without touching the database.
        /// </summary>
        private async System.Threading.Tasks.Task<List<MonitorItem>> GetCurrentListData(string engineInsp)
        {
            try
            {
                if (!this.mapEngineList.ContainsKey(engineInsp))
                {
                    // A name missing from ViewLists leaves viewList null and the next line throws;
                    // the catch logs it, the key stays absent, and the lookup after the catch
                    // throws KeyNotFoundException for UpdateEngineInitial's catch to log.
                    DataViewJsonData viewList = ClickPLC.SelectedPLC.dataViewJson.ViewLists.Find(x => x.ListName == engineInsp);
                    List<ViewItem> viewItems = viewList.ViewItems;
                    var lstMonitorList = new List<MonitorList>();
                    var lstMonitor = new MonitorList { Name = viewList.ListName };
                    var lstItems = new List<MonitorItem>();

                    foreach (ViewItem viewItem in viewItems)
                    {
                        // Each view item's AddrKey is looked up in the SQLite address table; a key
                        // with no row is skipped, so the list can hold fewer rows than ViewItems.
                        DataViewAddressSQLite address = await ClickPLC.SelectedPLC.DB.GetAddressAsync(viewItem.AddrKey);
                        if (address != null)
                        {
                            // BIT stays the display type when DataType matches none of the cases
                            // below.
                            FENVOTIXHelper.DisplayType displayType = FENVOTIXHelper.DisplayType.BIT;
                            string initialValue = Convert.ToString(address.InitialValue);

                            switch ((FENVOTIXHelper.DisplayType)address.DataType)
                            {
                                case FENVOTIXHelper.DisplayType.BIT:
                                    displayType = FENVOTIXHelper.DisplayType.BIT;
                                    // A BIT initial value of 0 shows "OFF" and any other number
                                    // "ON", the same strings the read loop's color switch looks
                                    // for.
                                    initialValue = address.InitialValue == 0 ? "OFF" : "ON";
                                    break;
                                case FENVOTIXHelper.DisplayType.INT:
                                case FENVOTIXHelper.DisplayType.INT2:
                                case FENVOTIXHelper.DisplayType.FLOAT:
                                case FENVOTIXHelper.DisplayType.HEX:
                                case FENVOTIXHelper.DisplayType.HEX2:
                                    displayType = (FENVOTIXHelper.DisplayType)address.DataType;
                                    break;
                                case FENVOTIXHelper.DisplayType.TEXT:
                                    displayType = FENVOTIXHelper.DisplayType.TEXT;
                                    // TEXT rows start blank; the numeric types keep
                                    // Convert.ToString of the stored initial value.
                                    initialValue = " ";
                                    break;
                            }

                            // An empty nickname or comment becomes a single space, which is why
                            // other methods test NickName and Comment against both "" and " ".
                            var monitorItem = new MonitorItem(
                                address.ID,
                                viewItem.Address,
                                address.MemoryType,
                                address.Address,
                                string.IsNullOrEmpty(address.Nickname) ? " " : address.Nickname,
                                string.IsNullOrEmpty(address.Comment) ? " " : address.Comment,
                                displayType,
                                initialValue,
                                viewItem.ReadOnly,
                                viewItem.Max,
                                viewItem.Min,
                                viewItem.Length);
                            lstItems.Add(monitorItem);
                        }
                    }

                    // Each list is stored as a one-element list of MonitorList named after it, and
                    // found again below by FindIndex on that name.
                    lstMonitor.lstItems = lstItems;
                    lstMonitorList.Add(lstMonitor);
                    this.mapEngineList[engineInsp] = lstMonitorList;
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("DataView_ViewVM::GetCurrentListData failed. " + ex.Message);
            }

            List<MonitorList> monitorLists = this.mapEngineList[engineInsp];
            int index = monitorLists.FindIndex(x => x.Name == engineInsp);
            return monitorLists[index].lstItems;
        }

        /// <summary>
        /// Undoes the " (nickname)" or " (comment)" suffix that edit mode appends by cutting at the
        /// first space: "X1 (Start)" becomes "X1". A space at index 0 is not treated as a
        /// separator, and an address with no space is left unchanged.
        /// </summary>
        private static void RemoveAddressSuffix(MonitorItem item)
        {
            int spaceIndex = item.MemoryAddress.IndexOf(" ");
            if (spaceIndex > 0)
            {
                item.MemoryAddress = item.MemoryAddress.Remove(spaceIndex);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Receives the selectedEngine query value; it serves only as the fallback list name, since
        /// OnNavigatedTo prefers EngineInsp once that is set.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Each read of these command properties creates a new Command object bound to the handler.
        /// </summary>
        public ICommand OnNavigatedToCommand => new Command(this.OnNavigatedTo);

        public ICommand OnNavigatedFromCommand => new Command(this.OnNavigatedFrom);

        public ICommand FocusedCommand { get; set; }

        public ICommand? ToggleCommand { get; set; }

        /// <summary>
        /// Static, so the bulk-edit flag is shared by every instance; OnBulkEdit sets it and the
        /// edit, cancel and bulk-write paths clear it.
        /// </summary>
        public static bool bIsBulkEdit = false;

        /// <summary>
        /// Makes UpdateEngineInitial load rows on its first call even when EngineInsp already holds
        /// the same name.
        /// </summary>
        public bool bAppearsFirstTime = true;

        /// <summary>
        /// Static layout index matching ViewList; it outlives page instances, and the layout
        /// commands also save it to AppSetting.DataViewViewType.
        /// </summary>
        private static int bViewIndex;

        /// <summary>
        /// Static list that this class only clears, when an edit is cancelled and after a bulk
        /// write.
        /// </summary>
        private static readonly List<AddressNValueBeforeWrite> addressNValueBeforeWrites = new List<AddressNValueBeforeWrite>();

        /// <summary>
        /// List name to its built rows; nothing here removes entries, so each list is read from the
        /// database once per instance.
        /// </summary>
        private readonly Dictionary<string, List<MonitorList>> mapEngineList = new Dictionary<string, List<MonitorList>>();

        private PopupViewModels.DataViewPopupVM? dataviewpopupvm;

        private PopupViewModels.DataViewEditPopupVM datavieweditpopupvm;
        /// <summary>
        /// Token source of the newest read loop; null means no loop should run. ReadDataFromPLC,
        /// StartReadThread, StopReadThread and OnBulkEdit all change it.
        /// </summary>
        public CancellationTokenSource? _ctsReadThread;

        /// <summary>
        /// Guards the one-time setup block in OnPageLoad.
        /// </summary>
        private bool bOnce = true;

        // Control the Toogle Edit Mode
        private bool toggleAllowed = true;

        /// <summary>
        /// ID and value of each shown row at load time, filled by UpdateEngineInitial.
        /// </summary>
        private List<DataViewLastValue> lstdataViewValueUpdates = null;

        // Dynamic List of Style Items
        private Dictionary<MonitorItem, bool> filledItems;

        /// <summary>
        /// Tick images: yellow for an empty or unfinished entry, green for a value in range, red
        /// for one that is not. entrycommand, WriteCommand and the write checks compare a row's
        /// ImgValidTick with these by ToString, so a row's state is read from which of the three it
        /// holds.
        /// </summary>
        private ImageSource svgtickimageRed = ImageSource.FromFile("svgtickimagered.png");

        private ImageSource svgtickimageGreen = ImageSource.FromFile("svgtickimagegreen.png");

        private ImageSource svgtickimgyellow = ImageSource.FromFile("svgtickimageyellow.png");

        #region "Image Resource"

        private ImageSource _imgSrcBack = null;

        private ImageSource _imgSrcSetting = null;

        private ImageSource _imgSrcList = null;

        private ImageSource _imgSrcBulkEdit = null;

        private ImageSource _imgSrcEdit = null;

        private ImageSource _imgSrcDataView = null;

        private ImageSource _imgCancel = null;

        private ImageSource _imgWrite = null;

        public ImageSource ImgSrcBack
        {
            get => this._imgSrcBack;

            set => this.SetProperty(ref this._imgSrcBack, value);
        }

        public ImageSource ImgSrcSetting
        {
            get => this._imgSrcSetting;

            set => this.SetProperty(ref this._imgSrcSetting, value);
        }

        public ImageSource ImgSrcList
        {
            get => this._imgSrcList;

            set => this.SetProperty(ref this._imgSrcList, value);
        }

        public ImageSource ImgSrcBulkEdit
        {
            get => this._imgSrcBulkEdit;

            set => this.SetProperty(ref this._imgSrcBulkEdit, value);
        }

        public ImageSource ImgSrcEdit
        {
            get => this._imgSrcEdit;

            set => this.SetProperty(ref this._imgSrcEdit, value);
        }

        public ImageSource ImgSrcDataView
        {
            get => this._imgSrcDataView;

            set => this.SetProperty(ref this._imgSrcDataView, value);
        }

        public ImageSource ImgCancel
        {
            get => this._imgCancel;

            set => this.SetProperty(ref this._imgCancel, value);
        }

        public ImageSource ImgWrite
        {
            get => this._imgWrite;

            set => this.SetProperty(ref this._imgWrite, value);
        }
        #endregion

        #region "Visibility"
        private bool _isVisibleEditCancelWrite = false;

        private bool _isVisibleStkListName;

        private double _selectionEngineWidth = 0;

        private bool _isVisibleAddressNNickNValue;

        private bool _isVisibleAddressNCommentNValue;

        private bool _isVisibleAddressNValue;

        private bool _isVisibleNickNValue;

        private bool _isVisibleCommentNValue;

        public bool IsVisibleEditCancelWrite
        {
            get => this._isVisibleEditCancelWrite;

            set => this.SetProperty(ref this._isVisibleEditCancelWrite, value);
        }

        public bool IsVisibleStkListName
        {
            get => this._isVisibleStkListName;

            set => this.SetProperty(ref this._isVisibleStkListName, value);
        }

        public double SelectionEngineWidth
        {
            get => this._selectionEngineWidth;

            set => this.SetProperty(ref this._selectionEngineWidth, value);
        }

        public bool IsVisibleAddressNNickNValue
        {
            get => this._isVisibleAddressNNickNValue;

            set => this.SetProperty(ref this._isVisibleAddressNNickNValue, value);
        }

        public bool IsVisibleAddressNCommentNValue
        {
            get => this._isVisibleAddressNCommentNValue;

            set => this.SetProperty(ref this._isVisibleAddressNCommentNValue, value);
        }

        public bool IsVisibleAddressNValue
        {
            get => this._isVisibleAddressNValue;

            set => this.SetProperty(ref this._isVisibleAddressNValue, value);
        }

        public bool IsVisibleNickNValue
        {
            get => this._isVisibleNickNValue;

            set => this.SetProperty(ref this._isVisibleNickNValue, value);
        }

        public bool IsVisibleCommentNValue
        {
            get => this._isVisibleCommentNValue;

            set => this.SetProperty(ref this._isVisibleCommentNValue, value);
        }

        #endregion

        #region Properties

        // List of Display Type Address for the Legend
        private ObservableCollection<AddressDisplayTypeList>? _AddressesDispType = null;

        // Name of the Engine or Monitor View List
        private string? _EngineInsp = null;

        // List of View Item
        private string[] strEngineNames;

        // List of Monitor Item
        private ObservableCollection<MonitorItem>? _PLCAddressCharacteristics = null;

        private MonitorItem? _selectedPLC = null;

        private MonitorItem? _tempSelectedPLC = null;

        private string? _changedEngineInsp = null;

        private string? _tempchangedEngineInsp = null;

        private Keyboard _entryKeyboard;
        private bool _isVisibleViewFalse;
        private bool _isVisibleViewBulk2;
        private bool _isVisibleListChange;
        private bool _isVisibleViewChange3;
        private Color _lblAddressNNickNValueTextColor;
        private Color _lblAddressNCommentNValueTextColor;
        private Color _lblAddressNValueTextColor;
        private Color _lblNickNValueTextColor;
        private Color _lblCommentNValueTextColor;

        /// <summary>
        /// The setter notifies on every assignment, even when the same collection is assigned
        /// again.
        /// </summary>
        public ObservableCollection<AddressDisplayTypeList> AddressesDispType
        {
            get => this._AddressesDispType;

            set
            {
                this._AddressesDispType = value;
                this.OnPropertyChanged(nameof(this.AddressesDispType));
            }
        }

        // Name of the Engine or Monitor View List
        public string EngineInsp
        {
            get => this._EngineInsp;

            set => this.SetProperty(ref this._EngineInsp, value);
        }

        // List of Monitor Item
        public ObservableCollection<MonitorItem>? PLCAddressCharacteristics
        {
            get => this._PLCAddressCharacteristics;

            // Unlike SetProperty, this notifies on every assignment, so each of the paired
            // empty-then-filled assignments in the list methods raises its own notification.
            set
            {
                this._PLCAddressCharacteristics = value;
                this.OnPropertyChanged(nameof(this.PLCAddressCharacteristics));
            }
        }

        /// <summary>
        /// Works as a tap handler: a selected row is passed to OnPLCSelection and the selection is
        /// then cleared, so the same row can be tapped again.
        /// </summary>
        public MonitorItem SelectedPLC
        {
            get => this._selectedPLC;

            set
            {
                this._selectedPLC = value;

                if (this._selectedPLC == null)
                {
                    return;
                }

                // The tapped row is kept in _tempSelectedPLC because _selectedPLC is cleared a few
                // lines below.
                this._tempSelectedPLC = this._selectedPLC;

                // The view popup's local instance is never used. The edit popup gets a fresh view
                // model for each tap, so nothing typed earlier carries over.
                if (this.PageTitle == "Remote PLC Monitor")
                {
                    var vm = new DataViewPopupVM();
                }
                else
                {
                    this.datavieweditpopupvm = new DataViewEditPopupVM();
                }

                // OnPLCSelection runs synchronously up to its first await, so the row is still in
                // SelectedPLC when that method reads it; the selection is cleared only afterwards.
                this.OnPLCSelection(this._tempSelectedPLC);
                // The recursive set takes the null branch above and returns at once.
                this.SelectedPLC = null;
                this.OnPropertyChanged(nameof(this.SelectedPLC));
            }
        }

        // Engine Name on Tap
        public string ChangedEngineInsp
        {
            get => this._changedEngineInsp;

            set
            {
                // Same tap pattern as SelectedPLC: the name is handed on and the property reset to
                // null so the same list can be picked again.
                this._changedEngineInsp = value;

                if (this._changedEngineInsp == null)
                {
                    return;
                }

                this._tempchangedEngineInsp = this._changedEngineInsp;
                this.OnChangedEngineInsp(this._tempchangedEngineInsp);
                this.ChangedEngineInsp = null;
                this.OnPropertyChanged(nameof(this.ChangedEngineInsp));
            }
        }

        /// <summary>
        /// Hides the list frame, then loads the chosen list; UpdateEngineInitial is not awaited.
        /// </summary>
        private void OnChangedEngineInsp(string engineName)
        {
            this.IsVisibleListChange = false;
            this.UpdateEngineInitial(engineName);
        }
        /// <summary>
        /// Decides what a row tap does from PageTitle and IsToggle: a details popup in view mode,
        /// the edit popup under Edit or Bulk Edit, or a pending bit flip in monitor edit mode.
        /// Every path after a successful openDialog calls closeDialog.
        /// </summary>
        private async void OnPLCSelection(MonitorItem tappedItem)
        {
            if (this.IsNavigating)
            {
                return;
            }

            // When openDialog returns false the tap is ignored and nothing is opened.
            if (!MyBaseViewModel.openDialog())
            {
                return;
            }

            try
            {
                // Dummy rows react to no tap.
                if (tappedItem.IsDummyGridVisible)
                {
                    MyBaseViewModel.closeDialog();
                    return;
                }

                // Read-only rows cannot be changed: in edit mode or under an edit title the tap
                // only shows a toast.
                if (tappedItem.IsAddressReadOnly && (this.IsToggle || this.PageTitle != "Remote PLC Monitor"))
                {
                    HelperFunc.ShowToast(AppResource.MessageID_3);
                    MyBaseViewModel.closeDialog();
                    return;
                }

                // View mode opens the details popup for the row still held in SelectedPLC, copying
                // its address, nickname, value and comment.
                if (this.PageTitle == "Remote PLC Monitor" && !this.IsToggle)
                {
                    this.dataviewpopupvm.EntryView2Address = this.SelectedPLC.MemoryAddress;
                    this.dataviewpopupvm.EntryView2Nickname = this.SelectedPLC.NickName;
                    this.dataviewpopupvm.EntryView2Vlaue = this.SelectedPLC.Value;
                    this.dataviewpopupvm.EntryView2Comment = this.SelectedPLC.Comment;
                    await Application.Current.MainPage.ShowPopupAsync(new DataViewPopup(this.dataviewpopupvm));
                    MyBaseViewModel.closeDialog();
                    return;
                }

                // Under the Edit and Bulk Edit titles, a tap edits the row in DataViewEditPopup:
                // Edit writes at once, Bulk Edit ticks the row for the bulk write.
                if (this.PageTitle != "Remote PLC Monitor")
                {
                    var editvm = this.datavieweditpopupvm;
                    bool isBit = tappedItem._displaytype == FENVOTIXHelper.DisplayType.BIT;
                    editvm.selectedItem = tappedItem;
                    editvm.LblPlcEngineLogin = this.EngineInsp;
                    editvm.EntryView2Address = tappedItem.MemoryAddress;
                    editvm.EntryView2Nickname = tappedItem.NickName;
                    editvm.EntryView2Comment = tappedItem.Comment;
                    editvm.EntryView2Vlaue = tappedItem.Value;
                    // Edit writes from the popup, so its button reads Write; Bulk Edit only
                    // collects the value, so it reads OK.
                    editvm.TxtBtnOnBulkOrEdit = this.PageTitle == "Edit" ? "Write" : "OK";
                    // Non-BIT rows get a text entry and BIT rows a switch preset from the current
                    // "ON" or "OFF" value.
                    editvm.IsVisibleGridIfAddressText = editvm.IsVisibleEntryNewValue = !isBit;
                    editvm.IsSwitchWriteValueVisible = isBit;
                    editvm.IsSwitchWriteValueToggled = tappedItem.Value == "ON";
                    // INT and INT2 get the numeric keyboard; FLOAT, HEX, HEX2 and TEXT get the
                    // text keyboard.
                    editvm.EntryKeyboard = tappedItem._displaytype == FENVOTIXHelper.DisplayType.INT || tappedItem._displaytype == FENVOTIXHelper.DisplayType.INT2 ? Keyboard.Numeric : Keyboard.Text;
                    // TEXT shows the allowed length range from CHAR_MIN_RANGE up to TypeLength;
                    // other types use the row's own range text.
                    editvm.EntryRange = tappedItem._displaytype == FENVOTIXHelper.DisplayType.TEXT ? string.Format(AppResource.MessageID_71, Constant.CHAR_MIN_RANGE, Convert.ToString(tappedItem.TypeLength)) : tappedItem.GetRangeText();
                    await Application.Current.MainPage.ShowPopupAsync(new DataViewEditPopup(editvm));
                    MyBaseViewModel.closeDialog();
                    return;
                }

                // In monitor edit mode a BIT tap flips the wanted value. If the flipped value
                // equals the PLC's current one, the row is no longer pending and leaves
                // filledItems; otherwise it is marked and added.
                if (this.PageTitle == "Remote PLC Monitor" && this.IsToggle && tappedItem._displaytype == FENVOTIXHelper.DisplayType.BIT)
                {
                    tappedItem.IsToggledNewValue = !tappedItem.IsToggledNewValue;
                    tappedItem.PLCFrameBGColor = AppTheme == AppTheme.Light ? Colors.LightYellow : Colors.Gray;
                    // Example: Value "OFF" and IsToggledNewValue false. A first tap makes it true,
                    // neither match holds, so the row is added and stays LightYellow (Gray in the
                    // dark theme); a second tap makes it false, matching "OFF", so it is removed
                    // and its frame reset.
                    if (tappedItem.IsToggledNewValue && tappedItem.Value == "ON")
                    {
                        filledItems.Remove(tappedItem);
                        tappedItem.PLCFrameBGColor = AppTheme == AppTheme.Light ? ColorCodes.SmokeColor : ColorCodes.DarkPLCFrameBgColor;
                    }
                    else if (!tappedItem.IsToggledNewValue && tappedItem.Value == "OFF")
                    {
                        filledItems.Remove(tappedItem);
                        tappedItem.PLCFrameBGColor = AppTheme == AppTheme.Light ? ColorCodes.SmokeColor : ColorCodes.DarkPLCFrameBgColor;
                    }
                    else if (!filledItems.ContainsKey(tappedItem))
                    {
                        filledItems.Add(tappedItem, true);
                    }

                    // The write button follows filledItems: gray and disabled when it is empty,
                    // highlighted and enabled otherwise.
                    if (filledItems.Count == 0)
                    {
                        this.WriteFrameBG = Colors.Gray;
                        this.IsEnableWrite = false;
                    }
                    else
                    {
                        this.WriteFrameBG = ColorCodes.LightGridSelectColor;
                        this.IsEnableWrite = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("DataView_ViewVM::OnPLCSelection failed. " + ex.Message);
            }

            MyBaseViewModel.closeDialog();
        }
        public Keyboard EntryKeyboard
        {
            get => this._entryKeyboard;

            set => this.SetProperty(ref this._entryKeyboard, value);
        }

        public bool IsVisibleViewFalse
        {
            get => this._isVisibleViewFalse;

            set => this.SetProperty(ref this._isVisibleViewFalse, value);
        }

        public bool IsVisibleViewBulk2
        {
            get => this._isVisibleViewBulk2;

            set => this.SetProperty(ref this._isVisibleViewBulk2, value);
        }

        public bool IsVisibleListChange
        {
            get => this._isVisibleListChange;

            set => this.SetProperty(ref this._isVisibleListChange, value);
        }

        public bool IsVisibleViewChange3
        {
            get => this._isVisibleViewChange3;

            set => this.SetProperty(ref this._isVisibleViewChange3, value);
        }

        public Color LblAddressNNickNValueTextColor
        {
            get => this._lblAddressNNickNValueTextColor;

            set => this.SetProperty(ref this._lblAddressNNickNValueTextColor, value);
        }

        public Color LblAddressNCommentNValueTextColor
        {
            get => this._lblAddressNCommentNValueTextColor;

            set => this.SetProperty(ref this._lblAddressNCommentNValueTextColor, value);
        }

        public Color LblAddressNValueTextColor
        {
            get => this._lblAddressNValueTextColor;

            set => this.SetProperty(ref this._lblAddressNValueTextColor, value);
        }

        public Color LblNickNValueTextColor
        {
            get => this._lblNickNValueTextColor;

            set => this.SetProperty(ref this._lblNickNValueTextColor, value);
        }

        public Color LblCommentNValueTextColor
        {
            get => this._lblCommentNValueTextColor;

            set => this.SetProperty(ref this._lblCommentNValueTextColor, value);
        }

        /// <summary>
        /// The five layout commands differ only in the view index and flag set they pass, and each
        /// returns early when its layout is already active.
        /// </summary>
        public ICommand ShowAddressNNickNValueCommand => new Command(this.ShowAddressNNickNValueCommandTapped);

        private void ShowAddressNNickNValueCommandTapped()
        {
            try
            {
                if (bViewIndex == Convert.ToInt32(ViewList.AddressNNicknameNValue))
                {
                    return;
                }

                // Both the static index and the saved setting change, so the choice carries over
                // to new page instances and later loads.
                bViewIndex = Convert.ToInt32(ViewList.AddressNNicknameNValue);
                AppSetting.DataViewViewType = Convert.ToInt32(ViewList.AddressNNicknameNValue);
                // Address shown, nickname under the type marker, value spanning two rows.
                this.ChangeInAddressListFromSettings(true, true, false, false, false, 2);

                this.UpdateViewColorOnSettingFrame();
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("DataView_ViewVM::ShowAddressNNickNValueCommandTapped failed. " + ex.Message);
            }
        }

        public ICommand ShowAddressNCommentNValueCommand => new Command(this.ShowAddressNCommentNValueCommandTapped);

        private void ShowAddressNCommentNValueCommandTapped()
        {
            try
            {
                if (bViewIndex == Convert.ToInt32(ViewList.AddressNCommentNValue))
                {
                    return;
                }

                bViewIndex = Convert.ToInt32(ViewList.AddressNCommentNValue);
                AppSetting.DataViewViewType = Convert.ToInt32(ViewList.AddressNCommentNValue);
                // Address and comment under the marker, value spanning two rows.
                this.ChangeInAddressListFromSettings(true, false, false, true, false, 2);

                this.UpdateViewColorOnSettingFrame();
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("DataView_ViewVM::ShowAddressNCommentNValueCommandTapped failed. " + ex.Message);
            }
        }

        public ICommand ShowAddressNValueCommand => new Command(this.ShowAddressNValueCommandTapped);

        private void ShowAddressNValueCommandTapped()
        {
            try
            {
                if (bViewIndex == Convert.ToInt32(ViewList.AddressNValue))
                {
                    return;
                }

                bViewIndex = Convert.ToInt32(ViewList.AddressNValue);
                AppSetting.DataViewViewType = Convert.ToInt32(ViewList.AddressNValue);
                // Address only, value on one row.
                this.ChangeInAddressListFromSettings(true, false, false, false, false, 1);

                this.UpdateViewColorOnSettingFrame();
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("DataView_ViewVM::ShowAddressNValueCommandTapped failed. " + ex.Message);
            }
        }

        public ICommand ShowNickNValueCommand => new Command(this.ShowNickNValueCommandTapped);

        private void ShowNickNValueCommandTapped()
        {
            try
            {
                if (bViewIndex == Convert.ToInt32(ViewList.NicknameNValue))
                {
                    return;
                }

                bViewIndex = Convert.ToInt32(ViewList.NicknameNValue);

                AppSetting.DataViewViewType = Convert.ToInt32(ViewList.NicknameNValue);
                // Nickname on the address line, value on one row.
                this.ChangeInAddressListFromSettings(false, false, true, false, false, 1);

                this.UpdateViewColorOnSettingFrame();
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("DataView_ViewVM::ShowNickNValueCommandTapped failed. " + ex.Message);
            }
        }

        public ICommand ShowCommentNValueCommand => new Command(this.ShowCommentNValueCommandTapped);

        private void ShowCommentNValueCommandTapped()
        {
            try
            {
                if (bViewIndex == Convert.ToInt32(ViewList.CommentNValue))
                {
                    return;
                }

                bViewIndex = Convert.ToInt32(ViewList.CommentNValue);

                AppSetting.DataViewViewType = Convert.ToInt32(ViewList.CommentNValue);
                // Comment on the address line, value on one row.
                this.ChangeInAddressListFromSettings(false, false, false, false, true, 1);

                this.UpdateViewColorOnSettingFrame();
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("DataView_ViewVM::ShowCommentNValueCommandTapped failed. " + ex.Message);
            }
        }

        /// <summary>
        /// Applies a layout to the rows already shown without reloading them; dummy rows pass
        /// through untouched, and in edit mode the nickname or comment suffix on the address is
        /// swapped to match the layout.
        /// </summary>
        private void ChangeInAddressListFromSettings(bool isVisibleAddr, bool isVisibleNN, bool isVisibleNNAddrOnSame, bool isVisibleCommnt, bool isVisibleCommntOnAddress, int itemValueRowSpan)
        {
            try
            {
                // No list shown yet, so there is nothing to restyle.
                if (this.EngineInsp == null)
                {
                    return;
                }

                var collectionTemp = new ObservableCollection<MonitorItem>();

                // ToList copies the rows first, so the loop works on a snapshot while the same
                // items are gathered into a new collection.
                foreach (MonitorItem item in this.PLCAddressCharacteristics.ToList())
                {
                    if (item.IsDummyGridVisible)
                    {
                        collectionTemp.Add(item);
                        continue;
                    }

                    item.IsVisibleAddressInGrid = isVisibleAddr;
                    item.IsVisibleNickNameBelowDisplayType = isVisibleNN;
                    item.IsVisibleNickNameAddressOnSame = isVisibleNNAddrOnSame;
                    item.IsVisibleCommentBelowDisplayType = isVisibleCommnt;
                    item.ItemValueRowSpan = itemValueRowSpan;
                    item.IsVisibleCommentAddressOnSame = isVisibleCommntOnAddress;

                    if (bViewIndex == Convert.ToInt32(ViewList.AddressNNicknameNValue) || bViewIndex == Convert.ToInt32(ViewList.AddressNCommentNValue))
                    {
                        item.IsVisibleValueEndDisplayType = true;
                        item.IsVisibleValueBelowDisplayType = false;

                        // Indexes 0 and 1 are AddressNNicknameNValue and AddressNCommentNValue.
                        // The old suffix is stripped before a new one is added, so switching
                        // layouts in edit mode swaps a nickname suffix for a comment suffix
                        // instead of stacking them.
                        if (this.IsToggle && bViewIndex == 0)
                        {
                            RemoveAddressSuffix(item);
                            if (item.NickName != string.Empty && item.NickName != " " && !item.IsAddressReadOnly)
                            {
                                item.MemoryAddress = item.MemoryAddress + " (" + item.NickName + ")";
                            }
                        }

                        if (this.IsToggle && bViewIndex == 1)
                        {
                            RemoveAddressSuffix(item);
                            // Read-only rows and blank comments get no suffix.
                            if (item.Comment != string.Empty && item.Comment != " " && !item.IsAddressReadOnly)
                            {
                                item.MemoryAddress = item.MemoryAddress + " (" + item.Comment + ")";
                            }
                        }
                    }

                    if (bViewIndex == Convert.ToInt32(ViewList.AddressNValue) || bViewIndex == Convert.ToInt32(ViewList.NicknameNValue) || bViewIndex == Convert.ToInt32(ViewList.CommentNValue))
                    {
                        if (item._displaytype != FENVOTIXHelper.DisplayType.TEXT)
                        {
                            item.IsVisibleValueEndDisplayType = true;
                            item.IsVisibleValueBelowDisplayType = false;
                        }
                        else
                        {
                            item.IsVisibleValueEndDisplayType = false;
                            item.IsVisibleValueBelowDisplayType = true;
                        }

                        // One-line layouts show no suffix in edit mode, and there the value stays
                        // at the end of the line even for TEXT.
                        if (this.IsToggle)
                        {
                            item.IsVisibleValueEndDisplayType = true;
                            RemoveAddressSuffix(item);
                        }
                    }

                    // BIT rows use the bit cell whatever the placement chosen above.
                    if (item._displaytype == FENVOTIXHelper.DisplayType.BIT)
                    {
                        item.IsVisibleValueBitWidth = true;
                        item.IsVisibleValueEndDisplayType = false;
                    }

                    collectionTemp.Add(item);
                }

                this.PLCAddressCharacteristics = new ObservableCollection<MonitorItem>();
                this.PLCAddressCharacteristics = collectionTemp;
                // Closes the layout settings frame once a layout has been applied.
                this.IsVisibleViewChange3 = false;
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("DataView_ViewVM::ChangeInAddressListFromSettings failed. " + ex.Message);
            }
        }

        public ICommand CommandEngineInsp => new Command(this.OnEngineInsp);

        public ICommand ToHideListFrame => new Command(this.OnHideListFrame);

        public ICommand ToHideListFrame1 => new Microsoft.Maui.Controls.Command<object>(this.OnHideListFrame1);

        public ICommand SettingClicked => new Microsoft.Maui.Controls.Command<object>(this.SettingClickedCommand);

        /// <summary>
        /// Picking Cancel (MessageID_66) or dismissing the sheet leaves the current list unchanged.
        /// </summary>
        private async void OnEngineInsp()
        {
            if (this.IsNavigating)
            {
                return;
            }

            if (!MyBaseViewModel.openDialog())
            {
                return;
            }

            try
            {
                // IsActionSheetVisible stays true while the sheet is open and is cleared after
                // closeDialog, also when the sheet throws.
                Constant.IsActionSheetVisible = true;
                // DisplayActionSheet returns the chosen name, the cancel text, or null when
                // dismissed; strEngineNames must already have been filled by UpdateEngineInitial.
                string selectedList = await Application.Current.MainPage.DisplayActionSheet(AppResource.MessageID_59, AppResource.MessageID_66, null, this.strEngineNames);
                if (selectedList != null && selectedList != AppResource.MessageID_66)
                {
                    this.UpdateEngineInitial(selectedList);
                    // The choice is also saved to the recent list under a fixed label that
                    // contains a line break.
                    ClickPLC.SelectedPLC.DB.AddToRecently("Remote PLC \n Monitor", selectedList);
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("DataView_ViewVM::OnEngineInsp failed. " + ex.Message);
            }

            MyBaseViewModel.closeDialog();
            Constant.IsActionSheetVisible = false;
        }

        private void OnHideListFrame1(object obj)
        {
        }

        /// <summary>
        /// Closes both the list frame and the layout settings frame.
        /// </summary>
        private void OnHideListFrame()
        {
            this.IsVisibleListChange = false;
            this.IsVisibleViewChange3 = false;
        }

        private void SettingClickedCommand(object obj)
        {
            try
            {
                // Each tap opens or closes the layout settings frame.
                this.IsVisibleViewChange3 = !this.IsVisibleViewChange3;
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("DataView_ViewVM::SettingClickedCommand failed. " + ex.Message);
            }
        }

        private string? _pageTitle;
        #endregion

        #region "Bulk"

        public ICommand CommandBulkEdit => new Command(this.OnBulkEdit);

        /// <summary>
        /// PageTitle is both the shown title and the mode key: "Remote PLC Monitor", "Edit" and
        /// "Bulk Edit" are compared by exact string in many methods.
        /// </summary>
        public string PageTitle
        {
            get => this._pageTitle;

            set => this.SetProperty(ref this._pageTitle, value);
        }

        /// <summary>
        /// Enters bulk edit: polling stops through the token, the list name bar hides, the edit,
        /// cancel and write controls appear, and rows are restyled with read-only rows grayed.
        /// </summary>
        private void OnBulkEdit()
        {
            try
            {
                // Cancel ends the read loop at its next check but leaves the source in the field;
                // StartReadThread or ReadDataFromPLC replace it when reading resumes.
                if (this._ctsReadThread != null)
                {
                    this._ctsReadThread.Cancel();
                }

                this.PageTitle = "Bulk Edit";
                bIsBulkEdit = true;
                this.IsVisibleStkListName = false;
                this.IsVisibleEditCancelWrite = true;
                this.UpdateOnBulkEdit(this._isVisibleEditCancelWrite, false);
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("DataView_ViewVM::OnBulkEdit failed. " + ex.Message);
            }
        }

        /// <summary>
        /// Restyles every shown row for the current mode. enableAllAddress false grays read-only
        /// rows; IsToggle decides whether writable rows show edit controls (entry with range and
        /// tick, or a switch for BIT) or the plain view grid; in edit mode a nickname or comment
        /// suffix is added to addresses.
        /// </summary>
        private void UpdateOnBulkEdit(bool isEditChkBoxVisible, bool enableAllAddress)
        {
            try
            {
                if (this.EngineInsp == null)
                {
                    return;
                }

                var collectionTemp = new ObservableCollection<MonitorItem>();

                // Works on a copy, gathers the same items into a new collection, and assigns it at
                // the end.
                foreach (MonitorItem item in this.PLCAddressCharacteristics.ToList())
                {
                    // Read-only rows get a gray frame and text and no bit color; passing
                    // enableAllAddress true, as cancel and bulk write do, gives them the normal
                    // colors again.
                    if (item.IsAddressReadOnly && !enableAllAddress)
                    {
                        item.PLCFrameBGColor = this.AppTheme == AppTheme.Light ? ColorCodes.LightRadioBorderColor : ColorCodes.DarkRadioBorderColor;
                        item.ValueTxtColor = this.AppTheme == AppTheme.Light ? ColorCodes.LightGrayColor : ColorCodes.DarkGrayColor;
                        if (item._displaytype == FENVOTIXHelper.DisplayType.BIT)
                        {
                            item.BgColorBitValue = ColorCodes.TransparentColor;
                        }
                    }
                    else
                    {
                        item.ValueTxtColor = this.AppTheme == AppTheme.Light ? ColorCodes.BlackColor : ColorCodes.SmokeColor;
                        item.PLCFrameBGColor = this.AppTheme == AppTheme.Light ? ColorCodes.SmokeColor : ColorCodes.DarkPLCFrameBgColor;
                        switch (item.Value)
                        {
                            case "ON":
                                item.BgColorBitValue = this.AppTheme == AppTheme.Light ? ColorCodes.BitValueONColor : ColorCodes.BitValueONDarkColor;
                                break;
                            case "OFF":
                                item.BgColorBitValue = ColorCodes.DisabledValueColor;
                                break;
                            default:
                                item.BgColorBitValue = ColorCodes.TransparentColor;
                                break;
                        }
                    }

                    if (item._displaytype == FENVOTIXHelper.DisplayType.BIT)
                    {
                        item.IsVisibleValueEndDisplayType = false;
                    }

                    // Edit controls appear only in edit mode and only on writable rows.
                    if (this.IsToggle && !item.IsAddressReadOnly)
                    {
                        item.IsVisibleViewModeGrid = false;
                        if (item._displaytype != FENVOTIXHelper.DisplayType.BIT)
                        {
                            if (item._displaytype == FENVOTIXHelper.DisplayType.INT || item._displaytype == FENVOTIXHelper.DisplayType.INT2)
                            {
                                item.KeyboardType = Keyboard.Numeric;
                            }
                            else
                            {
                                item.KeyboardType = Keyboard.Text;
                            }

                            // A new edit starts empty with the yellow tick, so entrycommand treats
                            // the row as unfinished until the user types.
                            item.ImgValidTick = this.svgtickimgyellow;
                            item.EntryNewValue = string.Empty;
                            item.IsVisibleEditAction = true;
                            item.IsWriteStackVisible = true;
                            item.IsVisibleEntryRange = true;
                            item.IsVisibleValueEndDisplayType = true;

                            if (item._displaytype == FENVOTIXHelper.DisplayType.TEXT)
                            {
                                // TEXT shows its length bounds; the other types show their value
                                // range.
                                item.EntryRange = string.Format(AppResource.MessageID_71, Constant.CHAR_MIN_RANGE, Convert.ToString(item.TypeLength));
                            }
                            else
                            {
                                item.EntryRange = item.GetRangeText();
                            }
                        }
                        else
                        {
                            item.IsVisibleEditAction = true;
                            item.IsWriteStackVisible = false;
                            item.IsVisibleEntryRange = false;
                            item.IsSwitchVisible = true;
                            // The switch starts at the PLC's current bit, so an untouched switch
                            // is not a pending change.
                            item.IsToggledNewValue = item.Value == "ON";
                        }
                    }
                    else
                    {
                        item.IsVisibleEditAction = false;
                        item.IsVisibleViewModeGrid = true;
                        // Outside edit mode, TEXT values in the one-line layouts (indexes 2 to 4)
                        // lose the end-of-line value.
                        if (item._displaytype == FENVOTIXHelper.DisplayType.TEXT && bViewIndex != 0 && bViewIndex != 1)
                        {
                            item.IsVisibleValueEndDisplayType = false;
                        }
                    }

                    // In edit mode, layouts 0 and 1 append " (nickname)" or " (comment)" to
                    // writable addresses whose text is not blank, e.g. "DF2" with nickname "Temp"
                    // becomes "DF2 (Temp)"; outside edit mode those layouts strip the suffix
                    // through RemoveAddressSuffix.
                    if (this.IsToggle)
                    {
                        if (bViewIndex == 0 && item.NickName != string.Empty && item.NickName != " " && !item.IsAddressReadOnly)
                        {
                            item.MemoryAddress = item.MemoryAddress + " (" + item.NickName + ")";
                        }
                        else if (bViewIndex == 1 && item.Comment != string.Empty && item.Comment != " " && !item.IsAddressReadOnly)
                        {
                            item.MemoryAddress = item.MemoryAddress + " (" + item.Comment + ")";
                        }
                    }
                    else if (bViewIndex == 0 || bViewIndex == 1)
                    {
                        RemoveAddressSuffix(item);
                    }

                    // Each processed row leaves with IsDummyGridVisible false, so later passes
                    // that skip dummy rows treat every row as real.
                    item.IsDummyGridVisible = false;
                    collectionTemp.Add(item);
                }

                this.PLCAddressCharacteristics = new ObservableCollection<MonitorItem>();
                this.PLCAddressCharacteristics = collectionTemp;
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("DataView_ViewVM::UpdateOnBulkEdit failed. " + ex.Message);
            }
        }

        #endregion

        #region Edit
        public bool IsVisibleCancelBtn
        {
            get => this._isVisibleCancelBtn;

            private set => this.SetProperty(ref this._isVisibleCancelBtn, value);
        }

        private bool _isVisibleCancelBtn;

        private bool _isVisibleCancelMode;

        private bool _isVisibleStkMode;

        private bool _isVisibleImgWrite;

        public ICommand CommandEdit => new Command(this.CommandEditClicked);

        /// <summary>
        /// Enters single-row edit: title Edit, cancel button shown, and rows restyled with
        /// read-only rows grayed. Unlike OnBulkEdit it leaves the read loop running.
        /// </summary>
        private void CommandEditClicked()
        {
            try
            {
                this.PageTitle = "Edit";
                bIsBulkEdit = false;
                this.IsVisibleStkListName = false;
                this.IsVisibleCancelBtn = true;
                this.IsVisibleEditCancelWrite = false;
                this.UpdateOnBulkEdit(false, false);
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("DataView_ViewVM::CommandEditClicked failed. " + ex.Message);
            }
        }

        public bool IsVisibleCancelMode
        {
            get => this._isVisibleCancelMode;

            set => this.SetProperty(ref this._isVisibleCancelMode, value);
        }

        public bool IsVisibleStkMode
        {
            get => this._isVisibleStkMode;

            set => this.SetProperty(ref this._isVisibleStkMode, value);
        }

        public bool IsVisibleImgWrite
        {
            get => this._isVisibleImgWrite;

            set => this.SetProperty(ref this._isVisibleImgWrite, value);
        }

        public ICommand CommandCancelEdit => new Command(this.OnCancelEdit);

        /// <summary>
        /// Returns to monitor mode from Edit or Bulk Edit; the navigating flag set here blocks
        /// other navigation meanwhile and is released on every path after it was taken.
        /// </summary>
        private void OnCancelEdit()
        {
            // An open dialog blocks cancelling.
            if (MyBaseViewModel.isDialogOpen())
            {
                return;
            }

            if (!this.SetNavigating(true))
            {
                return;
            }

            try
            {
                // No list shown: release the flag and stay in the current mode.
                if (this.EngineInsp == null)
                {
                    this.SetNavigating(false);
                    return;
                }

                bIsBulkEdit = false;
                this.IsVisibleCancelBtn = false;
                this.IsVisibleEditCancelWrite = false;
                this.IsVisibleStkListName = true;

                if (addressNValueBeforeWrites.Count > 0)
                {
                    addressNValueBeforeWrites.Clear();
                }

                // Clears every bulk check mark so nothing picked earlier is written later.
                foreach (MonitorItem item in this.PLCAddressCharacteristics)
                {
                    item.CheckBoxValueOnBulkEdit = false;
                }

                // Checked before PageTitle is reset below: only Bulk Edit cancelled the read loop,
                // so only leaving it restarts the loop.
                if (this.PageTitle == "Bulk Edit")
                {
                    Task.Run(() => { this.ReadDataFromPLC(); });
                }

                this.PageTitle = "Remote PLC Monitor";
                // enableAllAddress true gives read-only rows their normal colors again.
                this.UpdateOnBulkEdit(this._isVisibleEditCancelWrite, true);
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("DataView_ViewVM::OnCancelEdit failed. " + ex.Message);
            }

            this.SetNavigating(false);
        }

        #endregion


        #region "Bulk Edit"

        private bool _isListRefreshing;

        private bool _bulkWriteProgressVisible;

        private double _bulkWriteProgressValue;

        private string _bulkWriteProgressString;

        private string _lblSelectedMode;

        private bool _isVisibleSelectedItemView;

        private bool _isVisibleWriteBtn;

        private bool _isWriteBtnEnable;

        private bool _isEnableWrite;

        private bool _isToggle;

        private string _lblPLCName;

        private bool _isVisiblePLCName;

        private Color _writeFrameBG;

        public bool IsListRefreshing
        {
            get => this._isListRefreshing;

            set => this.SetProperty(ref this._isListRefreshing, value);
        }

        public bool BulkWriteProgressVisible
        {
            get => this._bulkWriteProgressVisible;

            set => this.SetProperty(ref this._bulkWriteProgressVisible, value);
        }

        public double BulkWriteProgressValue
        {
            get => this._bulkWriteProgressValue;

            set => this.SetProperty(ref this._bulkWriteProgressValue, value);
        }

        public string BulkWriteProgressString
        {
            get => this._bulkWriteProgressString;

            set => this.SetProperty(ref this._bulkWriteProgressString, value);
        }

        public string LblSelectedMode
        {
            get => this._lblSelectedMode;

            set => this.SetProperty(ref this._lblSelectedMode, value);
        }

        public bool IsVisibleSelectedItemView
        {
            get => this._isVisibleSelectedItemView;

            set => this.SetProperty(ref this._isVisibleSelectedItemView, value);
        }

        public bool IsVisibleWriteBtn
        {
            get => this._isVisibleWriteBtn;

            set => this.SetProperty(ref this._isVisibleWriteBtn, value);
        }

        public bool IsWriteBtnEnable
        {
            get => this._isWriteBtnEnable;

            set => this.SetProperty(ref this._isWriteBtnEnable, value);
        }

        public bool IsEnableWrite
        {
            get => this._isEnableWrite;

            set => this.SetProperty(ref this._isEnableWrite, value);
        }

        /// <summary>
        /// Gets or sets the IsToggle switch value (for cancel/edit toggle switch).
        /// </summary>
        public bool IsToggle
        {
            get => this._isToggle;

            set => this.SetProperty(ref this._isToggle, value);
        }

        public string LblPLCName
        {
            get => this._lblPLCName;

            set => this.SetProperty(ref this._lblPLCName, value);
        }

        public bool IsVisiblePLCName
        {
            get => this._isVisiblePLCName;

            set => this.SetProperty(ref this._isVisiblePLCName, value);
        }

        public Color WriteFrameBG
        {
            get => this._writeFrameBG;

            set => this.SetProperty(ref this._writeFrameBG, value);
        }
        /// <summary>
        /// Gets the IsEditMode TAP commands.
        /// </summary>
        public ICommand IsEditMode => new Command(this.OnSwitchToggle);

        public ICommand CommandBulkWriteClicked => new Microsoft.Maui.Controls.Command<object>(this.OnBulkWriteClicked);

        /// <summary>
        /// WriteFrameTapped writes the pending edit-mode rows; CommandBulkWriteClicked writes the
        /// rows checked in Bulk Edit.
        /// </summary>
        public ICommand WriteFrameTapped => new Command(this.WriteCommand);

        /// <summary>
        /// Switches the page back to monitor mode first, then writes each checked row in list order
        /// while updating a progress text and fraction, and finally restarts the read loop whatever
        /// the outcome.
        /// </summary>
        private async void OnBulkWriteClicked(object obj)
        {
            // Ignored while a dialog is open or another navigation holds the flag.
            if (MyBaseViewModel.isDialogOpen())
            {
                return;
            }

            if (!this.SetNavigating(true))
            {
                return;
            }

            try
            {
                this.BulkWriteProgressVisible = true;
                this.PageTitle = "Remote PLC Monitor";
                bIsBulkEdit = false;
                this.IsVisibleStkListName = true;
                this.IsVisibleCancelBtn = false;
                this.IsVisibleEditCancelWrite = false;
                this.UpdateOnBulkEdit(this._isVisibleEditCancelWrite, true);

                double nCurrentWriteCount = 0;
                // Counted once before writing; when no row is checked the loop writes nothing and
                // the fraction below is never computed.
                double nTotalWriteCount = this.PLCAddressCharacteristics.Count(x => x.CheckBoxValueOnBulkEdit);
                // MessageID_70 receives the written and total counts, starting at 0 of N.
                this.BulkWriteProgressString = string.Format(AppResource.MessageID_70, nCurrentWriteCount, nTotalWriteCount.ToString());
                // The short delays let the UI draw the progress before and between writes.
                await Task.Delay(10);

                foreach (MonitorItem item in this.PLCAddressCharacteristics)
                {
                    // A lost session ends the writes; rows not reached keep their check marks.
                    if (ClickPLC.SelectedPLC == null || !ClickPLC.SelectedPLC.IsSessionActive)
                    {
                        break;
                    }

                    if (item.CheckBoxValueOnBulkEdit)
                    {
                        // The first failed write shows MessageID_68 and stops, leaving later
                        // checked rows unwritten and still checked.
                        if (!await ClickPLC.SelectedPLC.Write(item))
                        {
                            HelperFunc.ShowToast(AppResource.MessageID_68);
                            item.CheckBoxValueOnBulkEdit = false;
                            break;
                        }

                        nCurrentWriteCount++;
                        this.BulkWriteProgressString = string.Format(AppResource.MessageID_70, nCurrentWriteCount, nTotalWriteCount.ToString());
                        // Both counts are doubles, so with 3 rows checked the value goes 0.333,
                        // 0.667 and then 1.0.
                        this.BulkWriteProgressValue = nCurrentWriteCount / nTotalWriteCount;
                        item.CheckBoxValueOnBulkEdit = false;
                        await Task.Delay(10);
                    }
                }

                // The stored list is emptied once the writes end, also after a failed write.
                if (addressNValueBeforeWrites.Count > 0)
                {
                    addressNValueBeforeWrites.Clear();
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("DataView_ViewVM::OnBulkWriteClicked failed. " + ex.Message);
                // On an exception every check mark is cleared.
                foreach (MonitorItem item in this.PLCAddressCharacteristics)
                {
                    item.CheckBoxValueOnBulkEdit = false;
                }
            }

            // Restarted through ReadDataFromPLC, which cancels any earlier token itself.
            Task.Run(() => { this.ReadDataFromPLC(); });
            this.SetNavigating(false);
            this.BulkWriteProgressVisible = false;
        }

        /// <summary>
        /// Flips between view mode and edit mode. toggleAllowed blocks another toggle while this
        /// one waits on the confirm dialog; leaving edit mode with pending rows asks first, and No
        /// keeps edit mode.
        /// </summary>
        private async void OnSwitchToggle()
        {
            try
            {
                if (!this.toggleAllowed)
                {
                    return;
                }

                this.toggleAllowed = false;
                // Flipping IsToggle also changes the read loop's pause on its next pass.
                this.IsToggle = !this.IsToggle;

                if (this.IsToggle)
                {
                    this.LblSelectedMode = "Edit Mode";
                    // Entering edit mode: writable rows get edit controls and read-only rows are
                    // grayed.
                    this.UpdateOnBulkEdit(false, false);
                }
                else
                {
                    foreach (MonitorItem item in this.PLCAddressCharacteristics)
                    {
                        // LightYellow or Gray frames mark rows changed but not written; only the
                        // first such row triggers the question.
                        if (item.PLCFrameBGColor == Colors.Gray || item.PLCFrameBGColor == Colors.LightYellow)
                        {
                            var answer = await Application.Current.MainPage.DisplayAlert("", "The changes will be discarded, is that OK?", "Yes", "No");
                            if (answer)
                            {
                                // Yes leaves the loop and carries on to view mode, where
                                // UpdateOnBulkEdit restyles the rows and the unsent values are
                                // left behind.
                                break;
                            }

                            // No restores edit mode and empties filledItems before returning.
                            this.IsToggle = true;
                            this.filledItems.Clear();
                            this.toggleAllowed = true;
                            return;
                        }
                    }

                    this.LblSelectedMode = "View Mode";
                    this.UpdateOnBulkEdit(false, true);
                }

                // These three flip on each completed toggle: from OnPageLoad's start (item view
                // shown, write button and PLC name hidden) edit mode shows the write button and
                // name and hides the item view.
                this.IsVisiblePLCName = !this.IsVisiblePLCName;
                this.IsVisibleSelectedItemView = !this.IsVisibleSelectedItemView;
                this.IsVisibleWriteBtn = !this.IsVisibleWriteBtn;
                this.toggleAllowed = true;
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("DataView_ViewVM::OnSwitchToggle failed. " + ex.Message);
            }
        }
        #endregion

        #region "Favorite"

        /// <summary>
        /// Extracts the usable text values from the String entered in the Entry field.
        /// </summary>
        /// <param name="txt">Original Text.</param>
        /// <param name="regex">REGEX</param>
        /// <param name="selectedItem">Selected ITem</param>
        /// <returns>Returns the REGEX text.</returns>
        private string CheckValueIsValid(string txt, string regex, MonitorItem selectedItem)
        {
            // Each rule drops only the last character, matching one keystroke at a time, so the
            // result is either txt unchanged or txt without its final character. Callers pass a
            // non-empty string.
            try
            {
                // Off Android, any text containing a line break loses its last character.
                if (DeviceInfo.Platform != DevicePlatform.Android && txt.Contains("\n"))
                {
                    return txt.Remove(txt.Length - 1);
                }

                // A lone "." for FLOAT becomes empty.
                if (selectedItem._displaytype == FENVOTIXHelper.DisplayType.FLOAT && txt == ".")
                {
                    return txt.Remove(txt.Length - 1);
                }

                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    // On iOS a second '.' typed into a FLOAT is removed: "1.2." becomes "1.2".
                    if (selectedItem._displaytype == FENVOTIXHelper.DisplayType.FLOAT && txt.Count(c => c == '.') > 1)
                    {
                        return txt.Remove(txt.Length - 1);
                    }
                }

                // A '-' typed after other characters is removed for every non-TEXT type: "12-"
                // becomes "12", while a lone "-" passes on.
                if (txt.Length > 1 && (selectedItem._displaytype != FENVOTIXHelper.DisplayType.TEXT && txt.Last() == '-'))
                {
                    return txt.Remove(txt.Length - 1);
                }

                // Decimal types are capped at 18 characters, which keeps an all-digit entry below
                // Int64's maximum of 9,223,372,036,854,775,807 when entrycommand converts it.
                if (txt.Length > 18 && selectedItem._displaytype != FENVOTIXHelper.DisplayType.TEXT && selectedItem._displaytype != FENVOTIXHelper.DisplayType.HEX && selectedItem._displaytype != FENVOTIXHelper.DisplayType.HEX2)
                {
                    return txt.Remove(txt.Length - 1);
                }

                // TEXT may not exceed the row's TypeLength: with TypeLength 4, "ABCDE" becomes
                // "ABCD".
                if (selectedItem._displaytype == FENVOTIXHelper.DisplayType.TEXT && txt.Length > selectedItem.TypeLength)
                {
                    return txt.Remove(txt.Length - 1);
                }

                if (selectedItem._displaytype == FENVOTIXHelper.DisplayType.TEXT)
                {
                    byte[] asciiBytes = Encoding.ASCII.GetBytes(txt);
                    char lastchar = txt.Last();
                    var lastByte = asciiBytes.Last();

                    // Encoding.ASCII writes '?' (63) for any character outside ASCII, so a 63 from
                    // a character that is not '?' means a non-ASCII character was typed, and it is
                    // removed.
                    if (lastByte == 63 && lastchar != '?')
                    {
                        return txt.Remove(txt.Length - 1);
                    }

                    // A trailing 10, the ASCII line feed, is removed too, which covers Android
                    // where the check at the top is skipped.
                    if (lastByte == 10)
                    {
                        return txt.Remove(txt.Length - 1);
                    }
                }

                // Text that matches the type's regex is kept whole; anything else, including an
                // exception, falls through and loses its last character.
                if (Regex.IsMatch(txt, regex))
                {
                    return txt;
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("DataView_ViewVM::CheckValueIsValid failed. " + ex.Message);
            }

            return txt.Remove(txt.Length - 1);
        }

        /// <summary>
        /// Entry textChanged command.
        /// </summary>
        /// <param name="item">Monitor Item</param>
        public void entrycommand(MonitorItem item)
        {
            // Validates a row's entry as it changes and keeps three things in step: the tick, the
            // row's filledItems membership, and the write button's color and enabled state. The
            // entry may be trimmed by CheckValueIsValid and written back to EntryNewValue.
            try
            {
                if (item != null)
                {
                    string newValue = item.EntryNewValue;
                    if (newValue == null)
                    {
                        return;
                    }
                    else if (newValue == string.Empty)
                    {
                        // Clearing the entry resets the TEXT counter to its minimum and makes the
                        // row neutral again: yellow tick, plain frame, out of filledItems.
                        if (item._displaytype == FENVOTIXHelper.DisplayType.TEXT)
                        {
                            item.EntryRange = string.Format(AppResource.MessageID_71, Constant.CHAR_MIN_RANGE, Convert.ToString(item.TypeLength));
                        }

                        item.ImgValidTick = this.svgtickimgyellow;

                        this.filledItems.Remove(item);

                        item.PLCFrameBGColor = AppTheme == AppTheme.Light ? ColorCodes.SmokeColor : ColorCodes.DarkPLCFrameBgColor;

                        if (this.filledItems.Count == 0)
                        {
                            this.WriteFrameBG = Colors.Gray;
                            this.IsEnableWrite = false;
                        }

                        return;
                    }

                    switch (item._displaytype)
                    {
                        case FENVOTIXHelper.DisplayType.INT:
                            // A lone "." or "-" turns red at once, without trimming.
                            if (newValue.Length == 1 && (newValue == "." || newValue == "-"))
                            {
                                item.ImgValidTick = this.svgtickimageRed;
                                break;
                            }
                            else
                            {
                                newValue = this.CheckValueIsValid(newValue, Constant.REGEX_INT, item);
                                // A result of "" or "-" is still unfinished, so the tick turns
                                // yellow.
                                if (newValue == string.Empty || newValue == "-")
                                {
                                    item.EntryNewValue = newValue;
                                    item.ImgValidTick = this.svgtickimgyellow;
                                    break;
                                }
                                else
                                {
                                    long i_value = Convert.ToInt64(newValue);
                                    // INT bounds are taken as Int16 values. With GetMin() 0 and
                                    // GetMax() 100, "99" turns the tick green and "150" red; the
                                    // trimmed text is written back either way.
                                    if (i_value >= System.Convert.ToInt16(item.GetMin()) && i_value <= System.Convert.ToInt16(item.GetMax()))
                                    {
                                        if (item.ImgValidTick.ToString() == this.svgtickimgyellow.ToString())
                                        {
                                            item.ImgValidTick = this.svgtickimageGreen;
                                        }
                                        else if (item.ImgValidTick.ToString() == this.svgtickimageRed.ToString())
                                        {
                                            item.ImgValidTick = this.svgtickimageGreen;
                                        }
                                    }
                                    else
                                    {
                                        item.ImgValidTick = this.svgtickimageRed;
                                    }

                                    item.EntryNewValue = newValue;
                                }

                                break;
                            }

                        case FENVOTIXHelper.DisplayType.INT2:
                            if (newValue.Length == 1 && (newValue == "." || newValue == "-"))
                            {
                                item.ImgValidTick = this.svgtickimageRed;
                                break;
                            }

                            newValue = this.CheckValueIsValid(newValue, Constant.REGEX_INT, item);
                            if (newValue == string.Empty || newValue == "-")
                            {
                                item.EntryNewValue = newValue;
                                item.ImgValidTick = this.svgtickimgyellow;
                            }
                            else
                            {
                                long i_value = Convert.ToInt64(newValue);
                                // INT2 compares against the bounds converted to Int32; a red tick
                                // stays red until the value is back in range.
                                if (i_value >= System.Convert.ToInt32(item.GetMin()) && i_value <= System.Convert.ToInt32(item.GetMax()))
                                {
                                    if (item.ImgValidTick.ToString() == this.svgtickimgyellow.ToString())
                                    {
                                        item.ImgValidTick = this.svgtickimageGreen;
                                    }
                                    else if (item.ImgValidTick.ToString() == this.svgtickimageRed.ToString())
                                    {
                                        item.ImgValidTick = this.svgtickimageGreen;
                                    }
                                }
                                else if (item.ImgValidTick.ToString() != this.svgtickimageRed.ToString())
                                {
                                    item.ImgValidTick = this.svgtickimageRed;
                                }
                                else if (item.ImgValidTick.ToString() == this.svgtickimageRed.ToString())
                                {
                                    item.ImgValidTick = this.svgtickimageRed;
                                }

                                item.EntryNewValue = newValue;
                            }
                            break;
                        case FENVOTIXHelper.DisplayType.FLOAT:
                            // A FLOAT ending in '.' or '-' is red while being typed, e.g. "3."
                            // before the next digit.
                            if ((newValue.Length == 1 && (newValue == "-" || newValue == ".")) || (newValue.Length > 1 && (newValue[newValue.Length - 1] == '.' || newValue[newValue.Length - 1] == '-')))
                            {
                                item.ImgValidTick = this.svgtickimageRed;
                                break;
                            }
                            else
                            {
                                newValue = this.CheckValueIsValid(newValue, Constant.REGEX_FLOAT, item);
                                // After trimming, an empty result or one ending in '.' counts as
                                // unfinished and turns yellow.
                                if (newValue == string.Empty || newValue == "." || (newValue[newValue.Length - 1] == '.'))
                                {
                                    item.EntryNewValue = newValue;
                                    item.ImgValidTick = this.svgtickimgyellow;
                                }
                                else
                                {
                                    // Parsed with the invariant culture, so '.' is the decimal
                                    // separator on every device; "1.5" gives 1.5f, which is then
                                    // checked against the float bounds.
                                    if (float.TryParse(newValue, NumberStyles.Float, CultureInfo.InvariantCulture, out float floatResult))
                                    {
                                        if (newValue != "-" && floatResult >= (float)item.GetMin() && floatResult <= (float)item.GetMax())
                                        {
                                            if (item.ImgValidTick.ToString() == this.svgtickimgyellow.ToString())
                                            {
                                                item.ImgValidTick = this.svgtickimageGreen;
                                            }
                                            else if (item.ImgValidTick.ToString() == this.svgtickimageRed.ToString())
                                            {
                                                item.ImgValidTick = this.svgtickimageGreen;
                                            }
                                        }
                                        else if (item.ImgValidTick.ToString() != this.svgtickimageRed.ToString())
                                        {
                                            item.ImgValidTick = this.svgtickimageRed;
                                        }
                                        else if (item.ImgValidTick.ToString() == this.svgtickimageRed.ToString())
                                        {
                                            item.ImgValidTick = this.svgtickimageRed;
                                        }
                                    }
                                    else
                                    {
                                        item.ImgValidTick = this.svgtickimageRed;
                                    }

                                    item.EntryNewValue = newValue;
                                }

                                break;
                            }

                        case FENVOTIXHelper.DisplayType.HEX:
                            // An empty result only stores the text and leaves the tick as it was.
                            newValue = this.CheckValueIsValid(newValue, Constant.REGEX_HEX, item);
                            if (newValue == string.Empty)
                            {
                                item.EntryNewValue = newValue;
                                break;
                            }
                            else
                            {
                                // Parsed as hexadecimal, so "FF" is 255 and "1A" is 26, and
                                // checked against bounds read as ushort; a string too large for
                                // long makes long.Parse throw, which the catch handles.
                                long hexValue = long.Parse(newValue, System.Globalization.NumberStyles.HexNumber);
                                if (hexValue >= (ushort)item.GetMin() && hexValue <= (ushort)item.GetMax())
                                {
                                    if (item.ImgValidTick.ToString() == this.svgtickimgyellow.ToString())
                                    {
                                        item.ImgValidTick = this.svgtickimageGreen;
                                    }
                                    else if (item.ImgValidTick.ToString() == this.svgtickimageRed.ToString())
                                    {
                                        item.ImgValidTick = this.svgtickimageGreen;
                                    }
                                }
                                else if (item.ImgValidTick.ToString() != this.svgtickimageRed.ToString())
                                {
                                    item.ImgValidTick = this.svgtickimageRed;
                                }
                                else if (item.ImgValidTick.ToString() == this.svgtickimageRed.ToString())
                                {
                                    item.ImgValidTick = this.svgtickimageRed;
                                }

                                item.EntryNewValue = newValue;
                                break;
                            }
                        case FENVOTIXHelper.DisplayType.HEX2:
                            newValue = this.CheckValueIsValid(newValue, Constant.REGEX_HEX, item);
                            if (newValue != string.Empty)
                            {
                                long hexValue = long.Parse(newValue, System.Globalization.NumberStyles.HexNumber);
                                // HEX2 uses uint bounds; unlike HEX, the trimmed text is written
                                // back only when it is in range.
                                if (hexValue >= (uint)item.GetMin() && hexValue <= (uint)item.GetMax())
                                {
                                    if (item.ImgValidTick.ToString() == this.svgtickimgyellow.ToString())
                                    {
                                        item.ImgValidTick = this.svgtickimageGreen;
                                    }
                                    else if (item.ImgValidTick.ToString() == this.svgtickimageRed.ToString())
                                    {
                                        item.ImgValidTick = this.svgtickimageGreen;
                                    }

                                    item.EntryNewValue = newValue;
                                }
                                else if (item.ImgValidTick.ToString() != this.svgtickimageRed.ToString())
                                {
                                    item.ImgValidTick = this.svgtickimageRed;
                                }
                                else if (item.ImgValidTick.ToString() == this.svgtickimageRed.ToString())
                                {
                                    item.ImgValidTick = this.svgtickimageRed;
                                }
                            }

                            break;
                        case FENVOTIXHelper.DisplayType.TEXT:
                            // The TEXT case never sets a red tick; after trimming, the counter
                            // shows the current length against TypeLength, e.g. 3 of 8, and a
                            // yellow tick becomes green.
                            newValue = this.CheckValueIsValid(newValue, Constant.REGEX_TEXT, item);
                            if (newValue != null)
                            {
                                item.EntryRange = string.Format(AppResource.MessageID_71, newValue.Length, Convert.ToString(item.TypeLength));

                                if (item.ImgValidTick.ToString() == this.svgtickimgyellow.ToString())
                                {
                                    item.ImgValidTick = this.svgtickimageGreen;
                                }

                                item.EntryNewValue = newValue;
                            }

                            break;
                    }

                    // A green row joins filledItems and enables the write button; a red row leaves
                    // it, and the button is disabled once none is left. Yellow rows keep whatever
                    // membership they had.
                    if (!this.filledItems.ContainsKey(item) && item.ImgValidTick.ToString() == this.svgtickimageGreen.ToString())
                    {
                        this.WriteFrameBG = ColorCodes.LightGridSelectColor;
                        this.filledItems.Add(item, true);
                        this.IsEnableWrite = true;
                    }

                    if (this.filledItems.ContainsKey(item) && item.ImgValidTick.ToString() == this.svgtickimageRed.ToString())
                    {
                        this.filledItems.Remove(item);
                        if (this.filledItems.Count == 0)
                        {
                            this.WriteFrameBG = Colors.Gray;
                            this.IsEnableWrite = false;
                        }
                    }

                    // The frame is marked pending whatever the tick, and that color is what
                    // OnSwitchToggle, BackTapped and WriteCommand look for.
                    item.PLCFrameBGColor = AppTheme == AppTheme.Light ? Colors.LightYellow : Colors.Gray;
                }
            }
            catch (Exception ex)
            {
                // On any exception the write button is enabled and the row marked pending.
                this.WriteFrameBG = ColorCodes.LightGridSelectColor;
                this.IsEnableWrite = true;
                item.PLCFrameBGColor = AppTheme == AppTheme.Light ? Colors.LightYellow : Colors.Gray;
                ErrorLogging.LogError("DataView_ViewVM::EntryValueChanged failed. " + ex.Message);
            }
        }

        /// <summary>
        /// Write the new value to the PLC.
        /// </summary>
        private async void WriteCommand()
        {
            try
            {
                // Sends the edit-mode changes; IsEnableWrite false, as when filledItems is empty,
                // ignores the tap.
                if (this.EngineInsp == null || !this.IsEnableWrite)
                {
                    return;
                }

                foreach (MonitorItem pLCAddressCharacteristics in this.PLCAddressCharacteristics)
                {
                    // One writable row with a red tick refuses the whole write before anything is
                    // sent.
                    if (!pLCAddressCharacteristics.IsDummyGridVisible && pLCAddressCharacteristics.ImgValidTick.ToString() == this.svgtickimageRed.ToString() && !pLCAddressCharacteristics.IsAddressReadOnly)
                    {
                        await Application.Current.MainPage.DisplayAlert("Alert", "Out of Range. Please enter a New Value.", "OK");
                        return;
                    }
                }

                foreach (MonitorItem pLCAddressCharacteristics in this.PLCAddressCharacteristics)
                {
                    // Write Changes
                    if (!pLCAddressCharacteristics.IsDummyGridVisible && !pLCAddressCharacteristics.IsAddressReadOnly && (pLCAddressCharacteristics.PLCFrameBGColor == Colors.Gray || pLCAddressCharacteristics.PLCFrameBGColor == Colors.LightYellow))
                    {
                        // The button is disabled and the row taken out of filledItems as soon as a
                        // pending row is handled, before its write finishes.
                        this.IsEnableWrite = false;
                        this.filledItems.Remove(pLCAddressCharacteristics);
                        this.WriteFrameBG = Colors.Gray;

                        if (pLCAddressCharacteristics._displaytype != FENVOTIXHelper.DisplayType.BIT)
                        {
                            // A non-BIT row is written only with a non-empty, green entry;
                            // otherwise it is skipped, so no earlier newValue is sent again.
                            if (pLCAddressCharacteristics.EntryNewValue != string.Empty && pLCAddressCharacteristics.ImgValidTick.ToString() == this.svgtickimageGreen.ToString())
                            {
                                // The checked entry becomes newValue, the value Write sends, and
                                // the row returns to the neutral state.
                                pLCAddressCharacteristics.newValue = pLCAddressCharacteristics.EntryNewValue;
                                pLCAddressCharacteristics.PLCFrameBGColor = AppTheme == AppTheme.Light ? ColorCodes.SmokeColor : ColorCodes.DarkPLCFrameBgColor;
                                pLCAddressCharacteristics.EntryNewValue = string.Empty;
                                pLCAddressCharacteristics.ImgValidTick = this.svgtickimgyellow;
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else
                        {
                            pLCAddressCharacteristics.PLCFrameBGColor = AppTheme == AppTheme.Light ? ColorCodes.SmokeColor : ColorCodes.DarkPLCFrameBgColor;

                            // BIT rows send "ON" or "OFF" from the switch state.
                            if (pLCAddressCharacteristics.IsToggledNewValue)
                            {
                                pLCAddressCharacteristics.newValue = "ON";
                            }
                            else
                            {
                                pLCAddressCharacteristics.newValue = "OFF";
                            }
                        }

                        // A failed write shows MessageID_68 and stops; later pending rows keep
                        // their frame marks.
                        if (!await ClickPLC.SelectedPLC.Write(pLCAddressCharacteristics))
                        {
                            HelperFunc.ShowToast(AppResource.MessageID_68);
                            return;
                        }
                        else
                        {
                            // A 10 ms pause separates consecutive writes.
                            await Task.Delay(10);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("DataView_ViewVM::WriteCommand failed. " + ex.Message);
            }
        }

        /// <summary>
        /// Tap command for toogling bit values.
        /// </summary>
        /// <param name="item">Monitor Item</param>
        private void TogglecommandTapped(MonitorItem item)
        {
            // Handles a BIT switch change in edit mode with the same rules as the bit tap in
            // OnPLCSelection, but uses IsToggledNewValue as it stands without flipping it: a
            // switch matching Value is not pending, otherwise the row joins filledItems, and the
            // write button follows the set's count.
            try
            {
                if (item != null && item._displaytype == FENVOTIXHelper.DisplayType.BIT)
                {
                    item.PLCFrameBGColor = AppTheme == AppTheme.Light ? Colors.LightYellow : Colors.Gray;
                    if (item.IsToggledNewValue && item.Value == "ON")
                    {
                        item.PLCFrameBGColor = AppTheme == AppTheme.Light ? ColorCodes.SmokeColor : ColorCodes.DarkPLCFrameBgColor;
                        this.filledItems.Remove(item);
                    }
                    else if (!item.IsToggledNewValue && item.Value == "OFF")
                    {
                        item.PLCFrameBGColor = AppTheme == AppTheme.Light ? ColorCodes.SmokeColor : ColorCodes.DarkPLCFrameBgColor;
                        this.filledItems.Remove(item);
                    }
                    else if (!this.filledItems.ContainsKey(item))
                    {
                        this.filledItems.Add(item, true);
                    }

                    if (this.filledItems.Count == 0)
                    {
                        this.WriteFrameBG = Colors.Gray;
                        this.IsEnableWrite = false;
                    }
                    else
                    {
                        this.IsEnableWrite = true;
                        this.WriteFrameBG = ColorCodes.LightGridSelectColor;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("DataView_ViewVM::TogglecommandTapped failed. " + ex.Message);
            }
        }

        #endregion

        #endregion
        public ICommand BackTappedCommand => new Command(this.BackTapped);

        /// <summary>
        /// Going back from edit mode stops polling and asks before dropping pending rows; No
        /// restarts polling and stays. Outside edit mode it goes straight to the base back
        /// handling.
        /// </summary>
        public override async void BackTapped()
        {
            if (!this.SetNavigating(true))
            {
                return;
            }

            try
            {
                if (this.IsToggle)
                {
                    this.StopReadThread();
                    // Check if any Value other than already read value present;
                    foreach (MonitorItem pLCAddressCharacteristics in this.PLCAddressCharacteristics)
                    {
                        // Only the first pending row triggers the question; Yes leaves edit mode
                        // without checking further rows.
                        if (pLCAddressCharacteristics.PLCFrameBGColor == Colors.Gray | pLCAddressCharacteristics.PLCFrameBGColor == Colors.LightYellow)
                        {
                            var answer = await Application.Current.MainPage.DisplayAlert("", "The changes will be discarded, is that OK?", "Yes", "No");
                            if (!answer)
                            {
                                this.StartReadThread();
                                this.SetNavigating(false);
                                return;
                            }
                            else
                            {
                                this.IsToggle = false;
                                break;
                            }
                        }
                    }
                }

                // The navigating flag is released before the base back handling runs.
                this.SetNavigating(false);
                base.BackTapped();
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("MonitorVM::CmdLogOutFrameClicked failed. " + ex.Message);
            }
        }

        /// <summary>
        /// Clears the current token before scheduling; ReadDataFromPLC, run on the thread pool,
        /// then installs a fresh token and posts the new loop to the main thread.
        /// </summary>
        public override void StartReadThread()
        {
            if (this._ctsReadThread != null)
            {
                this._ctsReadThread.Cancel();
                this._ctsReadThread = null;
            }
            Task.Run(() => { this.ReadDataFromPLC(); });
        }
        /// <summary>
        /// Cancelling and clearing the field both end the loop at its next check; a Task.Delay
        /// already running finishes first, so up to two seconds in edit mode may pass.
        /// </summary>
        public override void StopReadThread()
        {
            if (this._ctsReadThread != null)
            {
                this._ctsReadThread.Cancel();
                this._ctsReadThread = null;
            }
        }

        /// <summary>
        /// Values 0 to 4 are the positions in the account's ViewSelect array and the values kept in
        /// bViewIndex and AppSetting.DataViewViewType; several methods compare bViewIndex with the
        /// literals 0 and 1 directly.
        /// </summary>
        private enum ViewList
        {
            /// <summary>
            /// Same number as the -1 in DataViewViewType that means no saved choice.
            /// </summary>
            Undefined = -1,
            AddressNNicknameNValue = 0,
            AddressNCommentNValue = 1,
            AddressNValue = 2,
            NicknameNValue = 3,
            CommentNValue = 4,
        }
    }
}
