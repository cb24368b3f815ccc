/*
 * Runs the app end to end as separate processes. Each test gets a fresh temp folder and an API
 * server on a free loopback port. It then starts the Windows host with environment variables
 * naming that API, a WireSock path and a preferences file in the folder. Commands go in on the
 * host's standard input, and the tests assert on its printed lines. Dispose kills every started
 * process and deletes the folder.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Maui_Valnolor_Windows.Tests;

// Each test starts the app as a user does: the host stand-in runs MauiProgram.CreateMauiApp() against the API
// stand-in, and typed commands take the place of the screen.
public class LoginPageTests : IDisposable
{
    private const string LogIn = "type et_email user@example.com\ntype et_password secret\n";
    private const string InstallAlert = "[alert] Alert: Please Install Wiresock and then try again";
    private readonly string folder = Directory.CreateTempSubdirectory().FullName;
    private readonly List<Process> processes = new();
    private readonly string api;

    public LoginPageTests() => api = StartApi();

    private string Preferences => Path.Combine(folder, "preferences.json");

    /// <summary>
    /// Turns the test build folder into the stub's and appends the stub's name, e.g.
    /// .../tests/Maui_Valnolor_Windows.Tests/bin/Debug/ becomes
    /// .../stubs/ApiServer/bin/Debug/ApiServer. Callers add .dll or run the result as it is.
    /// </summary>
    private static string Built(string project) => AppContext.BaseDirectory.Replace(
        Path.Combine("tests", "Maui_Valnolor_Windows.Tests"), Path.Combine("stubs", project)) + project;

    private Process Start(ProcessStartInfo info)
    {
        var process = Process.Start(info);
        processes.Add(process);
        return process;
    }

    private string StartApi(string setting = "")
    {
        // Port 0 makes the system choose a free port; the listener exists only to learn its
        // number.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
        listener.Stop();
        Start(new ProcessStartInfo("dotnet", $"{Built("ApiServer")}.dll --urls {url} {setting}"));
        using var client = new HttpClient();
        // The filter lets 100 failures each sleep 100 ms, about ten seconds in all, and then the
        // 101st attempt's failure is thrown.
        for (var tries = 0; ; tries++)
        {
            try
            {
                client.GetAsync(url + "api/msi/core").Result.EnsureSuccessStatusCode();
                return url;
            }
            catch (Exception) when (tries < 100)
            {
                Thread.Sleep(100);
            }
        }
    }

    private string Run(string commands, string url = null, bool wireSockInstalled = true)
    {
        var info = new ProcessStartInfo("dotnet", Built("WindowsHost") + ".dll") { RedirectStandardInput = true, RedirectStandardOutput = true };
        info.Environment["APP_API_URL"] = url ?? api;
        // Installed means a file exists at the path, so the built connector dll serves; otherwise
        // the path names a file that is never created.
        info.Environment["WIRESOCK_PATH"] = wireSockInstalled ? Built("WiresockConnect") + ".dll" : Path.Combine(folder, "none");
        info.Environment["HOST_PREFERENCES"] = Preferences;
        // On Unix Path.GetTempPath honours TMPDIR, so temporary files such as the downloaded
        // installer land in the test folder.
        info.Environment["TMPDIR"] = folder;
        var host = Start(info);
        // wait 2 lets the app start first, wait 3 lets the last command finish, and closing stdin
        // then ends the host.
        host.StandardInput.Write("wait 2\n" + commands + "wait 3\n");
        host.StandardInput.Close();
        var output = host.StandardOutput.ReadToEndAsync();
        Assert.True(output.Wait(TimeSpan.FromMinutes(1)), "the host did not end");
        return output.Result;
    }

    public void Dispose()
    {
        processes.ForEach(process => process.Kill(true));
        Directory.Delete(folder, true);
    }

    [Fact]
    public void Start_shows_LoginPage_ends_WireSock_and_asks_no_update_at_the_server_version()
    {
        // This connector runs before the app starts and must have exited within five seconds.
        var connector = Start(new ProcessStartInfo(Built("WiresockConnect")));
        var output = Run("");
        Assert.Contains("[page] LoginPage", output);
        Assert.DoesNotContain("[alert]", output);
        Assert.True(connector.WaitForExit(5000));
    }

    [Fact]
    public void Login_of_a_listed_user_opens_MainPage_and_saves_the_email_and_is_not_remembered_unchecked()
    {
        Assert.Contains("[page] MainPage", Run(LogIn + "click btn_login\n"));
        Assert.Contains("\"user@example.com\"", File.ReadAllText(Preferences));
        // A second start on the same preferences file must not reach MainPage when remember-me was
        // left unchecked.
        Assert.DoesNotContain("MainPage", Run(""));
    }

    [Fact]
    public void Login_with_a_wrong_password_stays_and_saves_nothing()
    {
        Assert.DoesNotContain("MainPage", Run("type et_email user@example.com\ntype et_password wrong\nclick btn_login\n"));
        // HostPreferences writes its file only on a change, so a missing file means nothing was
        // saved.
        Assert.False(File.Exists(Preferences));
    }

    [Fact]
    public void Login_with_an_empty_email_submits_nothing()
    {
        // Without WireSock a submitted login would raise an alert, so no alert shows that the
        // empty email blocked the submit.
        Assert.DoesNotContain("[alert]", Run("type et_password secret\nclick btn_login\n", wireSockInstalled: false));
    }

    [Fact]
    public void Login_without_WireSock_alerts_and_downloads_the_installer()
    {
        var output = Run(LogIn + "click btn_login\n", wireSockInstalled: false);
        Assert.Contains(InstallAlert, output);
        Assert.DoesNotContain("MainPage", output);
        Assert.Equal(File.ReadAllText(Path.Combine(Path.GetDirectoryName(Built("ApiServer")), "wiresock-installer.exe")),
            File.ReadAllText(Path.Combine(folder, "wiresock-installer.exe")));
    }

    [Fact]
    public void Login_with_WireSock_at_another_version_than_the_server_alerts_to_install()
    {
        Assert.Contains(InstallAlert, Run(LogIn + "click btn_login\n", StartApi("--Msi:core:version_code=148")));
    }

    [Fact]
    public void Remember_me_keeps_the_password_out_of_the_preferences_and_logs_in_by_itself_at_the_next_start()
    {
        Run(LogIn + "tap cb_remmeber\nclick btn_login\n");
        Assert.DoesNotContain("secret", File.ReadAllText(Preferences));
        Assert.Contains("[page] MainPage", Run(""));
    }

    [Fact]
    public void A_higher_server_version_forces_the_update_opens_the_website_and_quits()
    {
        var url = StartApi("--Msi:core:windows_version=2.0");
        // EndsWith fixes the order as alert, browser, quit; the browser URL equals the API url
        // because that URL ends in /.
        Assert.EndsWith($"[alert] Alert: A New Version is Available - Update Now!\n[browser] {url}\n[quit]\n", Run("", url));
    }

    [Fact]
    public void An_unreachable_server_or_an_unreadable_version_leaves_the_LoginPage_up()
    {
        Assert.DoesNotContain("[error]", Run(LogIn + "click btn_login\n", "http://127.0.0.1:1/"));
        Assert.DoesNotContain("[error]", Run("", StartApi("--Msi:core:windows_version=abc")));
    }

    [Fact]
    public void Create_Account_opens_the_website()
    {
        Assert.Contains($"[browser] {api}", Run("click btn_create_account\n"));
    }

    [Fact]
    public void Forgot_password_opens_the_website()
    {
        Assert.Contains($"[browser] {api}", Run("tap lbl_forgot_password\n"));
    }
}
