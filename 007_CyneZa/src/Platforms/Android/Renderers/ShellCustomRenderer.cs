/*
 * Provides an Android Shell renderer whose only override supplies a custom bottom tab bar
 * appearance tracker. When Shell applies appearance, the tracker runs the base styling first. It
 * then gives every tab title a montserrat_regular.ttf typeface span, gives each tab view a
 * tab_background drawable, and attaches a long-click handler to every tab. The bar background
 * colour is set directly on the native view.
 */
using Android.Content;
using Google.Android.Material.BottomNavigation;
using CyneZa.Controls;
using CyneZa.Platforms.Android.Utils;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Compatibility;
using Microsoft.Maui.Controls.Handlers.Compatibility;
using Microsoft.Maui.Controls.Platform;
using Microsoft.Maui.Controls.Platform.Compatibility;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using Microsoft.Maui.Platform;

namespace CyneZa.Platforms.Android.Renderers
{
    public class ShellCustomRenderer : ShellRenderer
    {
        public ShellCustomRenderer(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// Returning the nested tracker here is what routes tab bar styling for this ShellItem
        /// through the overrides below.
        /// </summary>
        protected override IShellBottomNavViewAppearanceTracker CreateBottomNavViewAppearanceTracker(ShellItem shellItem)
        {
            return new TabBarCustomAppearance(this, shellItem);
        }

        public class TabBarCustomAppearance: ShellBottomNavViewAppearanceTracker
        {
            public TabBarCustomAppearance(IShellContext shellContext, ShellItem shellItem) : base(shellContext, shellItem)
            {

            }

            protected override void SetBackgroundColor(BottomNavigationView bottomView, Microsoft.Maui.Graphics.Color color)
            {
                // Converts the MAUI colour to an Android colour and applies it straight to the bar
                // view.
                bottomView.SetBackgroundColor(color.ToAndroid());
            }

            public override void SetAppearance(BottomNavigationView bottomView, IShellAppearanceElement appearance)
            {
                // The base styling runs first, so the font, background and handler changes below
                // are applied on top of it.
                base.SetAppearance(bottomView, appearance);

                var menuView = bottomView.Menu;
                for (int i = 0; i < bottomView.Menu.Size(); i++)
                {
                    var item = menuView.GetItem(i);
                    var s = item.TitleFormatted;
                    // A new span is created for each item using MainActivity.Instance as its
                    // context. It covers the whole title, from 0 to Length, with inclusive bounds.
                    var typefaceSpan = new CustomTypefaceSpan("montserrat_regular.ttf", MainActivity.Instance);
                    var spannableTitle = new global::Android.Text.SpannableString(s);
                    spannableTitle.SetSpan(typefaceSpan, 0, spannableTitle.Length(), global::Android.Text.SpanTypes.InclusiveInclusive);
                    item.SetTitle(spannableTitle);
                    // The bottom view's first child is cast to a ViewGroup whose children are
                    // treated as the tab views. This inner loop restyles every one of them on each
                    // pass of the outer loop, so with three items each tab receives a background
                    // three times.
                    var view = (global::Android.Views.ViewGroup)bottomView.GetChildAt(0);
                    var count = view.ChildCount;
                    for (int j = 0; j < count; j++)
                    {
                        var child = (global::Android.Views.ViewGroup)view.GetChildAt(j);

                        var drawable = bottomView.Context.GetDrawable(Resource.Drawable.tab_background);
                        child.SetBackground(drawable);
                    }

                    var menuItemView = bottomView.FindViewById(item.ItemId);

                    // The subscribed handler is empty, so a long press runs no further code here.
                    menuItemView.LongClick += MenuView_LongClick;
                }
            }

            void MenuView_LongClick(object sender, global::Android.Views.View.LongClickEventArgs e)
            {
            }
        }
    }
}
