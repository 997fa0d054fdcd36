using CyneZa.Extensions;
using CyneZa.Resources;
using CyneZa.Utils;
using CyneZa.ViewModels;
using CyneZa.ViewModels.PinViewModels;
#if IOS
using Foundation;
using Microsoft.Maui.Platform;
using UIKit;
#endif

namespace CyneZa.Pages.PinPages
{
    public partial class LoginPage : ContentPage
    {
        private bool _isToolbarCustomized = false;

        public LoginPage(LoginViewModel loginViewModel)
        {
            BindingContext = loginViewModel;

            InitializeComponent();

            this.Appearing += LoginPage_Appearing;
            this.PropertyChanged += LoginPage_PropertyChanged; 
        }

        void LoginPage_Appearing(object sender, EventArgs e)
        {
        }

        private void LoginPage_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
#if IOS
            if (!_isToolbarCustomized && ToolbarItems.Count > 0)
            {
                if (this.Handler is IPlatformViewHandler viewHandler)
                {
                    if (viewHandler.ViewController.NavigationController != null)
                    {
                        // Obtains the UINavigationBar object 
                        var navBar = viewHandler.ViewController.NavigationController.NavigationBar;

                        var navBarAppearance = navBar.StandardAppearance;

                        var attributes = new UIStringAttributes();
                        attributes.Font = UIFont.FromName("Montserrat-Bold", 16);

                        var dictionary = new NSDictionary<NSString, NSObject>(new NSString[] { attributes.Dictionary.Keys[0] as NSString }, attributes.Dictionary.Values);

                        var buttonAppearance = new UIBarButtonItemAppearance(UIBarButtonItemStyle.Plain);
                        buttonAppearance.Normal.TitleTextAttributes = dictionary;
                        buttonAppearance.Highlighted.TitleTextAttributes = dictionary;

                        navBarAppearance.ButtonAppearance = buttonAppearance;

                        navBar.StandardAppearance = navBarAppearance;
                        navBar.CompactAppearance = navBarAppearance;
                        navBar.ScrollEdgeAppearance = navBarAppearance;
                    }

                    _isToolbarCustomized = true;
                }
            }
#endif
        }

        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        public static bool IsCurrentPage()
        {
            if (AppWindow.TryGet(out var window, nameof(IsCurrentPage)) &&
                window.Page?.Navigation is { } nav)
            {
                var top = nav.NavigationStack.Count > 0 ?nav.NavigationStack[^1] : null;
                var modal = nav.ModalStack.Count > 0 ? nav.ModalStack[^1] : null;

                return top is LoginPage || modal is LoginPage;
            }
            return false;
        }
    }
}
