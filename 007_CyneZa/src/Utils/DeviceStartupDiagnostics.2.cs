/*
 * Writes four information-level log entries at startup: platform and model, CPU architecture, time
 * zone and culture, and display metrics. The model comes from the supplied phone info service when
 * there is one, and from MAUI DeviceInfo otherwise.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Devices;
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace CyneZa.Utils
{
    public static class DeviceStartupDiagnostics
    {
        public static void Log(ILogger logger, CyneZa.Interfaces.Services.IPhoneInfoService phoneInfo)
        {
#pragma warning disable CS0618
            // With a null phoneInfo the model falls back to DeviceInfo.Model.
            string deviceModel = phoneInfo != null
                ? phoneInfo.GetDeviceModel()
                : DeviceInfo.Model;
#pragma warning restore CS0618

            logger.LogInformation(
                "Device info: Platform = {Platform}, OSVersion = {OSVersion}, Manufacturer = {Manufacturer}, Model = {Model}, DeviceName = {DeviceName}",
                DeviceInfo.Platform,
                DeviceInfo.VersionString,
                DeviceInfo.Manufacturer,
                deviceModel,
                DeviceInfo.Name);
            logger.LogInformation(
                "Device CPU/ABI: ProcessArchitecture = {ProcessArchitecture}, OSArchitecture = {OSArchitecture}, AbiDetail = {AbiDetail}",
                RuntimeInformation.ProcessArchitecture,
                RuntimeInformation.OSArchitecture,
                GetAbiDetail());

            TimeZoneInfo localTimeZone = TimeZoneInfo.Local;
            logger.LogInformation(
                "Device localization info: TimeZoneId = {TimeZoneId}, BaseUtcOffset = {BaseUtcOffset}, Culture = {Culture}, UICulture = {UICulture}",
                localTimeZone.Id,
                localTimeZone.BaseUtcOffset,
                CultureInfo.CurrentCulture.Name,
                CultureInfo.CurrentUICulture.Name);

            DisplayInfo displayInfo = DeviceDisplay.MainDisplayInfo;
            // Dividing pixels by density gives logical units; a 1170 by 2532 pixel screen at
            // density 3 logs 390 by 844. Both values are doubles, so a density of zero yields
            // infinity or NaN instead of throwing.
            double logicalWidth = displayInfo.Width / displayInfo.Density;
            double height = displayInfo.Height / displayInfo.Density;
            logger.LogInformation(
                "Device display: Width = {Width}, Height = {Height}, Density = {Density}, LogicalWidth = {LogicalWidth}, LogicalHeight = {LogicalHeight}",
                displayInfo.Width,
                displayInfo.Height,
                displayInfo.Density,
                logicalWidth,
                height);
        }

        /// <summary>
        /// Returns the OS architecture as text, for the AbiDetail field.
        /// </summary>
        private static string GetAbiDetail()
        {
            return RuntimeInformation.OSArchitecture.ToString();
        }
    }
}
