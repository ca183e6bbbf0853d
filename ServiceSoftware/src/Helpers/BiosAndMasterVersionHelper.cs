/*
 * Reads two version strings for display: a Master_Version value from a key opened through
 * RegistryManager, and the SMBIOS version from the first BIOS record a WMI query returns. Each
 * returns an empty string when the key cannot be opened or the WMI query fails.
 */
using System.Management;
using CommonData.Managers.EnvironmentHelpers;
using Microsoft.Win32;

namespace ServiceSoftware.Helpers;

public static class BiosAndMasterVersionHelper
{
    public static string GetOSMasterVersion()
    {
        var version = string.Empty;
        
        RegistryKey key = RegistryManager.OpenKey64(RegistryHive.LocalMachine, "SOFTWARE", "PriviNor");
        if (key != null)
            version = RegistryManager.GetValue(key, "Master_Version");
        
        return version;
    }
    
    public static string GetBiosVersion()
    {
        try
        {
            var searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_BIOS");
            foreach (ManagementObject queryObj in searcher.Get())
            {
                var bios = queryObj["SMBIOSBIOSVersion"] as string;
                
                queryObj.Dispose();
                // Only the first BIOS object is read, since returning inside the loop ends the
                // enumeration. The result is null if the property is missing or not a string.
                return bios; 
            }
        }
        catch (ManagementException)
        {
            return string.Empty;
        }
        
        return string.Empty;
    }
}
