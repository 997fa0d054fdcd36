/*
 * Ties a titled carousel page to a MAUI view and raises a change notification when that view is
 * replaced, so a bound carousel can redraw the page; the page kind comes from a two-value enum.
 */
using Microsoft.Maui.Controls;
using System.ComponentModel;

namespace CyneZa.Models
{
    public class CarouselPageItem : INotifyPropertyChanged
    {
        private View _content;
        /// <summary>
        /// Title and PageType raise no PropertyChanged, so changing them after binding does not
        /// refresh the UI.
        /// </summary>
        public string Title { get; set; }
        public CarouselPageType PageType { get; set; }

        public View Content
        {
            get
            {
                return _content;
            }
            set
            {
                // The inequality check skips the event when the same view is assigned again.
                if (_content != value)
                {
                    _content = value;
                    OnPropertyChanged(nameof(Content));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public enum CarouselPageType
    {
        Workstations,
        Credentials,
    }
}
