/*
 * Builds the shell and registers each page route by name, so pages navigate with these strings and
 * Shell creates the page type on demand.
 */
using RemotePLC.Utilities;
using RemotePLC.Views;
using RemotePLC.Views.LogIn;
using RemotePLC.Views.MonitorMenu;

namespace RemotePLC
{
	public partial class AppShell : Shell
	{
		public AppShell()
		{
			try
			{
				InitializeComponent();
			}
			catch (Exception ex)
			{
				// A failed InitializeComponent is only logged, and the routes below are registered
				// anyway.
				ErrorLogging.LogError("AppShell::Constructor failed. " + ex.Message);
			}
            // Each string is the route key, so renaming one breaks navigation that uses the old
            // name.
            Routing.RegisterRoute("StartMenu", typeof(StartMenu));
            Routing.RegisterRoute("Information", typeof(Information));
            Routing.RegisterRoute("License", typeof(License));
            Routing.RegisterRoute("Browse_WiFi", typeof(Browse_WiFi));
            Routing.RegisterRoute("Browse_BLE", typeof(Browse_BLE));
            Routing.RegisterRoute("Setting", typeof(Setting));
            Routing.RegisterRoute("LogInPage", typeof(LogInPage));


            // Some types are qualified with their namespace, but the route string stays the short
            // name.
            Routing.RegisterRoute("Monitor", typeof(Views.MonitorMenu.Monitor));
            Routing.RegisterRoute("DataView_ListPage", typeof(DataView_ListPage));
            Routing.RegisterRoute("DataView_View", typeof(DataView_View));
            Routing.RegisterRoute("ErrorHistory", typeof(Views.ErrorHistory.ErrorHistory));
            Routing.RegisterRoute("ProjectInformation",typeof(Views.ProjectInformation.ProjectInformation));
            Routing.RegisterRoute("SystemMonitor", typeof(Views.SystemMonitorMenu.SystemMonitor));
            Routing.RegisterRoute("QR_Main", typeof(Views.QRMenu.QR_Main));
            Routing.RegisterRoute("QR_ScanResult", typeof(Views.QRMenu.QR_ScanResult));
            Routing.RegisterRoute("QR_History", typeof(Views.QRMenu.QR_History));

		}
	}
}
