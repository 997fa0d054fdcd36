using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CyneZa.ViewModels
{
    /// <summary>
    /// Base of the app's view models (and of the list models that raise property changes).
    /// NavigationService and PopUpsManager call the navigation hooks on the BindingContext of the
    /// page they show or close.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores the value and raises PropertyChanged; returns false when the value is unchanged.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;

            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Before the page is shown, with the navigation parameter.</summary>
        public virtual Task OnNavigatingTo(object parameter) => Task.CompletedTask;

        /// <summary>After the page is shown.</summary>
        public virtual Task OnNavigatedTo() => Task.CompletedTask;

        /// <summary>When another page is pushed over this one (isForward) or this one is left.</summary>
        public virtual Task OnNavigatedFrom(bool isForward) => Task.CompletedTask;

        /// <summary>When the page becomes the top page again after the page above it was popped.</summary>
        public virtual Task OnReturnedTo() => Task.CompletedTask;

        /// <summary>When the page is removed from the navigation stack.</summary>
        public virtual Task OnClosing() => Task.CompletedTask;
    }
}
