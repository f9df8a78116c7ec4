/*
 * Builds the feedback settings page in code as frames of switches, pickers, sliders and buttons,
 * each bound by property path to the page's binding context.
 */
using Xamarin.Forms;

namespace LanvaTix.Views {
    public partial class FeedbackSettings : ContentPage {
        private void InitializeComponent() {
            var root = new StackLayout {
                BackgroundColor = Color.LightBlue,
                Spacing = -5d
            };

            // Audio feedback
            var audioFrame = new Frame {
                CornerRadius = 6f,
                Margin = new Thickness(1, 1, 1, 0),
                Padding = new Thickness(6, 3, 0, 0),
                BackgroundColor = Color.Blue,
                BorderColor = Color.DarkBlue,
                HasShadow = true
            };
            var audioStack = new StackLayout { Spacing = -5d };
            var audioHeader = new StackLayout { Orientation = StackOrientation.Horizontal };
            audioHeader.Children.Add(new Label {
                Text = "Audio Feedback Enabled",
                FontSize = 18,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start
            });
            var audioSwitch = new Switch();
            audioSwitch.SetBinding(Switch.IsToggledProperty, new Binding("AudioIsEnabled", BindingMode.TwoWay));
            audioSwitch.ThumbColor = Color.SpringGreen;
            audioSwitch.OnColor = Color.SkyBlue;
            audioHeader.Children.Add(audioSwitch);
            audioStack.Children.Add(audioHeader);

            var audioEventPicker = new Picker {
                Title = "Select an Event",
                TitleColor = Color.AliceBlue,
                TextColor = Color.AliceBlue
            };
            audioEventPicker.SetBinding(VisualElement.IsVisibleProperty, new Binding("AudioIsEnabled"));
            audioEventPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("Settings"));
            audioEventPicker.ItemDisplayBinding = new Binding("Name");
            audioEventPicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedSetting"));
            audioEventPicker.FontSize = 12;
            audioStack.Children.Add(audioEventPicker);

            var audioFilePicker = new Picker {
                Title = "Select an Audio File",
                TitleColor = Color.AliceBlue,
                TextColor = Color.LightCyan
            };
            audioFilePicker.SetBinding(VisualElement.IsVisibleProperty, new Binding("AudioIsEnabled"));
            audioFilePicker.SetBinding(Picker.ItemsSourceProperty, new Binding("AudioFilenames"));
            audioFilePicker.ItemDisplayBinding = new Binding(".");
            audioFilePicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedSetting.DefaultValue", BindingMode.TwoWay));
            audioFilePicker.SelectedIndexChanged += OnSoundChanged;
            audioFilePicker.FontSize = 12;
            audioStack.Children.Add(audioFilePicker);
            audioFrame.Content = audioStack;
            root.Children.Add(audioFrame);

            // Vibration feedback
            var vibFrame = new Frame {
                CornerRadius = 6f,
                Margin = new Thickness(1, 1, 1, 0),
                Padding = new Thickness(6, 3, 0, 0),
                BackgroundColor = Color.DodgerBlue,
                BorderColor = Color.Blue,
                HasShadow = true
            };
            var vibStack = new StackLayout { Spacing = -5d };
            var vibHeader = new StackLayout { Orientation = StackOrientation.Horizontal };
            vibHeader.Children.Add(new Label {
                Text = "Vibration Feedback Enabled",
                FontSize = 18,
                TextColor = Color.Bisque,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start
            });
            var vibSwitch = new Switch();
            vibSwitch.SetBinding(Switch.IsToggledProperty, new Binding("VibrationIsEnabled", BindingMode.TwoWay));
            vibSwitch.ThumbColor = Color.SpringGreen;
            vibSwitch.OnColor = Color.LightCyan;
            vibHeader.Children.Add(vibSwitch);
            vibStack.Children.Add(vibHeader);

            var vibEventPicker = new Picker {
                Title = "Select an Event",
                TitleColor = Color.AliceBlue,
                TextColor = Color.AliceBlue
            };
            vibEventPicker.SetBinding(VisualElement.IsVisibleProperty, new Binding("VibrationIsEnabled"));
            vibEventPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("VibSettings"));
            vibEventPicker.ItemDisplayBinding = new Binding("Name");
            vibEventPicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedVibSetting"));
            vibEventPicker.FontSize = 12;
            vibStack.Children.Add(vibEventPicker);

            var vibPatternPicker = new Picker {
                Title = "Select a Vibration Pattern",
                TitleColor = Color.AliceBlue,
                TextColor = Color.AliceBlue
            };
            vibPatternPicker.SetBinding(VisualElement.IsVisibleProperty, new Binding("VibrationIsEnabled"));
            vibPatternPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("VibPatterns"));
            vibPatternPicker.ItemDisplayBinding = new Binding(".");
            vibPatternPicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedVibSetting.DefaultValue", BindingMode.TwoWay));
            vibPatternPicker.SelectedIndexChanged += OnVibChanged;
            vibPatternPicker.FontSize = 12;
            vibStack.Children.Add(vibPatternPicker);
            vibFrame.Content = vibStack;
            root.Children.Add(vibFrame);

            // Voice on shake
            var shakeFrame = new Frame {
                CornerRadius = 6f,
                BorderColor = Color.Blue,
                Margin = new Thickness(2, 2),
                Padding = new Thickness(4, 0),
                BackgroundColor = Color.LightBlue
            };
            var shakeStack = new StackLayout();
            var shakeHeader = new StackLayout { Orientation = StackOrientation.Horizontal };
            shakeHeader.Children.Add(new Label {
                Text = "Voice On Shake",
                FontSize = 18,
                TextColor = Color.DarkBlue,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start
            });
            var shakeSwitch = new Switch();
            shakeSwitch.SetBinding(Switch.IsToggledProperty, new Binding("ShakeIsEnabled", BindingMode.TwoWay));
            shakeSwitch.ThumbColor = Color.SpringGreen;
            shakeSwitch.OnColor = Color.LightCyan;
            shakeHeader.Children.Add(shakeSwitch);
            shakeStack.Children.Add(shakeHeader);

            var shakeOptions = new StackLayout { Orientation = StackOrientation.Vertical };
            shakeOptions.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShakeIsEnabled"));

            var shakeTextRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = -5d };
            shakeTextRow.Children.Add(new Label {
                Text = "SKU",
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start
            });
            shakeTextRow.Children.Add(CreateOptionSwitch("ShakeSKUIsEnabled"));
            shakeTextRow.Children.Add(new Label {
                Text = "Description",
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End
            });
            var shakeDescSwitch = CreateOptionSwitch("ShakeDescIsEnabled");
            shakeDescSwitch.HorizontalOptions = LayoutOptions.End;
            shakeTextRow.Children.Add(shakeDescSwitch);
            shakeOptions.Children.Add(shakeTextRow);

            var shakeQtyRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = -5d };
            shakeQtyRow.Children.Add(new Label {
                Text = "QTY: Orig:",
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start
            });
            shakeQtyRow.Children.Add(CreateOptionSwitch("ShakeOriginalQtyIsEnabled"));
            shakeQtyRow.Children.Add(new Label {
                Text = "Edit:",
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Start
            });
            shakeQtyRow.Children.Add(CreateOptionSwitch("ShakeEditedQtyIsEnabled"));
            shakeQtyRow.Children.Add(new Label {
                Text = "Var:",
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Start
            });
            shakeQtyRow.Children.Add(CreateOptionSwitch("ShakeVarianceQtyIsEnabled"));
            shakeOptions.Children.Add(shakeQtyRow);
            shakeStack.Children.Add(shakeOptions);
            shakeFrame.Content = shakeStack;
            root.Children.Add(shakeFrame);

            // Voice on scan
            var speechFrame = new Frame {
                CornerRadius = 6f,
                BorderColor = Color.Blue,
                Margin = new Thickness(2, 2),
                Padding = new Thickness(4, 0),
                BackgroundColor = Color.LightBlue
            };
            var speechStack = new StackLayout();
            var speechHeader = new StackLayout { Orientation = StackOrientation.Horizontal };
            speechHeader.Children.Add(new Label {
                Text = "Voice On Scan",
                FontSize = 18,
                TextColor = Color.DarkBlue,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start
            });
            var speechSwitch = new Switch();
            speechSwitch.SetBinding(Switch.IsToggledProperty, new Binding("SpeechIsEnabled", BindingMode.TwoWay));
            speechSwitch.ThumbColor = Color.SpringGreen;
            speechSwitch.OnColor = Color.LightCyan;
            speechHeader.Children.Add(speechSwitch);
            speechStack.Children.Add(speechHeader);

            var speechOptions = new StackLayout { Orientation = StackOrientation.Vertical };
            speechOptions.SetBinding(VisualElement.IsVisibleProperty, new Binding("SpeechIsEnabled"));

            var speechTextRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = -5d };
            speechTextRow.Children.Add(new Label {
                Text = "SKU",
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start
            });
            speechTextRow.Children.Add(CreateOptionSwitch("SpeechSKUEnable"));
            speechTextRow.Children.Add(new Label {
                Text = "Description",
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End
            });
            var speechDescSwitch = CreateOptionSwitch("SpeechDescEnable");
            speechDescSwitch.HorizontalOptions = LayoutOptions.End;
            speechTextRow.Children.Add(speechDescSwitch);
            speechOptions.Children.Add(speechTextRow);

            var speechQtyRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = -5d };
            speechQtyRow.Children.Add(new Label {
                Text = "QTY: Orig:",
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start
            });
            speechQtyRow.Children.Add(CreateOptionSwitch("SpeechOrgQtyEnable"));
            speechQtyRow.Children.Add(new Label {
                Text = "Edit:",
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Start
            });
            speechQtyRow.Children.Add(CreateOptionSwitch("SpeechEditedQtyEnable"));
            speechQtyRow.Children.Add(new Label {
                Text = "Var:",
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Start
            });
            speechQtyRow.Children.Add(CreateOptionSwitch("SpeechVarianceQtyEnable"));
            speechOptions.Children.Add(speechQtyRow);

            var voiceRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0d };
            voiceRow.Children.Add(new Label { Text = "Vol:", TextColor = Color.Black });
            var volumeSlider = new Slider();
            volumeSlider.SetBinding(Slider.ValueProperty, new Binding("SpeechVolume"));
            volumeSlider.HorizontalOptions = LayoutOptions.FillAndExpand;
            volumeSlider.Minimum = 0d;
            volumeSlider.Maximum = 100d;
            voiceRow.Children.Add(volumeSlider);
            voiceRow.Children.Add(new Label { Text = "Pitch:", TextColor = Color.Black });
            var pitchSlider = new Slider();
            pitchSlider.SetBinding(Slider.ValueProperty, new Binding("SpeechPitch"));
            pitchSlider.HorizontalOptions = LayoutOptions.FillAndExpand;
            pitchSlider.Minimum = 0d;
            pitchSlider.Maximum = 100d;
            voiceRow.Children.Add(pitchSlider);
            speechOptions.Children.Add(voiceRow);

            var localeRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 5d };
            localeRow.Children.Add(new Label { Text = "Locale:", TextColor = Color.Black });
            var localePicker = new Picker {
                Title = "Language",
                TitleColor = Color.AliceBlue,
                TextColor = Color.AliceBlue
            };
            localePicker.SetBinding(Picker.ItemsSourceProperty, new Binding("Locales"));
            localePicker.ItemDisplayBinding = new Binding("Name");
            localePicker.SetBinding(Picker.SelectedItemProperty, new Binding("SpeechLocale"));
            localePicker.FontSize = 12;
            localePicker.WidthRequest = 150d;
            localeRow.Children.Add(localePicker);
            var testButton = new Button {
                Style = (Style)Application.Current.Resources["buttonStyle3Wide"],
                Text = "Test",
                FontSize = 10
            };
            testButton.Clicked += OnTestSpeechClicked;
            localeRow.Children.Add(testButton);
            speechOptions.Children.Add(localeRow);
            speechStack.Children.Add(speechOptions);
            speechFrame.Content = speechStack;
            root.Children.Add(speechFrame);

            // Save / discard / close
            var buttonFrame = new Frame {
                CornerRadius = 6f,
                BorderColor = Color.LightBlue,
                Margin = new Thickness(2, 2),
                Padding = new Thickness(4, 0),
                BackgroundColor = Color.LightGray
            };
            var buttonRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = -5d };
            var saveButton = new Button {
                Style = (Style)Application.Current.Resources["buttonStyle3Wide"],
                Text = "Save"
            };
            saveButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("ThereAreChanges"));
            saveButton.FontSize = 10;
            saveButton.Clicked += OnSaveClicked;
            buttonRow.Children.Add(saveButton);
            var discardButton = new Button {
                Style = (Style)Application.Current.Resources["buttonStyle3Wide"],
                Text = "Discard"
            };
            discardButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("ThereAreChanges"));
            discardButton.FontSize = 10;
            discardButton.Clicked += OnDiscardClicked;
            buttonRow.Children.Add(discardButton);
            var closeButton = new Button {
                Style = (Style)Application.Current.Resources["buttonStyle3Wide"],
                Text = "Close"
            };
            closeButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("ThereAreNoChanges"));
            closeButton.FontSize = 10;
            closeButton.Clicked += OnCloseClicked;
            buttonRow.Children.Add(closeButton);
            buttonFrame.Content = buttonRow;
            root.Children.Add(buttonFrame);

            // Status
            var statusFrame = new Frame {
                CornerRadius = 6f,
                BorderColor = Color.SteelBlue,
                Margin = new Thickness(2, 2),
                Padding = new Thickness(4, 0),
                BackgroundColor = Color.LightGray
            };
            var statusStack = new StackLayout { Spacing = -3d };
            var modelStatusLabel = new Label();
            modelStatusLabel.SetBinding(Label.TextProperty, new Binding("ModelStatus"));
            modelStatusLabel.LineBreakMode = LineBreakMode.WordWrap;
            modelStatusLabel.FontSize = 15;
            modelStatusLabel.HorizontalOptions = LayoutOptions.Start;
            modelStatusLabel.TextColor = Color.DarkBlue;
            statusStack.Children.Add(modelStatusLabel);
            var dataStatusLabel = new Label();
            dataStatusLabel.SetBinding(Label.TextProperty, new Binding("DataStatus"));
            dataStatusLabel.LineBreakMode = LineBreakMode.WordWrap;
            dataStatusLabel.FontSize = 10;
            dataStatusLabel.HorizontalOptions = LayoutOptions.Start;
            dataStatusLabel.TextColor = Color.DimGray;
            dataStatusLabel.Padding = new Thickness(0, 0, 0, 3);
            statusStack.Children.Add(dataStatusLabel);
            statusFrame.Content = statusStack;
            root.Children.Add(statusFrame);

            Content = root;
        }

        private static Switch CreateOptionSwitch(string path) {
            var optionSwitch = new Switch();
            // TwoWay binding writes each toggle back to the property that the path names.
            optionSwitch.SetBinding(Switch.IsToggledProperty, new Binding(path, BindingMode.TwoWay));
            optionSwitch.ThumbColor = Color.SpringGreen;
            optionSwitch.OnColor = Color.SkyBlue;
            return optionSwitch;
        }
    }
}
