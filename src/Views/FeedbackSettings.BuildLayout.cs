/*
 * Builds, in code, a scrolling settings page with four sections: audio, vibration, shake and
 * speech feedback. Every control is bound by a string property name, so each binding resolves at
 * runtime against the page's inherited BindingContext rather than against a typed object. Each
 * section starts with a switch row for its master flag, and the following options layout has its
 * IsEnabled bound to that same flag. In the audio and vibration sections, the first picker chooses
 * a setting object and the second picker edits that object's DefaultValue.
 */
using LanvaTix.ViewModels;
using Xamarin.Forms;

namespace LanvaTix.Views
{
    public partial class FeedbackSettings : ContentPage
    {
        public FeedbackSettings()
        {
            // The tree is built once and carries no data itself; bindings fill in whenever a
            // BindingContext reaches the page, whether before or after this line runs.
            Content = BuildLayout();
        }

        private View BuildLayout()
        {
            // All sections stack vertically in this one column, in the order they are added below.
            var root = new StackLayout { Padding = new Thickness(10) };

            // Sound
            root.Children.Add(CreateSwitchRow("Audio", nameof(ViewModelFeedbackSettings.AudioIsEnabled)));

            var audioOptions = new StackLayout();
            // IsEnabledProperty is the VisualElement property inherited by the page, so it applies
            // equally to this StackLayout and to the pickers.
            audioOptions.SetBinding(IsEnabledProperty, nameof(ViewModelFeedbackSettings.AudioIsEnabled));

            var audioSettingPicker = new Picker { Title = "Event" };
            audioSettingPicker.SetBinding(Picker.ItemsSourceProperty, nameof(ViewModelFeedbackSettings.Settings), BindingMode.TwoWay);
            // The selected setting object lands in SelectedSetting, and the sound picker below
            // reads and writes through that object.
            audioSettingPicker.SetBinding(Picker.SelectedItemProperty, nameof(ViewModelFeedbackSettings.SelectedSetting), BindingMode.TwoWay);
            audioOptions.Children.Add(audioSettingPicker);

            var audioFilePicker = new Picker { Title = "Sound" };
            audioFilePicker.SetBinding(IsEnabledProperty, nameof(ViewModelFeedbackSettings.AudioIsEnabled));
            audioFilePicker.SetBinding(Picker.ItemsSourceProperty, nameof(ViewModelFeedbackSettings.AudioFilenames));
            // This dotted path is a plain string and is not updated by renames the way nameof is.
            // When SelectedSetting changes, the path re-resolves and shows that object's
            // DefaultValue. Choosing a sound writes into the currently selected setting, so
            // picking event A and then a file changes only A.
            audioFilePicker.SetBinding(Picker.SelectedItemProperty, "SelectedSetting.DefaultValue", BindingMode.TwoWay);
            audioOptions.Children.Add(audioFilePicker);

            root.Children.Add(audioOptions);

            // Vibration
            root.Children.Add(CreateSwitchRow("Vibration", nameof(ViewModelFeedbackSettings.VibrationIsEnabled)));

            var vibrationOptions = new StackLayout();
            vibrationOptions.SetBinding(IsEnabledProperty, nameof(ViewModelFeedbackSettings.VibrationIsEnabled));

            var vibSettingPicker = new Picker { Title = "Event" };
            vibSettingPicker.SetBinding(Picker.ItemsSourceProperty, nameof(ViewModelFeedbackSettings.VibSettings), BindingMode.TwoWay);
            vibSettingPicker.SetBinding(Picker.SelectedItemProperty, nameof(ViewModelFeedbackSettings.SelectedVibSetting), BindingMode.TwoWay);
            vibrationOptions.Children.Add(vibSettingPicker);

            var vibPatternPicker = new Picker { Title = "Pattern" };
            vibPatternPicker.SetBinding(IsEnabledProperty, nameof(ViewModelFeedbackSettings.VibrationIsEnabled));
            vibPatternPicker.SetBinding(Picker.ItemsSourceProperty, nameof(ViewModelFeedbackSettings.VibPatterns));
            // Works the same way as the audio pair, but against SelectedVibSetting. A pattern
            // choice is stored on whichever vibration setting the event picker currently holds.
            vibPatternPicker.SetBinding(Picker.SelectedItemProperty, "SelectedVibSetting.DefaultValue", BindingMode.TwoWay);
            vibrationOptions.Children.Add(vibPatternPicker);

            root.Children.Add(vibrationOptions);

            // Shake
            root.Children.Add(CreateSwitchRow("Shake", nameof(ViewModelFeedbackSettings.ShakeIsEnabled)));

            var shakeOptions = new StackLayout();
            shakeOptions.SetBinding(IsEnabledProperty, nameof(ViewModelFeedbackSettings.ShakeIsEnabled));
            // The five shake toggles bind to independent flags, and each stays in its own state
            // while the master shake flag is off.
            shakeOptions.Children.Add(CreateSwitchRow("SKU", nameof(ViewModelFeedbackSettings.ShakeSKUIsEnabled)));
            shakeOptions.Children.Add(CreateSwitchRow("Description", nameof(ViewModelFeedbackSettings.ShakeDescIsEnabled)));
            shakeOptions.Children.Add(CreateSwitchRow("Original quantity", nameof(ViewModelFeedbackSettings.ShakeOriginalQtyIsEnabled)));
            shakeOptions.Children.Add(CreateSwitchRow("Edited quantity", nameof(ViewModelFeedbackSettings.ShakeEditedQtyIsEnabled)));
            shakeOptions.Children.Add(CreateSwitchRow("Variance quantity", nameof(ViewModelFeedbackSettings.ShakeVarianceQtyIsEnabled)));
            root.Children.Add(shakeOptions);

            // Speech
            root.Children.Add(CreateSwitchRow("Speech", nameof(ViewModelFeedbackSettings.SpeechIsEnabled)));

            var speechOptions = new StackLayout();
            speechOptions.SetBinding(IsEnabledProperty, nameof(ViewModelFeedbackSettings.SpeechIsEnabled));
            speechOptions.Children.Add(CreateSwitchRow("SKU", nameof(ViewModelFeedbackSettings.SpeechSKUEnable)));
            speechOptions.Children.Add(CreateSwitchRow("Description", nameof(ViewModelFeedbackSettings.SpeechDescEnable)));
            speechOptions.Children.Add(CreateSwitchRow("Original quantity", nameof(ViewModelFeedbackSettings.SpeechOrgQtyEnable)));
            speechOptions.Children.Add(CreateSwitchRow("Edited quantity", nameof(ViewModelFeedbackSettings.SpeechEditedQtyEnable)));
            speechOptions.Children.Add(CreateSwitchRow("Variance quantity", nameof(ViewModelFeedbackSettings.SpeechVarianceQtyEnable)));

            speechOptions.Children.Add(new Label { Text = "Volume" });
            // Speech volume is limited to the range 0 to 1; the slider cannot show a view-model
            // value outside that range.
            var volumeSlider = new Slider { Maximum = 1, Minimum = 0 };
            volumeSlider.SetBinding(Slider.ValueProperty, nameof(ViewModelFeedbackSettings.SpeechVolume), BindingMode.TwoWay);
            speechOptions.Children.Add(volumeSlider);

            speechOptions.Children.Add(new Label { Text = "Pitch" });
            // Maximum is assigned before Minimum, so the range is never momentarily inverted;
            // pitch runs from 0 to 2.
            var pitchSlider = new Slider { Maximum = 2, Minimum = 0 };
            pitchSlider.SetBinding(Slider.ValueProperty, nameof(ViewModelFeedbackSettings.SpeechPitch), BindingMode.TwoWay);
            speechOptions.Children.Add(pitchSlider);

            var localePicker = new Picker { Title = "Language" };
            localePicker.SetBinding(Picker.ItemsSourceProperty, nameof(ViewModelFeedbackSettings.Locales));
            // SpeechLocale must be an item from Locales for the picker to show a selection.
            localePicker.SetBinding(Picker.SelectedItemProperty, nameof(ViewModelFeedbackSettings.SpeechLocale), BindingMode.TwoWay);
            speechOptions.Children.Add(localePicker);

            root.Children.Add(speechOptions);

            // The scroll view lets the column stay reachable when it is taller than the screen.
            return new ScrollView { Content = root };
        }

        /// <summary>
        /// The row has no BindingContext of its own, so path is resolved against whatever context
        /// the row inherits. The label expands to push the switch to the right edge.
        /// </summary>
        private static View CreateSwitchRow(string text, string path)
        {
            var toggle = new Switch();
            toggle.SetBinding(Switch.IsToggledProperty, path, BindingMode.TwoWay);

            var row = new StackLayout { Orientation = StackOrientation.Horizontal };
            row.Children.Add(new Label { Text = text, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand });
            row.Children.Add(toggle);
            return row;
        }
    }
}
