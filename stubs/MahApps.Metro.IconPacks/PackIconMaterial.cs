// Stand-in for MahApps.Metro.IconPacks' PackIconMaterial (not served here): only the Kind values the program uses.
using System.Windows;
using System.Windows.Media;

namespace MahApps.Metro.IconPacks
{
    public enum PackIconMaterialKind
    {
        TooltipEdit,
        TooltipRemove
    }

    public class PackIconMaterial : PackIconControl
    {
        public static readonly DependencyProperty KindProperty =
            DependencyProperty.Register(nameof(Kind), typeof(PackIconMaterialKind), typeof(PackIconMaterial),
                new PropertyMetadata(PackIconMaterialKind.TooltipEdit, (d, e) => ((PackIconMaterial)d).Update()));

        public PackIconMaterial()
        {
            Update();
        }

        public PackIconMaterialKind Kind
        {
            get => (PackIconMaterialKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        private void Update()
        {
            Data = Geometry.Parse(Kind == PackIconMaterialKind.TooltipEdit
                ? Bubble + "M7,13 V11.5 L14,4.5 L15.5,6 L8.5,13 Z"
                : Bubble + "M7,9 H17 V11 H7 Z");
        }
    }
}
