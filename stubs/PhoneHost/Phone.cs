// Stands in for the phone OS around one app: it starts the app as the platform does (the app's
// MauiApp, its window, the window's lifecycle), shows its screens and delivers what the user does.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace PhoneHost;

/// <summary>The app's own platform entry points (its AppDelegate) that the OS calls.</summary>
sealed class AppDelegate
{
    public required Func<MauiApp> CreateMauiApp { get; init; }
    public Action<IServiceProvider>? FinishedLaunching { get; init; }
    /// <summary>The OS hands the app a link; false when the app does not take it.</summary>
    public Func<string, bool>? OpenUrl { get; init; }
    public Action? DidEnterBackground { get; init; }
}

sealed class Phone(MainLoop loop, AppDelegate app) : IPlatformApplication
{
    const string Help = """
        commands:
          tap N|TEXT                 tap a button, item, tab or toolbar item ("TEXT" in quotes: by text)
          type N|PLACEHOLDER TEXT    type TEXT into an entry
          toggle N                   flip a switch
          scan TEXT                  the camera on screen sees a QR code with TEXT
          link URL                   the OS hands the app a link (from another app)
          back                       the back button
          resume                     leave the app and come back to it
          wait SECONDS               let the app run
          quit                       close the app
        """;

    static readonly TimeSpan SettleTime = TimeSpan.FromSeconds(10);
    const string Ready = "  [phone] ready";

    readonly Screen _screen = new();
    Window? _window;
    string _shown = "";
    bool _active;

    public IServiceProvider Services { get; private set; } = null!;

    public IApplication Application { get; private set; } = null!;

    IWindow Window => _window!;

    public void Run()
    {
        Launch();
        loop.Settle(SettleTime);
        Print();

        // A program driving the phone (input redirected) sees each command echoed and a line when the
        // screen after it is printed and the phone waits for the next command.
        var echo = Console.IsInputRedirected;
        if (echo)
            Console.WriteLine(Ready);
        var reader = new Thread(() =>
        {
            while (Console.ReadLine() is { } line)
                loop.AddCommand(line);
            loop.EndCommands();
        }) { IsBackground = true };
        reader.Start();

        while (loop.NextCommand(PrintIfChanged) is { } line)
        {
            if (string.IsNullOrWhiteSpace(line))
                continue;
            if (echo)
                Console.WriteLine($"> {line}");
            try
            {
                if (!Execute(line.Trim()))
                    break;
            }
            catch (Exception e)
            {
                Console.WriteLine($"! the app threw: {e}");
            }
            loop.Settle(SettleTime);
            Print();
            if (echo)
                Console.WriteLine(Ready);
        }

        Quit();
    }

    void Launch()
    {
        // As the platform's application delegate, the phone is the current platform application
        // from before the app is built.
        IPlatformApplication.Current = this;
        var mauiApp = app.CreateMauiApp();
        Services = mauiApp.Services;
        Application = Services.GetRequiredService<IApplication>();

        var context = new MauiContext(Services);
        _window = (Window)Application.CreateWindow(new ActivationState(context));
        Alerts.Install(_window);
        // Each navigation page shown gets the platform's navigation view, as the phone's renderer does.
        _window.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName != nameof(Microsoft.Maui.Controls.Window.Page))
                return;
            NavigationView.Attach(_window.Page, context);
            Alerts.Attach(_window.Page);
        };
        ((Microsoft.Maui.Controls.Application)Application).ModalPushed += (_, e) => NavigationView.Attach(e.Modal, context);
        NavigationView.Attach(_window.Page, context);
        Alerts.Attach(_window.Page);
        Window.Created();
        app.FinishedLaunching?.Invoke(Services);
        Activate();
    }

    void Activate()
    {
        Window.Activated();
        _active = true;
    }

    void Background()
    {
        if (!_active)
            return;
        Window.Deactivated();
        // As on iOS: the app delegate hears DidEnterBackground, and its base call stops the window.
        app.DidEnterBackground?.Invoke();
        Window.Stopped();
        _active = false;
    }

    bool Execute(string line)
    {
        var space = line.IndexOf(' ');
        var verb = (space < 0 ? line : line[..space]).ToLowerInvariant();
        var rest = space < 0 ? "" : line[(space + 1)..].Trim();

        switch (verb)
        {
            case "tap" when rest.Length > 0:
                if (Pick(rest, c => c.Tap is not null) is { } tapped)
                {
                    if (tapped.Tap is null)
                        Console.WriteLine($"  ({tapped.Kind} {tapped.Number} is not tappable)");
                    else
                        tapped.Tap();
                }
                return true;

            case "type" when rest.Length > 0:
                Type(rest);
                return true;

            case "toggle" when rest.Length > 0:
                if (Pick(rest, c => c.Toggle is not null) is { } toggled)
                {
                    if (toggled.Toggle is null)
                        Console.WriteLine($"  ({toggled.Kind} {toggled.Number} is not a switch)");
                    else
                        toggled.Toggle();
                }
                return true;

            case "scan" when rest.Length > 0:
                _screen.Render(_window);
                if (_screen.Camera is null)
                    Console.WriteLine("  (no camera on this screen)");
                else if (!_screen.Camera.Detect(rest))
                    Console.WriteLine("  (the camera did not take it: it is off or paused)");
                return true;

            case "link" when rest.Length > 0:
                // The link is opened in another app, so this one is in the background when the OS
                // brings it forward: it resumes, is handed the link, and becomes active.
                Background();
                Window.Resumed();
                if (app.OpenUrl?.Invoke(rest) != true)
                    Console.WriteLine("  (the app does not open this link)");
                Activate();
                return true;

            case "back":
                Back();
                return true;

            case "resume":
                Background();
                loop.Settle(TimeSpan.FromSeconds(1));
                Window.Resumed();
                Activate();
                return true;

            case "wait" when double.TryParse(rest, System.Globalization.CultureInfo.InvariantCulture, out var seconds):
                loop.RunFor(TimeSpan.FromSeconds(seconds));
                return true;

            case "quit":
                return false;

            default:
                Console.WriteLine(Help);
                return true;
        }
    }

    Screen.Control? Pick(string reference, Func<Screen.Control, bool> usable)
    {
        _screen.Render(_window);
        var control = _screen.Find(reference, usable);
        if (control is null)
            Console.WriteLine($"  (nothing on the screen is \"{reference}\")");
        return control;
    }

    void Type(string rest)
    {
        _screen.Render(_window);
        var entries = _screen.Controls.Where(c => c.Type is not null).ToList();
        Screen.Control? entry = null;
        string text = "";

        var space = rest.IndexOf(' ');
        if (int.TryParse(space < 0 ? rest : rest[..space], out var number))
        {
            entry = _screen.Controls.FirstOrDefault(c => c.Number == number);
            text = space < 0 ? "" : rest[(space + 1)..];
        }
        else
        {
            // The longest placeholder the line starts with names the entry.
            entry = entries.Where(c => c.Placeholder.Length > 0 && rest.StartsWith(c.Placeholder, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(c => c.Placeholder.Length).FirstOrDefault();
            text = entry is null ? "" : rest[entry.Placeholder.Length..].TrimStart();
        }

        if (entry?.Type is null)
            Console.WriteLine("  (no such entry on the screen)");
        else
            entry.Type(text);
    }

    void Back()
    {
        var page = _window is null ? null : Screen.CurrentPage(_window);
        if (page is null)
            return;

        if (_window!.Page is Shell && Shell.GetBackButtonBehavior(page) is { Command: { } command } behavior)
        {
            if (command.CanExecute(behavior.CommandParameter))
                command.Execute(behavior.CommandParameter);
            return;
        }

        if (!Window.BackButtonClicked())
            Console.WriteLine("  (nothing to go back to)");
    }

    void Quit()
    {
        Background();
        Window.Destroying();
        loop.Settle(TimeSpan.FromSeconds(2));
        Console.WriteLine("  [phone] the app is closed");
    }

    void Print()
    {
        Console.Write(_screen.Render(_window));
        _shown = Screen.Identity(_window);
    }

    /// <summary>A screen that changed on its own (a page or popup came or went) is shown again.</summary>
    void PrintIfChanged()
    {
        if (Screen.Identity(_window) != _shown)
        {
            Console.WriteLine("  (the screen changed)");
            Print();
        }
    }
}

/// <summary>
/// Stands in for the phone's navigation view behind a NavigationPage: a navigation the page asks for is
/// done (nothing is drawn) in a later turn of the main thread, as the platform's transition ends after
/// the page appeared; finishing it lets the page send its NavigatedTo events, as the platform does.
/// </summary>
sealed class NavigationView() : Microsoft.Maui.Handlers.ViewHandler<IStackNavigationView, object>(
    new PropertyMapper<IStackNavigationView, NavigationView>(),
    new CommandMapper<IStackNavigationView, NavigationView>
    {
        [nameof(IStackNavigation.RequestNavigation)] = (handler, view, request) =>
            ((BindableObject)view).Dispatcher.Dispatch(() => view.NavigationFinished(((NavigationRequest)request!).NavigationStack)),
    })
{
    public static void Attach(Page? page, IMauiContext context)
    {
        if (page is not NavigationPage { Handler: null } navigationPage)
            return;
        var handler = new NavigationView();
        handler.SetMauiContext(context);
        navigationPage.Handler = handler;
    }

    protected override object CreatePlatformView() => new();
}
