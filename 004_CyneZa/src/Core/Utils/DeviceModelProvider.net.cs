namespace CyneZa.Core.Utils
{
    /// <summary>
    /// net10.0 counterpart of the iOS DeviceModelProvider (CyneZa.Core.Platforms.iOS.Utils), which turns
    /// the iOS machine identifier into the model's name. Off iOS the platform already reports the
    /// model by name, so it is passed on as it is.
    /// </summary>
    public static class DeviceModelProvider
    {
        public static string GetModel(string model)
        {
            return model;
        }
    }
}
