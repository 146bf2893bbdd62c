using RemotePLC.Utilities;

namespace RemotePLC
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            try
            {
                // A failed InitializeComponent is logged rather than rethrown, so startup
                // continues.
                InitializeComponent();
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("AppShell::Constructor failed. " + ex.Message);
            }
        }
    }
}
