// Stand-in for MahApps.Metro.IconPacks' PackIconFontAwesome (not served here): only the Kind values the program uses.
using System.Windows;
using System.Windows.Media;

namespace MahApps.Metro.IconPacks
{
    public enum PackIconFontAwesomeKind
    {
        VolumeUpSolid,
        VolumeMuteSolid,
        MicrophoneSolid,
        MicrophoneSlashSolid
    }

    public class PackIconFontAwesome : PackIconControl
    {
        public static readonly DependencyProperty KindProperty =
            DependencyProperty.Register(nameof(Kind), typeof(PackIconFontAwesomeKind), typeof(PackIconFontAwesome),
                new PropertyMetadata(PackIconFontAwesomeKind.VolumeUpSolid, (d, e) => ((PackIconFontAwesome)d).Update()));

        public PackIconFontAwesome()
        {
            Update();
        }

        public PackIconFontAwesomeKind Kind
        {
            get => (PackIconFontAwesomeKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        private void Update()
        {
            switch (Kind)
            {
                case PackIconFontAwesomeKind.VolumeUpSolid:
                    Data = Geometry.Parse(Speaker + "M15,7.5 A5,5 0 0 1 15,16.5 V14.5 A3,3 0 0 0 15,9.5 Z M17,4.5 A8,8 0 0 1 17,19.5 V17.5 A6,6 0 0 0 17,6.5 Z");
                    break;
                case PackIconFontAwesomeKind.VolumeMuteSolid:
                    Data = Geometry.Parse(Speaker + "M15,9 L16,8 L22,14 L21,15 Z M15,15 L21,9 L22,10 L16,16 Z");
                    break;
                case PackIconFontAwesomeKind.MicrophoneSolid:
                    Data = Geometry.Parse(Microphone);
                    break;
                default:
                    Data = Geometry.Parse(Microphone + "M3,4 L4,3 L21,20 L20,21 Z");
                    break;
            }
        }
    }
}
