/*
 * Keeps the PLC session alive across sleep and resume. OnSleep stops reading and pinging, drops a
 * BLE link and stamps the sleep time. OnResume then restarts pinging (reconnecting BLE first) or,
 * if too long has passed, logs the user out. Both methods share ClickPLC state and the Constant
 * timestamps, and pages react through messages sent on WeakReferenceMessenger.
 */
using CommunityToolkit.Mvvm.Messaging;
using RemotePLC.Messages;
using RemotePLC.Models;
using RemotePLC.Utilities;
using Constant = RemotePLC.Utilities.Constant;

namespace RemotePLC
{
    public partial class App : Application
	{
		public App()
		{
			InitializeComponent();
			
			MainPage = new AppShell();

			// The theme is forced to Light whatever the device setting is.
			Application.Current.UserAppTheme = AppTheme.Light;
		}

		protected override async void OnResume()
		{
			try
			{
				base.OnResume();

				if (ClickPLC.SelectedPLC != null &&
					ClickPLC.SelectedPLC.IsSessionActive &&
					ClickPLC.SelectedPLC.IsSessionResumable &&
					!ClickPLC.SelectedPLC.IsAlertVisible &&
					!ClickPLC.SelectedPLC.bIsReconnectDlgOpen &&
					ClickPLC.APPSTATE != ClickPLC.AppState.LoggedOut)
				{
					Constant.dtLastResumeTime = DateTime.Now;
					// BLE mode allows under 28 seconds and other modes under 30. For example, 29
					// seconds asleep expires a BLE session but resumes any other. After a reset to
					// DateTime.MinValue the gap is huge, so the session counts as expired.
					var resumedInTime = (Constant.dtLastResumeTime - Constant.dtLastSleepTime).TotalSeconds <
					            (Constant.APPMODE == Constant.AppMode.ModeBLE ? 28 : 30);
					if (resumedInTime)
					{
						if (Constant.APPMODE == Constant.AppMode.ModeBLE)
						{
							await Task.Delay(2000); //To avoid Connection/Shake conflict
							var connected = await ClickPLC.SelectedPLC.objBLESPPAdapter.ConnectAsync(ClickPLC.SelectedPLC.BLEDevice);
							if (!connected) //Disconnected
							{
								ClickPLC.APPSTATE = ClickPLC.AppState.PingResume;
								// Both times are reset so a later resume cannot reuse this sleep
								// stamp, and the message lets the listening page handle the
								// dropped link.
								Constant.dtLastSleepTime = Constant.dtLastResumeTime = DateTime.MinValue;
#pragma warning disable MVVMTK0034
								WeakReferenceMessenger.Default.Send(new MyMessage("ConnectionLost"));
#pragma warning restore MVVMTK0034
							}
							else
							{
								ClickPLC.SelectedPLC.BeginPing();
							}
						}
						else
						{
							ClickPLC.SelectedPLC.BeginPing();
						}
					}
					else
					{
						// Setting LoggedOut before the alert makes OnSleep and OnResume skip this
						// session while the alert is open.
						ClickPLC.APPSTATE = ClickPLC.AppState.LoggedOut;
						Constant.dtLastSleepTime = Constant.dtLastResumeTime = DateTime.MinValue;
						await Application.Current.MainPage.DisplayAlert("Session Expired", "Please log in again.", "OK");
#pragma warning disable MVVMTK0034
						WeakReferenceMessenger.Default.Send(new MyMessage("BackToWiFiPage"));
#pragma warning restore MVVMTK0034
					}
				}
			}
			catch (Exception ex)
			{
				ErrorLogging.LogError("StartOnResume Failed. " + ex.Message, "Resume Failed");
			}
		}

		protected override async void OnSleep()
		{
			try
			{
				base.OnSleep();
				if (ClickPLC.SelectedPLC != null &&
					ClickPLC.SelectedPLC.IsSessionActive &&
					!ClickPLC.SelectedPLC.bIsReconnectDlgOpen &&
					ClickPLC.APPSTATE != ClickPLC.AppState.LoggedOut)
				{
#pragma warning disable MVVMTK0034
					WeakReferenceMessenger.Default.Send(new MyMessage("StopReadDataFromPLC"));
#pragma warning restore MVVMTK0034

					ClickPLC.SelectedPLC.EndPing();

					if (Constant.APPMODE == Constant.AppMode.ModeBLE)
					{
						await ClickPLC.SelectedPLC.objBLESPPAdapter.DisconnectAsync(ClickPLC.SelectedPLC.BLEDevice);
					}
					Constant.dtLastSleepTime = DateTime.Now;
					ClickPLC.APPSTATE = ClickPLC.AppState.PingResume; //So that ReadDataFromPLC() is resumed when BLE comes back online.
				}
			}
			catch (Exception ex)
			{
				ErrorLogging.LogError("OnSleep Failed. " + ex.Message, "Sleep Failed");
			}
		}
	}
}
