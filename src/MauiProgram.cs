/*
 * Sets up the app for Android. MainApplication is the process's application class and hands off to
 * MauiProgram.CreateMauiApp. That method wires in the App class, the community toolkit, SkiaSharp
 * and the barcode reader. It then registers the pages, view models, popups and BLE adapter in the
 * dependency container.
 */
using Microsoft.Maui.LifecycleEvents;
using RemotePLC.PopupViewModels;
using RemotePLC.PopupViews;
using RemotePLC.CustomRenderer;
using RemotePLC.ViewModels;
using RemotePLC.Views;
using RemotePLC.Views.MonitorMenu;
using RemotePLC.Models;
using CommunityToolkit.Mvvm.Messaging;
using RemotePLC.Utilities;
using RemotePLC.Views.LogIn;
using RemotePLC.Views.ProjectInformation;
using RemotePLC.Views.SystemMonitorMenu;
using RemotePLC.ViewModels.LogIn;
using RemotePLC.ViewModels.LogInVM;
using RemotePLC.ViewModels.MonitorVM;
using RemotePLC.ViewModels.DataViewVM;
using RemotePLC.ViewModels.ErrorHistoryVM;
using RemotePLC.ViewModels.ProjectInformationVM;
using RemotePLC.ViewModels.SystemMonitorVM;
using BLE;
using CommunityToolkit.Maui;
using SkiaSharp.Views.Maui.Controls.Hosting;
using ZXing.Net.Maui.Controls;

namespace RemotePLC
{
	// MainApplication is necessary to avoid crash when process died and restore again.
	[global::Android.App.Application]
	public class MainApplication : MauiApplication
	{
		/// <summary>
		/// The handle constructor lets the Android runtime create this class from its native side.
		/// </summary>
		public MainApplication(IntPtr handle, global::Android.Runtime.JniHandleOwnership ownership)
			: base(handle, ownership)
		{
		}

		protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
	}

	public static class MauiProgram
	{
		public static MauiApp CreateMauiApp()
		{
			var builder = MauiApp.CreateBuilder();
			// RegisterViewModels is the extension below, chained so the popups join the container
			// before the other registrations.
			builder
				.UseMauiApp<App>()
				.UseMauiCommunityToolkit()
				.UseSkiaSharp()
				.UseBarcodeReader()
				.RegisterViewModels();

			// Shell builds each routed page through DI: pages are transient, each taking its view
			// model, and the BLE link is one for the app.
			builder.Services.AddSingleton<BLESPPAdapter>();
			// A page and its view model are both transient, so each navigation gets a fresh pair
			// and no state carries over between visits.
			builder.Services.AddTransient<StartMenu>().AddTransient<StartMenuVM>();
			builder.Services.AddTransient<Information>().AddTransient<InformationVM>();
			builder.Services.AddTransient<License>().AddTransient<LicenseVM>();
			builder.Services.AddTransient<Browse_WiFi>().AddTransient<Browse_WiFi_VM>();
			builder.Services.AddTransient<Browse_BLE>().AddTransient<Browse_BLE_VM>();
			builder.Services.AddTransient<Setting>().AddTransient<SettingVM>();
			builder.Services.AddTransient<LogInPage>().AddTransient<LogInPageVM>();
			builder.Services.AddTransient<Views.MonitorMenu.Monitor>().AddTransient<MonitorVM>();
			builder.Services.AddTransient<DataView_ListPage>().AddTransient<DataView_ListPageVM>();
			builder.Services.AddTransient<DataView_View>().AddTransient<DataView_ViewVM>();
			builder.Services.AddTransient<Views.ErrorHistory.ErrorHistory>().AddTransient<ErrorHistoryVM>();
			builder.Services.AddTransient<ProjectInformation>().AddTransient<ProjectInformationVM>();
			builder.Services.AddTransient<SystemMonitor>().AddTransient<SystemMonitorVM>();
			builder.Services.AddTransient<Views.QRMenu.QR_Main>().AddTransient<ViewModels.QRVM.QR_MainVM>();
			builder.Services.AddTransient<Views.QRMenu.QR_ScanResult>().AddTransient<ViewModels.QRVM.QR_ScanResultVM>();
			// QR_History is registered with no view model of its own.
			builder.Services.AddTransient<Views.QRMenu.QR_History>();
			// Build fixes the registrations, so services added after this point are not seen.
			return builder.Build();
		}

		/// <summary>
		/// Popups and their view models are transient, so each popup resolved from the container
		/// starts with new state.
		/// </summary>
		public static MauiAppBuilder RegisterViewModels(this MauiAppBuilder mauiAppBuilder)
		{
            mauiAppBuilder.Services.AddTransient<DataViewPopup>();
            mauiAppBuilder.Services.AddTransient<DataViewPopupVM>();
            mauiAppBuilder.Services.AddTransient<DataViewEditPopup>();
            mauiAppBuilder.Services.AddTransient<DataViewEditPopupVM>();
            mauiAppBuilder.Services.AddTransient<QR_WriteValuePopup>();
            mauiAppBuilder.Services.AddTransient<QR_WriteValuePopupVM>();
            mauiAppBuilder.Services.AddTransient<CommPopup>();
            mauiAppBuilder.Services.AddTransient<CommPopupVM>();
            // Returns the builder so the call can be chained.
            return mauiAppBuilder;
		}
	}
}
