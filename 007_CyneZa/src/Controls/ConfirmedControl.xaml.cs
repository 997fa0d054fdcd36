/*
 * Provides a XAML-defined view whose confirm and cancel commands are bindable properties that a
 * host page supplies. Its press and release handlers darken a button's background while it is held
 * and clear it when released.
 */
using System;
using System.Windows.Input;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using CyneZa.Behaviors;
using CyneZa.ViewModels.Controls;

using Microsoft.Maui.Controls.Xaml;
using CyneZa.Localization;

namespace CyneZa.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmedControl : ContentView
    {
        /// <summary>
        /// Created without a default value, so ConfirmCommand stays null until a binding or setter
        /// supplies one.
        /// </summary>
        public static readonly BindableProperty ConfirmCommandProperty =
    BindableProperty.Create(nameof(ConfirmCommand), typeof(ICommand), typeof(ConfirmedControl));

        public ICommand ConfirmCommand
        {
            get { return (ICommand)GetValue(ConfirmCommandProperty); }
            set { SetValue(ConfirmCommandProperty, value); }
        }

        public static readonly BindableProperty CancelCommandProperty =
           BindableProperty.Create(nameof(CancelCommand), typeof(ICommand), typeof(ConfirmedControl));

        public ICommand CancelCommand
        {
            get { return (ICommand)GetValue(CancelCommandProperty); }
            set { SetValue(CancelCommandProperty, value); }
        }

        public ConfirmedControl()
        {
            InitializeComponent();
        }

        private void Button_Pressed(object sender, EventArgs e)
        {
            // The as cast lets this handler be attached to a sender that is not a Button without
            // throwing; such a sender is left unchanged.
            var button = sender as Button;
            if (button != null)
                button.Background = new SolidColorBrush(Color.FromArgb("#33000000"));
        }


        /// <summary>
        /// Release sets a transparent background every time; the brush the button had before it was
        /// pressed is not saved or restored.
        /// </summary>
        private void Button_Released(object sender, EventArgs e)
        {
            var button = sender as Button;
            if (button != null)
                button.Background = new SolidColorBrush(Colors.Transparent);
        }
    }
}
