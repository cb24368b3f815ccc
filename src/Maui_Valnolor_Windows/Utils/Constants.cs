/*
 * Holds the preference keys and two paths, read once from the APP_API_URL and WIRESOCK_PATH
 * environment variables. Each path has a local fallback that is used when its variable is unset.
 */
namespace Maui_Valnolor_Windows.Utils;

public static class Constants
{
    public const string UserNameKey = "user_name";
    public const string PasswordKey = "password";
    public const string RemmberUserkey = "remmber_user";

    public static readonly string ApiUrl =
        Environment.GetEnvironmentVariable("APP_API_URL") ?? "http://localhost:5080/";

    public static readonly string WireSockPath =
        Environment.GetEnvironmentVariable("WIRESOCK_PATH") ??
        @"C:\Program Files\WireSock VPN Client\bin\WiresockConnect.exe";
}
