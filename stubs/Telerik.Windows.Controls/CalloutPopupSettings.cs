// Stand-in for Telerik's CalloutPopupSettings and CalloutAnimation (Telerik UI for WPF is not served here):
// how CalloutPopupService places, animates and closes a callout.
using System.Windows.Controls.Primitives;

namespace Telerik.Windows.Controls
{
    public enum CalloutAnimation
    {
        Reveal,
        ScaleFromCenter,
        FadeMoveAndScale
    }

    public class CalloutPopupSettings
    {
        public PlacementMode Placement { get; set; } = PlacementMode.Bottom;

        /// <summary>Seconds.</summary>
        public double ShowAnimationDuration { get; set; } = 0.2;

        /// <summary>Seconds.</summary>
        public double CloseAnimationDuration { get; set; } = 0.2;

        public CalloutAnimation ShowAnimationType { get; set; }

        public CalloutAnimation CloseAnimationType { get; set; }

        /// <summary>Closes the callout on a click outside it.</summary>
        public bool AutoClose { get; set; } = true;

        /// <summary>Keeps the callout beside its placement target when the target's window moves.</summary>
        public bool MoveWithPlacementTargetParentWindow { get; set; }

        /// <summary>Centres the callout horizontally on its placement target (Top/Bottom placement).</summary>
        public bool AutoCenter { get; set; }
    }
}
