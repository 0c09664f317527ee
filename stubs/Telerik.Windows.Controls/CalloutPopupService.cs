// Stand-in for Telerik's CalloutPopupService (Telerik UI for WPF is not served here): shows a RadCallout in a
// Popup at its placement target, animates it in and out, and raises PopupOpened/PopupClosed as bubbling routed
// events from the placement target, so handlers added on the target's window receive them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Telerik.Windows.Controls
{
    public static class CalloutPopupService
    {
        public static readonly RoutedEvent PopupOpenedEvent =
            EventManager.RegisterRoutedEvent("PopupOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CalloutPopupService));

        public static readonly RoutedEvent PopupClosedEvent =
            EventManager.RegisterRoutedEvent("PopupClosed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CalloutPopupService));

        private static readonly Dictionary<Popup, CalloutPopupSettings> open = new Dictionary<Popup, CalloutPopupSettings>();

        public static void AddPopupOpenedHandler(DependencyObject target, RoutedEventHandler handler) => (target as UIElement)?.AddHandler(PopupOpenedEvent, handler);

        public static void RemovePopupOpenedHandler(DependencyObject target, RoutedEventHandler handler) => (target as UIElement)?.RemoveHandler(PopupOpenedEvent, handler);

        public static void AddPopupClosedHandler(DependencyObject target, RoutedEventHandler handler) => (target as UIElement)?.AddHandler(PopupClosedEvent, handler);

        public static void RemovePopupClosedHandler(DependencyObject target, RoutedEventHandler handler) => (target as UIElement)?.RemoveHandler(PopupClosedEvent, handler);

        /// <summary>Opens the callout in a popup placed at the target as the settings say.</summary>
        public static void Show(RadCallout callout, FrameworkElement placementTarget, CalloutPopupSettings settings)
        {
            var popup = new Popup
            {
                Child = callout,
                PlacementTarget = placementTarget,
                Placement = settings.Placement,
                StaysOpen = !settings.AutoClose,
                AllowsTransparency = true
            };
            Window window = Window.GetWindow(placementTarget);
            EventHandler follow = (s, e) =>
            {
                // Nudging the offset makes the popup recompute its position next to the target.
                popup.HorizontalOffset += 1;
                popup.HorizontalOffset -= 1;
            };
            popup.Opened += (s, e) =>
            {
                if (settings.AutoCenter && (settings.Placement == PlacementMode.Bottom || settings.Placement == PlacementMode.Top))
                {
                    popup.HorizontalOffset = (placementTarget.ActualWidth - callout.ActualWidth) / 2;
                }
                Animate(callout, settings.ShowAnimationType, settings.ShowAnimationDuration, true, null);
                placementTarget.RaiseEvent(new RoutedEventArgs(PopupOpenedEvent, callout));
            };
            popup.Closed += (s, e) =>
            {
                open.Remove(popup);
                popup.Child = null;
                if (window != null)
                {
                    window.LocationChanged -= follow;
                }
                placementTarget.RaiseEvent(new RoutedEventArgs(PopupClosedEvent, callout));
            };
            if (settings.MoveWithPlacementTargetParentWindow && window != null)
            {
                window.LocationChanged += follow;
            }
            open[popup] = settings;
            popup.IsOpen = true;
        }

        /// <summary>Closes every open callout, each after its close animation.</summary>
        public static void CloseAll()
        {
            foreach (var entry in open.ToList())
            {
                Popup popup = entry.Key;
                Animate((FrameworkElement)popup.Child, entry.Value.CloseAnimationType, entry.Value.CloseAnimationDuration, false,
                    () => popup.IsOpen = false);
            }
        }

        private static void Animate(FrameworkElement element, CalloutAnimation type, double seconds, bool show, Action completed)
        {
            if (element == null || seconds <= 0)
            {
                completed?.Invoke();
                return;
            }
            var scale = new ScaleTransform(1, 1);
            var move = new TranslateTransform();
            element.RenderTransform = new TransformGroup { Children = { scale, move } };
            element.RenderTransformOrigin = type == CalloutAnimation.Reveal ? new Point(0.5, 0) : new Point(0.5, 0.5);

            var duration = new Duration(TimeSpan.FromSeconds(seconds));
            DoubleAnimation Run(double hidden, double shown) =>
                show ? new DoubleAnimation(hidden, shown, duration) : new DoubleAnimation(shown, hidden, duration);

            DoubleAnimation last;
            switch (type)
            {
                case CalloutAnimation.Reveal:
                    last = Run(0, 1);
                    break;
                case CalloutAnimation.ScaleFromCenter:
                    last = Run(0, 1);
                    scale.BeginAnimation(ScaleTransform.ScaleXProperty, Run(0, 1));
                    break;
                default:
                    last = Run(0.8, 1);
                    scale.BeginAnimation(ScaleTransform.ScaleXProperty, Run(0.8, 1));
                    move.BeginAnimation(TranslateTransform.YProperty, Run(-10, 0));
                    element.BeginAnimation(UIElement.OpacityProperty, Run(0, 1));
                    break;
            }
            if (completed != null)
            {
                last.Completed += (s, e) => completed();
            }
            scale.BeginAnimation(ScaleTransform.ScaleYProperty, last);
        }
    }
}
