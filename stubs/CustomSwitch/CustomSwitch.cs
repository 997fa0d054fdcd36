// Stand-in for the CustomSwitch package (not served here): a bordered on/off switch. A tap flips
// IsToggled (two-way bound), and every change of IsToggled raises SwitchPanUpdate, as the knob's
// slide does on a phone, so the page can repaint it. No knob is drawn here.
using System;
using CustomSwitch.Events;
using Microsoft.Maui.Controls;

namespace CustomSwitch.Events
{
    public class SwitchPanUpdatedEventArgs : EventArgs
    {
    }
}

namespace CustomSwitch
{
    public class CustomSwitch : Border
    {
        public static readonly BindableProperty IsToggledProperty =
            BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(CustomSwitch), false, BindingMode.TwoWay,
                propertyChanged: (bindable, _, _) => ((CustomSwitch)bindable).SwitchPanUpdate?.Invoke(bindable, new SwitchPanUpdatedEventArgs()));

        public CustomSwitch()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (_, _) => IsToggled = !IsToggled;
            GestureRecognizers.Add(tap);
        }

        public event EventHandler<SwitchPanUpdatedEventArgs> SwitchPanUpdate;

        public bool IsToggled
        {
            get => (bool)GetValue(IsToggledProperty);
            set => SetValue(IsToggledProperty, value);
        }
    }
}
