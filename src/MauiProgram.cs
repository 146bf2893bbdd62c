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

namespace RemotePLC
{
	// MainApplication is necessary to avoid crash when process died and restore again.
	[global::Android.App.Application]
	public class MainApplication : MauiApplication
	{
		public MainApplication(IntPtr handle, global::Android.Runtime.JniHandleOwnership ownership)
			: base(handle, ownership)
		{
		}

		protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
	}

	public static class MauiProgram
	{
		/// <summary>
		/// Popups and their view models are transient, so each resolve gives a fresh instance with
		/// no state left from an earlier use.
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
            return mauiAppBuilder;
		}
	}
}
