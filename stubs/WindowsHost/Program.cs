// Stand-in for MAUI's Windows platform, which can't run here. It starts the app from MauiProgram.CreateMauiApp(),
// plays the dispatcher, the handlers of the app, its window and each page shown, alerts, Preferences, SecureStorage,
// AppInfo, Browser and Quit, and takes typed commands on stdin in place of a screen:
//   type NAME TEXT · click NAME · tap NAME · wait SECONDS · quit (as does the end of the input); NAME: an x:Name on the page
// It prints [page] NAME, [alert] TITLE: MESSAGE, [browser] URL, [quit] when the app quits, and [error] for what it lets through.
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Maui_Valnolor_Windows;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;

static class Host
{
    private static readonly Loop Loop = new();

    private static void Main()
    {
        SynchronizationContext.SetSynchronizationContext(Loop);
        DispatcherProvider.SetCurrent(Loop);
        var preferences = Environment.GetEnvironmentVariable("HOST_PREFERENCES") ?? "preferences.json";
        SetDefault(typeof(Preferences), "SetDefault", new HostPreferences(preferences));
        SetDefault(typeof(SecureStorage), "SetDefault", new HostSecureStorage(preferences + ".secure"));
        SetDefault(typeof(AppInfo), "SetCurrent", new HostAppInfo());
        SetDefault(typeof(Browser), "SetDefault", new HostBrowser());
        Loop.Dispatch(Start);
        new Thread(ReadCommands) { IsBackground = true }.Start();
        Loop.Run();
    }

    private static void SetDefault(Type type, string method, object implementation) =>
        type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, [implementation]);

    private static void Start()
    {
        var mauiApp = MauiProgram.CreateMauiApp();
        var context = new MauiContext(new HostServices(mauiApp.Services));
        var app = mauiApp.Services.GetRequiredService<IApplication>();
        Live(app, new HostApplicationHandler(), context);
        var window = (Window)app.CreateWindow(new ActivationState(context));
        Live(window, new HostWindowHandler(), context);
        var shell = (Shell)window.Page;
        Live(shell, new HostPageHandler(), context);
        shell.Navigated += (_, _) => Show(shell.CurrentPage, context);
        ((IShellContentController)shell.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent();
    }

    private static void Show(Page page, IMauiContext context)
    {
        if (page.Handler == null)
        {
            Live(page, new HostPageHandler(), context);
        }
        Console.WriteLine("[page] " + page.GetType().Name);
    }

    private static void Live(IElement element, IElementHandler handler, IMauiContext context)
    {
        handler.SetMauiContext(context);
        element.Handler = handler;
    }

    private static void ReadCommands()
    {
        string line;
        while ((line = Console.ReadLine()) != null && line != "quit")
        {
            var words = line.Split(' ', 3);
            if (words[0] == "wait")
            {
                Thread.Sleep(TimeSpan.FromSeconds(double.Parse(words[1], CultureInfo.InvariantCulture)));
            }
            else
            {
                Loop.Dispatch(() => Command(words));
            }
        }
        Loop.Dispatch(() => Environment.Exit(0));
    }

    private static void Command(string[] words)
    {
        var view = words.Length > 1 ? Shell.Current.CurrentPage.FindByName<Element>(words[1]) : null;
        switch (view == null ? "" : words[0])
        {
            case "type":
                view.GetType().GetProperty("Text").SetValue(view, words.Length > 2 ? words[2] : "");
                break;
            case "click":
                ((Button)view).SendClicked();
                break;
            case "tap":
                var tap = ((Microsoft.Maui.Controls.View)view).GestureRecognizers.OfType<TapGestureRecognizer>().First();
                typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tap, [view, null]);
                break;
            default:
                throw new ArgumentException("Unknown command or view: " + string.Join(' ', words));
        }
    }

    public static void Quit()
    {
        Console.WriteLine("[quit]");
        Environment.Exit(0);
    }
}

// The UI thread: runs what is posted to it, one at a time, and prints what the app lets through.
class Loop : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    private readonly BlockingCollection<Action> queue = new();
    private readonly Thread thread = Thread.CurrentThread;

    public bool IsDispatchRequired => Thread.CurrentThread != thread;

    public void Run()
    {
        foreach (var action in queue.GetConsumingEnumerable())
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                var error = e is TargetInvocationException ? e.InnerException : e;
                Console.WriteLine($"[error] {error.GetType().Name}: {error.Message}");
            }
        }
    }

    public override void Post(SendOrPostCallback callback, object state) => queue.Add(() => callback(state));

    public override SynchronizationContext CreateCopy() => this;

    public bool Dispatch(Action action)
    {
        queue.Add(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => Dispatch(action));
        return true;
    }

    /// <summary>
    /// Asking for a timer throws here, whereas MAUI's dispatchers return a working
    /// IDispatcherTimer.
    /// </summary>
    public IDispatcherTimer CreateTimer() => throw new NotSupportedException();

    public IDispatcher GetForCurrentThread() => this;
}

// The app's services, with the platform's alert: it prints the alert and answers with its first button.
class HostServices(IServiceProvider services) : IKeyedServiceProvider
{
    public object GetService(Type serviceType) => services.GetService(serviceType);

    public object GetKeyedService(Type serviceType, object serviceKey) =>
        serviceKey is "Microsoft.Maui.Controls.DisplayAlert"
            ? new Func<Page, AlertArguments, Task<bool>>(Alert)
            : ((IKeyedServiceProvider)services).GetKeyedService(serviceType, serviceKey);

    public object GetRequiredKeyedService(Type serviceType, object serviceKey) =>
        GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No {serviceType} for {serviceKey}");

    private static Task<bool> Alert(Page page, AlertArguments alert)
    {
        Console.WriteLine($"[alert] {alert.Title}: {alert.Message}");
        // The alert is answered at once, true whenever it has an accept button, whereas MAUI waits
        // for the user's choice.
        return Task.FromResult(alert.Accept != null);
    }
}

class HostApplicationHandler() : ApplicationHandler(Mapper,
    new CommandMapper<IApplication, ApplicationHandler>(CommandMapper) { ["Terminate"] = (_, _, _) => Host.Quit() })
{
    // The platform element is a plain object, so nothing is drawn, unlike MAUI's handlers, which
    // build native controls.
    protected override object CreatePlatformElement() => new();
}

class HostWindowHandler : WindowHandler
{
    protected override object CreatePlatformElement() => new();
}

class HostPageHandler : PageHandler
{
    protected override object CreatePlatformView() => new();
}

// Preferences, kept in a JSON file so that they last from one start to the next.
class HostPreferences(string file) : IPreferences
{
    private readonly Dictionary<string, string> values =
        File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new();

    /// <summary>
    /// sharedName is ignored in every member, so all shared containers use one set of keys, unlike
    /// MAUI's Preferences.
    /// </summary>
    public bool ContainsKey(string key, string sharedName) => values.ContainsKey(key);

    public void Remove(string key, string sharedName)
    {
        values.Remove(key);
        Save();
    }

    public void Clear(string sharedName)
    {
        values.Clear();
        Save();
    }

    public void Set<T>(string key, T value, string sharedName)
    {
        values[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
        Save();
    }

    public T Get<T>(string key, T defaultValue, string sharedName) =>
        values.TryGetValue(key, out var value) ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture) : defaultValue;

    private void Save() => File.WriteAllText(file, JsonSerializer.Serialize(values));
}

// Secure storage, in a file of its own beside the preferences (FILE.secure).
class HostSecureStorage(string file) : HostPreferences(file), ISecureStorage
{
    public Task<string> GetAsync(string key) => Task.FromResult(Get<string>(key, null, null));

    public Task SetAsync(string key, string value)
    {
        Set(key, value, null);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Removing one key throws here, whereas MAUI's SecureStorage.Remove deletes it and reports
    /// whether it existed.
    /// </summary>
    public bool Remove(string key) => throw new NotSupportedException();

    public void RemoveAll() => Clear(null);
}

class HostAppInfo : IAppInfo
{
    public string PackageName => typeof(App).Assembly.GetName().Name;
    public string Name => PackageName;
    public string VersionString => Version.ToString(3);
    public Version Version => typeof(App).Assembly.GetName().Version;
    public string BuildString => Version.Build.ToString();
    /// <summary>
    /// Theme, packaging and layout direction are fixed here rather than read from the system as in
    /// MAUI.
    /// </summary>
    public AppTheme RequestedTheme => AppTheme.Dark;
    public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
    /// <summary>
    /// Opening the settings does nothing in this stub.
    /// </summary>
    public void ShowSettingsUI() { }
}

class HostBrowser : IBrowser
{
    public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
    {
        // The URL is only printed and reported as opened; no browser starts, unlike MAUI's
        // Browser.
        Console.WriteLine("[browser] " + uri);
        return Task.FromResult(true);
    }
}
