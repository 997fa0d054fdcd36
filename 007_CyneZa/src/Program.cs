using Foundation;
using UIKit;

namespace CyneZa;

/// <summary>
/// Passing null keeps the default UIApplication class alongside AppDelegate.
/// </summary>
public class Program
{
    // This is the main entry point of the application.
    static void Main(string[] args)
    {
        // if you want to use a different Application Delegate class from "AppDelegate"
        // you can specify it here.
        UIApplication.Main(args, null, typeof(AppDelegate));
    }
}
