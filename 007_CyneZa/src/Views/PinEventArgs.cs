namespace CyneZa.Views;

/// <summary>The PIN typed so far, raised on every change.</summary>
public class PinChangedEventArg : EventArgs
{
    public PinChangedEventArg(PinView pinView, string pin)
    {
        PinView = pinView;
        Pin = pin;
    }

    public PinView PinView { get; }
    public string Pin { get; }
}

/// <summary>The full PIN, raised once all its digits are typed.</summary>
public class PinSubmitEventArg : EventArgs
{
    public PinSubmitEventArg(PinView pinView, string pin)
    {
        PinView = pinView;
        Pin = pin;
    }

    public PinView PinView { get; }
    public string Pin { get; }
}
