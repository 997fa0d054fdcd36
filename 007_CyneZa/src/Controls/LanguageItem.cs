using System.Windows.Input;

namespace CyneZa.Controls;

/// <summary>
/// One row of the language list: the language name, marked when it is the current language.
/// A tap runs Command with CommandParameter.
/// </summary>
public class LanguageItem : ContentView
{
    public static readonly BindableProperty NameProperty =
        BindableProperty.Create(nameof(Name), typeof(string), typeof(LanguageItem), null,
            propertyChanged: (b, _, n) => ((LanguageItem)b)._button.Text = (string)n);

    public static readonly BindableProperty IsSelectedProperty =
        BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(LanguageItem), false,
            propertyChanged: (b, _, n) => ((LanguageItem)b)._mark.IsVisible = (bool)n);

    public static readonly BindableProperty CommandProperty =
        BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(LanguageItem));

    public static readonly BindableProperty CommandParameterProperty =
        BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(LanguageItem));

    readonly Button _button;
    readonly Label _mark;

    public LanguageItem()
    {
        _button = new Button { BackgroundColor = Colors.Transparent, TextColor = Colors.White, HorizontalOptions = LayoutOptions.Fill };
        _button.Clicked += (_, _) =>
        {
            if (Command?.CanExecute(CommandParameter) ?? false)
                Command.Execute(CommandParameter);
        };
        _mark = new Label { Text = "✓", TextColor = Colors.White, VerticalOptions = LayoutOptions.Center, IsVisible = false };

        Content = new Grid
        {
            Padding = new Thickness(24, 8),
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) },
            Children = { _button, _mark }
        };
        Grid.SetColumn(_mark, 1);
    }

    public string Name
    {
        get => (string)GetValue(NameProperty);
        set => SetValue(NameProperty, value);
    }

    public bool IsSelected
    {
        get => (bool)GetValue(IsSelectedProperty);
        set => SetValue(IsSelectedProperty, value);
    }

    public ICommand Command
    {
        get => (ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public object CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }
}
