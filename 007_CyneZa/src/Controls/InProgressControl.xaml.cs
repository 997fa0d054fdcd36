/*
 * Loads the XAML layout, then puts a new ProgressActivity into progressActivity's content on the
 * main thread.
 */
using CyneZa.ViewModels.Controls;

namespace CyneZa.Controls;

public partial class InProgressControl : ContentView
{
    public InProgressControl()
    {
        // Must run first, so that the progressActivity element exists before its content is set.
        InitializeComponent();

        var activity = new ProgressActivity();
        MainThread.BeginInvokeOnMainThread(() =>
        {
            progressActivity.Content = activity;
        });
    }
}
