/*
 * Shows or hides a toolbar item by adding it to or removing it from its parent page's ToolbarItems
 * whenever the bindable IsVisible value changes, queuing each list change on the application
 * dispatcher.
 */
namespace CyneZa.Controls;

public class BindableToolbarItem : ToolbarItem
{
    public static readonly BindableProperty IsVisibleProperty =
        BindableProperty.Create(nameof(IsVisible), typeof(bool?), typeof(BindableToolbarItem), null, BindingMode.OneWay, propertyChanged: OnIsVisibleChanged);

    public bool? IsVisible
    {
        get => (bool?)GetValue(IsVisibleProperty);
        set => SetValue(IsVisibleProperty, value);
    }

    private static void OnIsVisibleChanged(BindableObject bindable, object oldvalue, object newvalue)
    {
        if (bindable is not BindableToolbarItem item) return;
        // An item not yet attached to a page is ignored, so a value set earlier only acts on a
        // later change.
        if (item.Parent is null) return;
        IList<ToolbarItem> toolbarItems = ((ContentPage)item.Parent).ToolbarItems;

        // The Contains checks keep the item from being added twice or removed when absent.
        if ((bool)newvalue == true && !toolbarItems.Contains(item))
            Application.Current.Dispatcher.Dispatch(() => toolbarItems.Add(item));
        else if ((bool)newvalue == false && toolbarItems.Contains(item))
            Application.Current.Dispatcher.Dispatch(() => toolbarItems.Remove(item));
    }
}
