namespace CyneZa.Controls;

/// <summary>
/// Entry with inner padding; the iOS CustomEntryHandler draws it without a border.
/// </summary>
public class CustomEntry : Entry, ICustomEntry
{
    public static readonly BindableProperty PaddingProperty =
        BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(CustomEntry), default(Thickness));

    public Thickness Padding
    {
        get => (Thickness)GetValue(PaddingProperty);
        set => SetValue(PaddingProperty, value);
    }
}
