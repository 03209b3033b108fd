using Syncfusion.Licensing;

namespace obletec.SyncFusion.License
{
    /// <summary>Registers the same placeholder key that the services pass themselves.</summary>
    public static class Init
    {
        public static void RegisterLicense()
        {
            SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");
        }
    }
}
