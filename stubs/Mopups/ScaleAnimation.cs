// Stand-in for the Mopups package (not served here): the popup animation the app's XAML sets.
// Nothing is animated here; the values are only kept.
using Microsoft.Maui;
using Mopups.Enums;
using Mopups.Interfaces;

namespace Mopups.Interfaces
{
    public interface IPopupAnimation
    {
    }
}

namespace Mopups.Enums
{
    public enum MoveAnimationOptions
    {
        Center
    }
}

namespace Mopups.Animations
{
    public class ScaleAnimation : IPopupAnimation
    {
        public uint DurationIn { get; set; }
        public uint DurationOut { get; set; }
        public Easing EasingIn { get; set; }
        public Easing EasingOut { get; set; }
        public bool HasBackgroundAnimation { get; set; }
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; }
        public double ScaleOut { get; set; }
    }
}
