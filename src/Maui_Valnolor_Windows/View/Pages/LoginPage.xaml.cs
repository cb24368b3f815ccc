/*
 * Runs the login screen. Each time it appears, it stops running WiresockConnect processes, fetches
 * installer metadata (which can force an app update and quit), records the server's expected
 * client version, and then tries an automatic login from stored credentials. Submitting compares
 * the installed client with that version. A missing or mismatched install starts the installer
 * instead of logging in. A successful login saves the email, stores the password only if
 * remember-me is checked, and pushes MainPage. ServerWireSockVersion is the state shared between
 * appearing and submitting.
 */
using Maui_Valnolor_Windows.Models;
using Maui_Valnolor_Windows.Models.ReturnModel;
using Maui_Valnolor_Windows.Repository;
using Maui_Valnolor_Windows.Utils;
using Microsoft.Maui.Controls;
using System.Diagnostics;
using System.Windows.Input;

namespace Maui_Valnolor_Windows.View.Pages;

public partial class LoginPage : ContentPage
{
    /// <summary>
    /// Exit code of the silent installer run in InstallWireSockByApp; it stays -1 until that method
    /// runs.
    /// </summary>
    public static int CODE = -1;
    public ICommand SubmitCommand { get; set; }

    public LoginPage()
    {
        InitializeComponent();
        // The page is its own BindingContext, so XAML can bind to this command directly.
        SubmitCommand = new Command(async () =>
        {
            await LoginSubmit();
        });

        BindingContext = this;
    }
    /// <summary>
    /// Stays -1 unless the client is installed and the server reported a version. At -1,
    /// LoginSubmit skips the version comparison.
    /// </summary>
    private int ServerWireSockVersion { get; set; } = -1;

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        KillWireSockProcesses();
        // Awaited before the remember-me login, so a forced update can quit the app before any
        // automatic login starts.
        await CheckWireSockInstallation();
        await CheckRemmberMeStats();
    }

    private async Task CheckWireSockInstallation()
    {
        await FillServerWireSockVersion();
    }

    private async Task FillServerWireSockVersion()
    {
        ReturnModel<MsiFileApiModel> msiFileApiModel = await CallWireSockMsiInfoApi();
        // The server version is stored only when a client is installed; otherwise the previous
        // value is kept.
        if (MauiUtils.IsWireSockInstalled())
        {
            // version_code is assigned to an int, so its text is never empty. This branch runs
            // only when the response or its Data is null.
            if (string.IsNullOrEmpty(msiFileApiModel?.Data?.version_code.ToString()))
            {
                ServerWireSockVersion = -1;
            }
            else
            {
                ServerWireSockVersion = msiFileApiModel.Data.version_code;
            }
        }
    }
    public static async Task<ReturnModel<MsiFileApiModel>> CallWireSockMsiInfoApi()
    {
        MyRepository myRepository = new MyRepository();
        ReturnModel<MsiFileApiModel> msiFileApiModel = await myRepository.GetWireScokMsiInfo("core");
        // A null windows_version makes Version.Parse throw, and that exception is swallowed, so no
        // update prompt appears.
        await IsClientUseUpdatedVersionOfValnolorApp(msiFileApiModel?.Data?.windows_version);
        return msiFileApiModel;
    }

    public static async Task IsClientUseUpdatedVersionOfValnolorApp(string ForceUpdatedVersion)
    {
        try
        {
            // Example: app 1.2.0 against a forced version of "1.3" compares as lower (minor 2 <
            // 3), which shows the alert, opens the browser and quits.
            if (AppInfo.Version < Version.Parse(ForceUpdatedVersion))
            {
                await Shell.Current.DisplayAlert("Alert", "A New Version is Available - Update Now!", "Update");
                await MauiUtils.OpenBrowser();
                Application.Current.Quit();
            }
        }
        catch (Exception)
        {
        }
    }

    private async Task InstallWireSockByApp()
    {
        try
        {
            var installerpath = Path.Combine(Path.GetTempPath(), "wiresock-installer.exe");
            await MauiUtils.GetWiresockInstaller(installerpath);
            
            
            
            using Process wiresockprocess = new Process();
            var process_start_info = new ProcessStartInfo();
            process_start_info.Arguments = "/silent";
            process_start_info.FileName = installerpath;
            wiresockprocess.StartInfo = process_start_info;
            wiresockprocess.Start();
            // Blocks the calling thread until the silent installer exits; only then are the exit
            // code and temp file handled.
            wiresockprocess.WaitForExit();
            CODE = wiresockprocess.ExitCode;
            File.Delete(installerpath);
        }
        catch (Exception e)
        {
            DisplayAlert("Error", "Failed to start installer: " + e.Message, "OK");
        }
    }

    private async Task InstallWireSockByUser()
    {
        try
        {
            var installerpath = Path.Combine(Path.GetTempPath(), "wiresock-installer.exe");
            await MauiUtils.GetWiresockInstaller(installerpath);
            // The shell launches the installer and the page does not wait for it. Disposing the
            // handle leaves the installer running.
            Process.Start(new ProcessStartInfo { FileName = installerpath, UseShellExecute = true })?.Dispose();
        }
        catch (Exception e)
        {
            DisplayAlert("Error", "Failed to start installer: " + e.Message, "OK");
        }
    }

    private async Task LoginSubmit()
    {
        var currentversion = MauiUtils.GetWireSockInstalledVersion();
        // Example: installed version 5 and server version 6 take the install path. With a server
        // version of -1, only whether a client is installed matters.
        if (!MauiUtils.IsWireSockInstalled() || (MauiUtils.IsWireSockInstalled() &&
                                                 (ServerWireSockVersion != -1 && currentversion !=
                                                  ServerWireSockVersion)))
        {
            Loadingbar.IsVisible = true;
            await DisplayAlert("Alert", "Please Install Wiresock and then try again", "ok");
            await InstallWireSockByUser();
            Loadingbar.IsVisible = false;
            
            KillWireSockProcesses();
            return;
        }
        {
            
            btn_login.IsEnabled = false;
            // Fills the bar over 1000 ms before the request is sent; OnDisappearing resets it.
            await progressBar.ProgressTo(1, 1000, Easing.Linear);
        
            LoginModel loginModel = new LoginModel
            {
                email = et_email.Text,
                password = et_password.Text
            };
            MyRepository myRepository = new MyRepository();
            var login = await myRepository.UserLogin(loginModel);
            // A failed login shows no message here; the button is simply re-enabled.
            if (login)
            {
                await SaveLoginIngoInPrefernces();
                await Navigation.PushAsync(new MainPage());
            }
           
            btn_login.IsEnabled = true;
           
        }
    }

    private async Task SaveLoginIngoInPrefernces()
    {
        MauiUtils.SetSharedPreferences<string>(Constants.UserNameKey, et_email.Text);
        // The password is kept out of Preferences and written only to SecureStorage, and only when
        // remember-me is checked.
        Preferences.Default.Remove(Constants.PasswordKey);
        if (cb_remmeber.IsChecked)
        {
            await SecureStorage.Default.SetAsync(Constants.PasswordKey, et_password.Text);
            MauiUtils.SetSharedPreferences<string>(Constants.RemmberUserkey, "1");
        }
        else
        {
            MauiUtils.SetSharedPreferences<string>(Constants.RemmberUserkey, "0");
        }
    }

    private async Task CheckRemmberMeStats()
    {
        try
        {
            // Auto-login runs only when the flag is "1". Any exception, including a storage read
            // failure, leaves the user on this page silently.
            if (MauiUtils.GetSharedPreferences(Constants.RemmberUserkey) == "1")
            {
                var username = MauiUtils.GetSharedPreferences(Constants.UserNameKey);
                var password = await SecureStorage.Default.GetAsync(Constants.PasswordKey);
                MyRepository myRepository = new MyRepository();
                var login = await myRepository.UserLogin(new LoginModel
                {
                    email = username,
                    password = password
                });
                if (login)
                {
                    await Navigation.PushAsync(new MainPage());
                }
            }
            else
            {
                cb_remmeber.IsChecked = false;
            }
        }
        catch (Exception)
        {
            // ignored
        }
    }


    protected override void OnDisappearing()
    {
        // Resetting the bar means the next submit animates from zero again.
        progressBar.Progress = 0;
        base.OnDisappearing();
    }

    private async void ForgetPassword_Tapped(object sender, TappedEventArgs e)
    {
        await MauiUtils.OpenBrowser();
    }

    private async void btn_create_account_Clicked(object sender, EventArgs e)
    {
        await MauiUtils.OpenBrowser();
    }
    public static void KillWireSockProcesses()
    {
        try
        {
            // Each handle is disposed after Kill. Any exception ends the loop and is written to
            // the console.
            foreach (var process in Process.GetProcessesByName("WiresockConnect"))
            {
                using (process)
                {
                    process.Kill();
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error killing WireSock processes: " + ex.Message);
        }
    }
}
