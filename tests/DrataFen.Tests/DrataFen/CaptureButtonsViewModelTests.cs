/*
 * Builds CaptureButtonsViewModel from hotkey confs and checks how it turns their key codes and
 * modifier masks into WPF keys and labels; the view model built on an empty list serves the
 * conversion tests.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using DrataFen.Hotkey;
using DrataFen.Windows.Pages.SubPage;
using Xunit;

namespace DrataFen.Tests
{
    /// <summary>
    /// Key and ModifierKeys come from WindowsBase, which Mono has; nothing here needs WPF itself.
    /// </summary>
    public class CaptureButtonsViewModelTests
    {
        private readonly CaptureButtonsViewModel empty = new CaptureButtonsViewModel(new ObservableCollection<HotkeyConf>());

        [Fact]
        public void Confs_become_the_models_and_labels_the_views_show()
        {
            // Mask 6 gives Control plus Shift and key code 0x48 gives H, as the asserts below
            // expect, and the label lists them as [CTRL+SHIFT+H].
            var start = new HotkeyConf(HotkeyType.RecordingHotKeyType, 6, 0x48);
            // Mask 9 gives Alt plus Windows, and 0x74 gives F5.
            var fullscreen = new HotkeyConf(HotkeyType.Fullscreen, 9, 0x74);

            var viewModel = new CaptureButtonsViewModel(new ObservableCollection<HotkeyConf> { start, fullscreen });

            Assert.Same(start, viewModel.RecordingHotKeyConf);
            Assert.Equal(Key.H, viewModel.RecordingHotKey.Key);
            Assert.Equal(ModifierKeys.Control | ModifierKeys.Shift, viewModel.RecordingHotKey.Modifiers);
            Assert.Equal("[CTRL+SHIFT+H]", viewModel.RecordingHotKeyString);
            Assert.Same(fullscreen, viewModel.FullScreenConf);
            Assert.Equal(Key.F5, viewModel.FullScreenHotKey.Key);
            Assert.Equal(ModifierKeys.Alt | ModifierKeys.Windows, viewModel.FullScreenHotKey.Modifiers);
            // No conf of the stop-recording type was given, so both its hotkey and its label stay
            // null.
            Assert.Null(viewModel.StopRecordingHotKey);
            Assert.Null(viewModel.StopRecordingHotKeyString);
        }

        [Fact]
        public void Only_a_registered_conf_shows_as_registered()
        {
            // The two confs differ only in Registration, so the Registered flag follows that field
            // alone.
            var registered = new HotkeyConf(HotkeyType.Region, 2, 0x52) { Registration = Registration.Registered };
            var failed = new HotkeyConf(HotkeyType.Region, 2, 0x52) { Registration = Registration.Error };

            Assert.True(empty.ConvertHotKeyConfToHotKey(registered).Registered);
            Assert.False(empty.ConvertHotKeyConfToHotKey(failed).Registered);
        }

        [Theory]
        [InlineData(0x10041u, Key.A)]
        [InlineData(0u, Key.LeftAlt)]
        public void Key_code_counts_its_low_16_bits_and_an_unknown_one_gives_LeftAlt(uint vkc, Key expected)
        {
            Assert.Equal(expected, empty.ConvertVkcToKey(vkc));
        }

        [Theory]
        [InlineData(0x12u, Key.LeftAlt)]
        [InlineData(0xA4u, Key.LeftAlt)]
        [InlineData(0xA5u, Key.RightAlt)]
        public void Alt_key_codes_give_the_Alt_keys(uint vkc, Key expected)
        {
            Assert.Equal(expected, empty.ConvertVkcToKey(vkc));
        }

        [Theory]
        [InlineData(0u, ModifierKeys.None)]
        [InlineData(0x4002u, ModifierKeys.Control)]
        public void Modifier_mask_ignores_unknown_bits_and_an_empty_one_gives_None(uint mods, ModifierKeys expected)
        {
            Assert.Equal(expected, empty.ConvertModsToModifierKeys(mods));
        }
    }
}
