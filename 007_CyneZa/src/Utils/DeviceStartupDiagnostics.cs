/*
 * Writes four information-level log entries about the device: identity and OS version, CPU
 * architecture, time zone and cultures, and main display size. The caller supplies the logger and
 * an optional phone info service that only overrides the model name.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using CyneZa.Interfaces.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Devices;

namespace CyneZa.Utils;

public static class DeviceStartupDiagnostics
{
    public static void Log(ILogger logger, IPhoneInfoService? phoneInfo)
    {
        // Without a phone info service the model comes from MAUI's DeviceInfo.Model.
        string deviceModel = phoneInfo != null ? phoneInfo.GetDeviceModel() : DeviceInfo.Model;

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

        var localTimeZone = TimeZoneInfo.Local;
        // BaseUtcOffset is the standard offset and leaves out daylight saving time.
        logger.LogInformation(
            "Device localization info: TimeZoneId = {TimeZoneId}, BaseUtcOffset = {BaseUtcOffset}, Culture = {Culture}, UICulture = {UICulture}",
            localTimeZone.Id,
            localTimeZone.BaseUtcOffset,
            CultureInfo.CurrentCulture.Name,
            CultureInfo.CurrentUICulture.Name);

        DisplayInfo display = DeviceDisplay.MainDisplayInfo;
        // Logical size is pixels divided by density; for example 1170 pixels at density 3 gives
        // 390.
        double logicalWidth  = display.Width  / display.Density;
        double logicalHeight = display.Height / display.Density;

        logger.LogInformation(
            "Device display: Width = {Width}, Height = {Height}, Density = {Density}, LogicalWidth = {LogicalWidth}, LogicalHeight = {LogicalHeight}",
            display.Width,
            display.Height,
            display.Density,
            logicalWidth,
            logicalHeight);
    }

    /// <summary>
    /// Returns the same value already logged as OSArchitecture.
    /// </summary>
    private static string GetAbiDetail()
    {
        return RuntimeInformation.OSArchitecture.ToString();
    }
}
