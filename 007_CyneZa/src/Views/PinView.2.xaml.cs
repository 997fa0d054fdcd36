/*
 * Builds the PIN entry view in code: a title label, a horizontal row of dots generated from
 * PinLength through LengthToListConverter, and a 4×3 keypad grid with digit, biometric and delete
 * buttons. Colors, corner radius, spacing and visibility bind to properties of the view itself,
 * and press colors come from application-level resources.
 */
using CyneZa.Converters;
using CyneZa.Behaviors;
using CyneZa.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using MetroLog;
using System;

using Color = Microsoft.Maui.Graphics.Color;
using Rect = Microsoft.Maui.Graphics.Rect;
using CommunityToolkit.Maui.Core.Extensions;
using System.Runtime.CompilerServices;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using System.Collections.Concurrent;

namespace CyneZa.Views;

public partial class PinView : ContentView
{
    private PinView PinViewElement;
    private StackLayout stackLayout;
    private Grid grid;
    private Button button1;

    public PinView()
    {
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        PinViewElement = this;
        if (StyleId == null)
        {
            StyleId = "PinViewElement";
        }

        var lengthToListConverter = new LengthToListConverter();
        Resources.Add("LengthToListConverter", lengthToListConverter);
        Resources.Add("DivideConverter", new DivideConverter());

        var buttonStyle = new Style(typeof(Button));
        buttonStyle.Setters.Add(new Setter
        {
            Property = VisualStateManager.VisualStateGroupsProperty,
            Value = CreateCommonStates(GetAppResource("PinButton"), GetAppResource("PressedPinButton"))
        });
        buttonStyle.Setters.Add(new Setter { Property = Button.FontFamilyProperty, Value = "Montserrat-Bold" });
        buttonStyle.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = 16d });
        buttonStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Fill });
        buttonStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Fill });
        Resources.Add("buttonStyle", buttonStyle);

        var utilButtonStyle = new Style(typeof(Button)) { BasedOn = buttonStyle };
        utilButtonStyle.Setters.Add(new Setter
        {
            Property = VisualStateManager.VisualStateGroupsProperty,
            Value = CreateCommonStates(Colors.Transparent, GetAppResource("PressedPinButton"))
        });
        Resources.Add("utilButtonStyle", utilButtonStyle);

        var rootGrid = new Grid { RowSpacing = 8 };
        rootGrid.RowDefinitions.Add(new RowDefinition(new GridLength(0.15, GridUnitType.Star)));
        rootGrid.RowDefinitions.Add(new RowDefinition(new GridLength(0.06, GridUnitType.Star)));
        rootGrid.RowDefinitions.Add(new RowDefinition(GridLength.Star));

        var titleLabel = new Label { HorizontalOptions = LayoutOptions.Fill };
        titleLabel.SetValue(VisualElement.StyleProperty, GetAppResource("TitleLabel"));
        titleLabel.SetBinding(Label.TextProperty, new Binding("LabelText", source: PinViewElement));
        var autoFitBehavior = new AutoFitFontSizeBehavior();
        autoFitBehavior.SetValue(AutoFitFontSizeBehavior.MaxFontSizeProperty, 32d);
        autoFitBehavior.SetValue(AutoFitFontSizeBehavior.MinFontSizeProperty, 18d);
        titleLabel.Behaviors.Add(autoFitBehavior);
        rootGrid.Children.Add(titleLabel);

        stackLayout = new StackLayout { StyleId = "stackLayout" };
        Grid.SetRow(stackLayout, 1);
        stackLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("PinLength", converter: lengthToListConverter, source: PinViewElement));
        stackLayout.HorizontalOptions = LayoutOptions.Center;
        stackLayout.Orientation = StackOrientation.Horizontal;
        stackLayout.SetBinding(StackBase.SpacingProperty, new Binding("DotSpacing", source: PinViewElement));
        BindableLayout.SetItemTemplate(stackLayout, new DataTemplate(LoadDotTemplate));
        rootGrid.Children.Add(stackLayout);

        grid = new Grid { StyleId = "grid" };
        Grid.SetRow(grid, 2);
        grid.Margin = new Thickness(0, 13, 0, 0);
        grid.ColumnSpacing = 10;
        grid.Loaded += grid_Loaded;
        grid.RowSpacing = 10;
        for (int column = 0; column < 3; column++)
        {
            grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        }
        for (int row = 0; row < 4; row++)
        {
            grid.RowDefinitions.Add(new RowDefinition(GridLength.Star));
        }

        button1 = CreatePinButton("1", 0, 0, Button1_Clicked, buttonStyle);
        button1.StyleId = "button1";
        grid.Children.Add(button1);
        grid.Children.Add(CreatePinButton("2", 0, 1, Button2_Clicked, buttonStyle));
        grid.Children.Add(CreatePinButton("3", 0, 2, Button3_Clicked, buttonStyle));
        grid.Children.Add(CreatePinButton("4", 1, 0, Button4_Clicked, buttonStyle));
        grid.Children.Add(CreatePinButton("5", 1, 1, Button5_Clicked, buttonStyle));
        grid.Children.Add(CreatePinButton("6", 1, 2, Button6_Clicked, buttonStyle));
        grid.Children.Add(CreatePinButton("7", 2, 0, Button7_Clicked, buttonStyle));
        grid.Children.Add(CreatePinButton("8", 2, 1, Button8_Clicked, buttonStyle));
        grid.Children.Add(CreatePinButton("9", 2, 2, Button9_Clicked, buttonStyle));
        grid.Children.Add(CreatePinButton("0", 3, 1, Button0_Clicked, buttonStyle));

        var fingerprintButton = new Button();
        Grid.SetRow(fingerprintButton, 3);
        fingerprintButton.BackgroundColor = Colors.Transparent;
        fingerprintButton.Clicked += Fingerprint_Clicked;
        fingerprintButton.SetBinding(Button.CornerRadiusProperty, new Binding("ButtonCornerRadius", source: PinViewElement));
        fingerprintButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasBiometricButton", source: PinViewElement));
        fingerprintButton.Style = utilButtonStyle;
        fingerprintButton.SetBinding(Button.TextColorProperty, new Binding("ButtonTextColor", source: PinViewElement));
        fingerprintButton.ImageSource = new FontImageSource
        {
            FontFamily = "MaterialDesignIcons",
            Glyph = "\uF237",
            Color = Colors.White
        };
        grid.Children.Add(fingerprintButton);

        var deleteButton = new Button();
        Grid.SetRow(deleteButton, 3);
        Grid.SetColumn(deleteButton, 2);
        deleteButton.Padding = new Thickness(0);
        deleteButton.BackgroundColor = Colors.Transparent;
        deleteButton.Clicked += Delete_Clicked;
        deleteButton.SetBinding(Button.CornerRadiusProperty, new Binding("ButtonCornerRadius", source: PinViewElement));
        deleteButton.ImageSource = new FontImageSource
        {
            FontFamily = "MaterialDesignIcons",
            Glyph = "\uF141",
            Color = Colors.White
        };
        grid.Children.Add(deleteButton);

        rootGrid.Children.Add(grid);
        Content = rootGrid;
    }

    /// <summary>
    /// Row and column are zero-based grid cells, so "0" at (3, 1) sits in the middle of the bottom
    /// row. Every binding uses PinViewElement as source, so it must be set before this is called.
    /// </summary>
    private Button CreatePinButton(string text, int row, int column, EventHandler clicked, Style style)
    {
        var button = new Button();
        Grid.SetRow(button, row);
        Grid.SetColumn(button, column);
        button.SetBinding(VisualElement.BackgroundColorProperty, new Binding("ButtonColor", source: PinViewElement));
        button.Clicked += clicked;
        button.SetBinding(Button.CornerRadiusProperty, new Binding("ButtonCornerRadius", source: PinViewElement));
        button.Style = style;
        button.Text = text;
        button.SetBinding(Button.TextColorProperty, new Binding("ButtonTextColor", source: PinViewElement));
        return button;
    }

    /// <summary>
    /// Both states share one "CommonStates" group, so pressing swaps the background and releasing
    /// restores it.
    /// </summary>
    private static VisualStateGroupList CreateCommonStates(object normalBackground, object pressedBackground)
    {
        var normal = new VisualState { Name = "Normal" };
        normal.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = normalBackground });

        var pressed = new VisualState { Name = "Pressed" };
        pressed.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = pressedBackground });

        var commonStates = new VisualStateGroup { Name = "CommonStates" };
        commonStates.States.Add(normal);
        commonStates.States.Add(pressed);

        return new VisualStateGroupList { commonStates };
    }

    private static object GetAppResource(string key)
    {
        // Reads only application-level resources; the key must exist there, or the indexer throws.
        return Application.Current.Resources[key];
    }
}
