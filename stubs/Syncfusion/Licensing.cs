// Stand-in for Syncfusion.Licensing (Syncfusion is not served): takes the key and validates or
// unlocks nothing.
namespace Syncfusion.Licensing
{
  public static class SyncfusionLicenseProvider
  {
    public static void RegisterLicense(string key)
    {
    }
  }
}
