using System.Diagnostics;
using Maui_Valnolor_Windows.Repository;

namespace Maui_Valnolor_Windows.Utils;

public static class MauiUtils
{
    public static bool IsWireSockInstalled()
    {
        return File.Exists(Constants.WireSockPath);
    }

    public static int GetWireSockInstalledVersion()
    {
        if (!IsWireSockInstalled())
        {
            return -1;
        }
        return int.Parse(FileVersionInfo.GetVersionInfo(Constants.WireSockPath).FileVersion.Replace(".", ""));
    }

    public static Task OpenBrowser()
    {
        // Opens the site root: any path in ApiUrl is dropped, and only scheme, host and port
        // remain.
        return Browser.Default.OpenAsync(new Uri(new Uri(Constants.ApiUrl), "/"));
    }

    public static async Task GetWiresockInstaller(string path)
    {
        await using var installer = await MyRepository.Client.GetStreamAsync("api/installer");
        // File.Create overwrites an existing file at path.
        await using var file = File.Create(path);
        await installer.CopyToAsync(file);
    }

    public static void SetSharedPreferences<T>(string key, T value)
    {
        Preferences.Default.Set(key, value);
    }

    public static string GetSharedPreferences(string key)
    {
        return Preferences.Default.Get(key, "");
    }
}
