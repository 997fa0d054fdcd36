using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;

namespace CyneZa.Views;

/// <summary>
/// PIN entry view with dot indicators.
/// </summary>
public partial class PinView : ContentView
{
    public PinView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Template for a single PIN dot, filled with the view's DotColor.
    /// </summary>
    public DataTemplate DotTemplate => new DataTemplate(() =>
    {
        var dot = new Ellipse
        {
            HeightRequest = 12d,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            WidthRequest = 12d
        };
        // Explicit source is needed because a templated dot's BindingContext is its item, so
        // "DotColor" would otherwise be looked up on the item.
        dot.SetBinding(Shape.FillProperty, new Binding("DotColor", source: PinViewElement));
        return dot;
    });
}
