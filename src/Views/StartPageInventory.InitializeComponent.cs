/*
 * Builds the start page's layout in code; visibility follows bound flags.
 */
using Xamarin.Forms;

namespace LanvaTix.Views {
    public partial class StartPageInventory : ContentPage {
        private void InitializeComponent() {
            NavigationPage.SetHasNavigationBar(this, false);

            var buttonStyle2Wide = (Style)Application.Current.Resources["buttonStyle2Wide"];

            var rootLayout = new StackLayout {
                BackgroundColor = Color.Blue
            };

            var headerLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Spacing = 0d,
                Padding = new Thickness(0d, 0d, 0d, 0d),
                BackgroundColor = Color.White
            };
            var titleLabel = new Label {
                Margin = new Thickness(20d, 0d, 0d, 0d),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "CPConnect Mobile",
                FontSize = 24d,
                TextColor = Color.DarkBlue,
                HeightRequest = 38d
            };
            headerLayout.Children.Add(titleLabel);
            var byLabel = new Label {
                Margin = new Thickness(5d, 0d, 20d, 0d),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "by DrasaRa",
                FontAttributes = FontAttributes.Italic,
                FontFamily = "Times New Roman",
                FontSize = 14d,
                TextColor = Color.DarkBlue,
                HeightRequest = 30d
            };
            headerLayout.Children.Add(byLabel);
            rootLayout.Children.Add(headerLayout);

            var subtitleLabel = new Label {
                Margin = new Thickness(0d, 0d),
                HorizontalOptions = LayoutOptions.Center,
                Text = "Inventory, Purchasing, Receiving",
                FontSize = 18d,
                TextColor = Color.LightBlue,
                HeightRequest = 30d
            };
            rootLayout.Children.Add(subtitleLabel);

            var pageTitleLabel = new Label {
                Margin = new Thickness(0d, 0d),
                Text = "Main Page",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                FontSize = 36d,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.LightYellow,
                HeightRequest = 48d
            };
            rootLayout.Children.Add(pageTitleLabel);

            var storeFrame = new Frame {
                CornerRadius = 6f,
                BorderColor = Color.LightBlue,
                Padding = new Thickness(0d, 0d, 0d, 0d),
                Margin = new Thickness(3d, 0d),
                BackgroundColor = Color.White
            };
            storeFrame.SetBinding(VisualElement.IsVisibleProperty, "ServerHasBeenValidated");

            var storeLayout = new StackLayout {
                Padding = new Thickness(3d),
                Spacing = 0d
            };
            storeLayout.SetBinding(VisualElement.IsVisibleProperty, "ServerHasBeenValidated");

            var storeRowLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 60d
            };

            var storeLogo = new Image {
                Aspect = Aspect.AspectFit,
                WidthRequest = 100d,
                VerticalOptions = LayoutOptions.Start
            };
            storeLogo.SetBinding(Image.SourceProperty, "StoreInfo.ImageSource1");
            var storeLogoTap = new TapGestureRecognizer {
                NumberOfTapsRequired = 1
            };
            storeLogoTap.Tapped += OnStoreLogoTapped;
            storeLogo.GestureRecognizers.Add(storeLogoTap);
            storeRowLayout.Children.Add(storeLogo);

            var storeTextLayout = new StackLayout {
                Spacing = 0d,
                Padding = new Thickness(0d, 0d)
            };
            var storeNameLabel = new Label {
                Margin = new Thickness(0d, 0d, 0d, 0d),
                FontAttributes = FontAttributes.Bold,
                FontSize = 12d,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(0d, 0d, 0d, 0d)
            };
            storeNameLabel.SetBinding(Label.TextProperty, "StoreInfo.StoreName");
            storeTextLayout.Children.Add(storeNameLabel);

            var addressLayout = new StackLayout {
                Spacing = 0d
            };
            addressLayout.SetBinding(BindableLayout.ItemsSourceProperty, "StoreInfo.AddressStrings");
            var addressTemplate = new DataTemplate(() =>
            {
                var addressLabel = new Label {
                    Margin = new Thickness(0d, 0d, 0d, 0d),
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 12d,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Start
                };
                addressLabel.SetBinding(Label.TextProperty, ".");
                return addressLabel;
            });
            BindableLayout.SetItemTemplate(addressLayout, addressTemplate);
            storeTextLayout.Children.Add(addressLayout);
            storeRowLayout.Children.Add(storeTextLayout);
            storeLayout.Children.Add(storeRowLayout);
            storeFrame.Content = storeLayout;
            rootLayout.Children.Add(storeFrame);

            var wrongSubnetLabel = new Label {
                FontSize = 18d,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.Yellow
            };
            wrongSubnetLabel.SetBinding(Label.TextProperty, new Binding("HostURLWrongSubnetMessage", stringFormat: "Warning! Server Subnet Mismatch {0}"));
            wrongSubnetLabel.SetBinding(VisualElement.IsVisibleProperty, "HostURLWrongSubnet");
            rootLayout.Children.Add(wrongSubnetLabel);

            var connectNetworkLabel = new Label {
                Text = "Network is not available. Please connect to a wireless network.",
                LineBreakMode = LineBreakMode.WordWrap,
                WidthRequest = 320d,
                FontSize = 15d,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.White
            };
            connectNetworkLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowConnectNetwork");
            rootLayout.Children.Add(connectNetworkLabel);

            var noCommunicationLabel = new Label {
                LineBreakMode = LineBreakMode.WordWrap,
                WidthRequest = 320d,
                FontSize = 15d,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.White
            };
            noCommunicationLabel.SetBinding(Label.TextProperty, new Binding("HostURL", stringFormat: "Communication with {0} has not been established"));
            noCommunicationLabel.SetBinding(VisualElement.IsVisibleProperty, "ServerHasNotBeenValidated");
            rootLayout.Children.Add(noCommunicationLabel);

            var firstTimeSetupLabel = new Label {
                Text = "First Time Setup: Press 'Find Server' button. Or Scan Live Inventory QRCode on Desktop",
                LineBreakMode = LineBreakMode.WordWrap,
                WidthRequest = 320d,
                FontSize = 15d,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.White
            };
            firstTimeSetupLabel.SetBinding(VisualElement.IsVisibleProperty, "ServerNeedFirstTimeSetup");
            rootLayout.Children.Add(firstTimeSetupLabel);

            var batteryLabel = new Label {
                FontSize = 15d,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.LightYellow
            };
            batteryLabel.SetBinding(Label.TextProperty, new Binding("BatteryLevel", stringFormat: "Warning! Battery Level is low ({0})"));
            batteryLabel.SetBinding(VisualElement.IsVisibleProperty, "BatteryLevelLow");
            rootLayout.Children.Add(batteryLabel);

            var searchProgressBar = new ProgressBar();
            searchProgressBar.SetBinding(ProgressBar.ProgressProperty, "Progress");
            searchProgressBar.SetBinding(VisualElement.IsVisibleProperty, "SearchingForServer");
            rootLayout.Children.Add(searchProgressBar);

            var buttonGrid = new Grid {
                Padding = new Thickness(0d, 4d),
                BackgroundColor = Color.Blue,
                VerticalOptions = LayoutOptions.StartAndExpand,
                RowSpacing = 3d,
                ColumnSpacing = 0d
            };
            buttonGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            buttonGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            buttonGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            buttonGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var retryButton = new Button {
                Style = buttonStyle2Wide,
                TextColor = Color.Red,
                Text = "Retry"
            };
            retryButton.Clicked += OnConnectButtonClicked;
            retryButton.SetBinding(VisualElement.IsVisibleProperty, "ServerHasNotBeenValidated");
            buttonGrid.Children.Add(retryButton);

            var findServerButton = new Button {
                Style = buttonStyle2Wide,
                TextColor = Color.Red,
                Text = "Find Server"
            };
            findServerButton.Clicked += OnSearchButtonClicked;
            findServerButton.SetBinding(VisualElement.IsVisibleProperty, "ServerHasNotBeenValidated");
            Grid.SetRow(findServerButton, 1);
            Grid.SetColumn(findServerButton, 0);
            buttonGrid.Children.Add(findServerButton);

            var liveButton = new Button {
                Style = buttonStyle2Wide
            };
            liveButton.SetBinding(Button.TextProperty, "LanvaTixButtonText");
            liveButton.Clicked += OnLiveButtonClicked;
            liveButton.SetBinding(VisualElement.IsVisibleProperty, "ShowLanvaTixButton");
            liveButton.SetBinding(VisualElement.IsEnabledProperty, "SignedIn");
            Grid.SetRow(liveButton, 0);
            Grid.SetColumn(liveButton, 0);
            buttonGrid.Children.Add(liveButton);

            var batchButton = new Button {
                Style = buttonStyle2Wide,
                Text = "Batch Inventory"
            };
            batchButton.Clicked += OnBatchButtonClicked;
            batchButton.SetBinding(VisualElement.IsVisibleProperty, "ShowBatchCountButton");
            batchButton.SetBinding(VisualElement.IsEnabledProperty, "SignedIn");
            Grid.SetRow(batchButton, 0);
            Grid.SetColumn(batchButton, 1);
            buttonGrid.Children.Add(batchButton);

            var receiveButton = new Button {
                Style = buttonStyle2Wide,
                Text = "Receiving"
            };
            receiveButton.Clicked += OnReceiveButtonClicked;
            receiveButton.SetBinding(VisualElement.IsVisibleProperty, "ShowRecvButton");
            receiveButton.SetBinding(VisualElement.IsEnabledProperty, "SignedIn");
            Grid.SetRow(receiveButton, 1);
            Grid.SetColumn(receiveButton, 0);
            buttonGrid.Children.Add(receiveButton);

            var editOrderButton = new Button {
                Style = buttonStyle2Wide,
                Text = "Edit Order"
            };
            editOrderButton.Clicked += OnEditOrderButtonClicked;
            editOrderButton.SetBinding(VisualElement.IsVisibleProperty, "ShowOrderButton");
            editOrderButton.SetBinding(VisualElement.IsEnabledProperty, "SignedIn");
            Grid.SetRow(editOrderButton, 1);
            Grid.SetColumn(editOrderButton, 1);
            buttonGrid.Children.Add(editOrderButton);

            var signInButton = new Button {
                Style = buttonStyle2Wide,
                Text = "Sign In"
            };
            signInButton.Clicked += OnSignInButtonClicked;
            signInButton.SetBinding(VisualElement.IsVisibleProperty, "NetworkIsValid");
            signInButton.SetBinding(VisualElement.IsEnabledProperty, "SignedOut");
            Grid.SetRow(signInButton, 2);
            buttonGrid.Children.Add(signInButton);

            var signOutButton = new Button {
                Style = buttonStyle2Wide,
                Text = "Sign Out"
            };
            signOutButton.Clicked += OnSignOutButtonClicked;
            signOutButton.SetBinding(VisualElement.IsVisibleProperty, "NetworkIsValid");
            signOutButton.SetBinding(VisualElement.IsEnabledProperty, "SignedIn");
            Grid.SetRow(signOutButton, 2);
            Grid.SetColumn(signOutButton, 1);
            buttonGrid.Children.Add(signOutButton);

            var settingsButton = new Button {
                Style = buttonStyle2Wide,
                Text = "Settings"
            };
            settingsButton.Clicked += OnSettingsButtonClicked;
            Grid.SetRow(settingsButton, 3);
            Grid.SetColumn(settingsButton, 0);
            buttonGrid.Children.Add(settingsButton);

            var pricerButton = new Button {
                Style = buttonStyle2Wide,
                Text = "Pricer"
            };
            pricerButton.SetBinding(VisualElement.IsVisibleProperty, "ShowPricerButton");
            pricerButton.SetBinding(VisualElement.IsEnabledProperty, "SignedIn");
            pricerButton.Clicked += OnPricerButtonClicked;
            Grid.SetRow(pricerButton, 3);
            Grid.SetColumn(pricerButton, 1);
            buttonGrid.Children.Add(pricerButton);
            rootLayout.Children.Add(buttonGrid);

            var statusFrame = new Frame {
                CornerRadius = 6f,
                BorderColor = Color.SteelBlue,
                Margin = new Thickness(2d, 2d),
                Padding = new Thickness(4d, 0d),
                BackgroundColor = Color.LightGray
            };
            var statusLayout = new StackLayout {
                Spacing = -3d
            };
            var modelStatusLabel = new Label {
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = 15d,
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.DarkBlue
            };
            modelStatusLabel.SetBinding(Label.TextProperty, "ModelStatus");
            statusLayout.Children.Add(modelStatusLabel);
            var dataStatusLabel = new Label {
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = 10d,
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.DimGray,
                Padding = new Thickness(0d, 0d, 0d, 3d)
            };
            dataStatusLabel.SetBinding(Label.TextProperty, "DataStatus");
            statusLayout.Children.Add(dataStatusLabel);
            statusFrame.Content = statusLayout;
            rootLayout.Children.Add(statusFrame);

            Content = rootLayout;
        }
    }
}
