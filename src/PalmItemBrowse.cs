/*
 * Builds the saved receiving sessions and items page in code, binding lists, buttons and status by
 * property name.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace LanvaTix
{
    public partial class PalmItemBrowse : ContentPage
    {
        CollectionView PalmItemListView;

        private void InitializeComponent()
        {
            var sessionListView = new CollectionView()
            {
                SelectionMode = SelectionMode.Single,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.MediumBlue,
                HeightRequest = 100,
                ItemTemplate = new DataTemplate(() =>
                {
                    var gridLayout = new StackLayout();
                    // Device Session Info
                    var fiTopLineLayout = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        BackgroundColor = Color.DarkGreen,

                        Children =
                        {
                            new Label
                            {
                                Text = "PalmID",
                                TextColor = Color.LightGray,
                                FontSize = (double) Xamarin.Forms.Application.Current.Resources["FontSizeSmall"],
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                            },
                            new Label
                            {
                                Text = "PONo",
                                FontSize = (double) Xamarin.Forms.Application.Current.Resources["FontSizeSmall"],
                                TextColor = Color.Gray,
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                            },
                            new Label
                            {
                                Text = "DateStamp",
                                FontSize = (double) Xamarin.Forms.Application.Current.Resources["FontSizeSmall"],
                                TextColor = Color.LightGreen,
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                            },
                            new Label
                            {
                                Text = "Scan?",
                                FontSize = (double) Xamarin.Forms.Application.Current.Resources["FontSizeSmall"],
                                TextColor = Color.DarkSeaGreen,
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                            }
                        }
                    };
                    var fiBottomLineLayout = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        BackgroundColor = Color.DarkBlue,
                        Children =
                        {
                            new Label
                            {
                                Text = "ItemNumber",
                                TextColor = Color.White,
                                FontSize = (double) Xamarin.Forms.Application.Current.Resources["FontSizeSmall"],
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                MinimumWidthRequest = 75,
                            },
                            new Label
                            {
                                Text = "Inv Qty",
                                TextColor = Color.Orange,
                                FontSize = (double) Xamarin.Forms.Application.Current.Resources["FontSizeSmall"],
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                            },
                            new Label
                            {
                                Text = "Counted",
                                TextColor = Color.Yellow,
                                FontSize = (double) Xamarin.Forms.Application.Current.Resources["FontSizeSmall"],
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                            },
                            new Label
                            {
                                Text = "ScanOrder",
                                TextColor = Color.LightBlue,
                                FontSize = (double) Xamarin.Forms.Application.Current.Resources["FontSizeSmall"],
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                            }
                        }
                    };
                    var fiBottomValLayout = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        BackgroundColor = Color.DarkSlateBlue,
                        Children =
                        {
                            new Label
                            {
                                Text = "Description1",
                                TextColor = Color.LightBlue,
                                FontSize = (double) Xamarin.Forms.Application.Current.Resources["FontSizeSmall"],
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                MinimumWidthRequest = 75,
                            },
                            new Label
                            {
                                Text = "PromoID",
                                TextColor = Color.LightCyan,
                                FontSize = (double) Xamarin.Forms.Application.Current.Resources["FontSizeSmall"],
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                            },
                        }
                    };
                    gridLayout.Children.Add(fiTopLineLayout);
                    gridLayout.Children.Add(fiBottomLineLayout);
                    gridLayout.Children.Add(fiBottomValLayout);
                    return gridLayout;
                })
            };
            // Session rows show the session's own fields (CreateSessionTemplate, PalmItemBrowse.Templates.cs).
            sessionListView.ItemTemplate = CreateSessionTemplate();
            sessionListView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("LocalPalmSessions"));
            sessionListView.SetBinding(SelectableItemsView.SelectedItemProperty, new Binding("SelectedPalmSession", BindingMode.TwoWay));

            PalmItemListView = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Lavender,
                HeightRequest = 300,
                ItemTemplate = new DataTemplate(() =>
                {
                    var gridLayout = new StackLayout();
                    // Device Session Info
                    var tempTopLayout = new StackLayout { Orientation = StackOrientation.Horizontal, };
                    var tempBottomLayout = new StackLayout { Orientation = StackOrientation.Horizontal, };
                    tempTopLayout.Children.Add(
                        new Label
                        {
                            Text = "ItemNumber",
                            TextColor = Color.LightGray,
                            FontSize = (double)Xamarin.Forms.Application.Current.Resources["FontSizeSmall"],
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            MinimumWidthRequest = 75,
                        });
                    tempTopLayout.Children.Add(
                        new Label
                        {
                            Text = "Description 1",
                            TextColor = Color.Gray,
                            FontSize = (double)Xamarin.Forms.Application.Current.Resources["FontSizeSmall"],
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            MinimumWidthRequest = 75,
                        });
                    tempTopLayout.Children.Add(
                        new Label
                        {
                            Text = "User?",
                            TextColor = Color.LightGreen,
                            FontSize = (double)Xamarin.Forms.Application.Current.Resources["FontSizeSmall"],
                        });
                    tempTopLayout.Children.Add(
                        new Label
                        {
                            Text = "Scan?",
                            TextColor = Color.DarkSeaGreen,
                            FontSize = (double)Xamarin.Forms.Application.Current.Resources["FontSizeSmall"],
                        });

                    tempBottomLayout.Children.Add(
                        new Label
                        {
                            Text = "ItemNumber",
                            TextColor = Color.White,
                            FontSize = (double)Xamarin.Forms.Application.Current.Resources["FontSizeSmall"],
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            MinimumWidthRequest = 75,
                        });
                    tempBottomLayout.Children.Add(
                        new Label
                        {
                            Text = "Inv Qty",
                            TextColor = Color.Orange,
                            FontSize = (double)Xamarin.Forms.Application.Current.Resources["FontSizeSmall"],
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                        });
                    tempBottomLayout.Children.Add(
                        new Label
                        {
                            Text = "Counted",
                            TextColor = Color.Yellow,
                            FontSize = (double)Xamarin.Forms.Application.Current.Resources["FontSizeSmall"],
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                        });
                    tempBottomLayout.Children.Add(
                        new Label
                        {
                            Text = "ScanOrder",
                            TextColor = Color.LightBlue,
                            FontSize = (double)Xamarin.Forms.Application.Current.Resources["FontSizeSmall"],
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                        });
                    gridLayout.Children.Add(tempTopLayout);
                    gridLayout.Children.Add(tempBottomLayout);
                    return gridLayout;
                }),
            };
            // Item rows show the saved item's own fields (CreatePalmItemView, PalmItemBrowse.Templates.cs).
            PalmItemListView.ItemTemplate = new DataTemplate(CreatePalmItemView);
            PalmItemListView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("LocalPalmItems"));
            PalmItemListView.SetBinding(SelectableItemsView.SelectedItemProperty, new Binding("SelectedPalmItem", BindingMode.TwoWay));

            var deleteSessionButton = new Button
            {
                Text = "Delete Session"
            };
            deleteSessionButton.SetBinding(Button.FontSizeProperty, new Binding("FontSizeNormal"));
            deleteSessionButton.Clicked += OnDeleteButtonClicked;

            var closeButton = new Button
            {
                Text = "Close"
            };
            closeButton.SetBinding(Button.FontSizeProperty, new Binding("FontSizeNormal"));
            closeButton.Clicked += OnCloseButtonClicked;

            var showAllButton = new Button
            {
                Text = "Show All"
            };
            showAllButton.Clicked += OnShowAllButtonClicked;
            showAllButton.SetBinding(Button.FontSizeProperty, new Binding("FontSizeNormal"));

            var resetDatabaseButton = new Button
            {
                Text = "Reset DB",
                TextColor = Color.Red,
            };
            resetDatabaseButton.Clicked += OnDeleteDatabaseButtonClicked;
            resetDatabaseButton.SetBinding(Button.FontSizeProperty, new Binding("FontSizeNormal"));

            var deleteOldButton = new Button
            {
                Text = "Delete Items"
            };
            deleteOldButton.Clicked += OnDeleteOldButtonClicked;
            deleteOldButton.SetBinding(Button.FontSizeProperty, new Binding("FontSizeNormal"));

            var olderThanLabel = new Label
            {
                Text = "Older Than Days",
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
            };
            olderThanLabel.SetBinding(Label.FontSizeProperty, new Binding("FontSizeNormal"));

            var daysEntry = new Entry
            {
                TextColor = Color.Black,
            };
            daysEntry.SetBinding(Entry.TextProperty, new Binding("Days", BindingMode.TwoWay));
            daysEntry.SetBinding(Entry.FontSizeProperty, new Binding("FontSizeNormal"));

            var buttonGrid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
            };
            buttonGrid.Children.Add(deleteSessionButton);
            buttonGrid.Children.Add(closeButton, 1, 0);
            buttonGrid.Children.Add(showAllButton, 2, 0);
            buttonGrid.Children.Add(resetDatabaseButton, 0, 1);
            buttonGrid.Children.Add(deleteOldButton, 0, 2);
            buttonGrid.Children.Add(olderThanLabel, 1, 2);
            buttonGrid.Children.Add(daysEntry, 2, 2);

            var statusLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.DarkGreen,
                FontSize = 15,
            };
            statusLabel.SetBinding(Label.TextProperty, new Binding("ModelStatus"));

            this.SetValue(ContentPage.ContentProperty, new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    new Label()
                    {
                        Text = "Locally Saved Receiving Items",
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        TextColor = Color.Black,
                        FontSize = 15,
                    },
                    sessionListView,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        BackgroundColor = Color.DarkGreen,
                        Children =
                        {
                            new Label
                            {
                                Text = "PalmID",
                                TextColor = Color.LightGray,
                                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                            },
                            new Label
                            {
                                Text = "PONo",
                                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                                TextColor = Color.Gray,
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                            },
                            new Label
                            {
                                Text = "DateStamp",
                                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                                TextColor = Color.LightGreen,
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                            },
                            new Label
                            {
                                Text = "Scan?",
                                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                                TextColor = Color.DarkSeaGreen,
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                            }
                        }
                    },
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        BackgroundColor = Color.DarkBlue,
                        Children =
                        {
                            new Label
                            {
                                Text = "ItemNumber",
                                TextColor = Color.White,
                                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                MinimumWidthRequest = 75,
                            },
                            new Label
                            {
                                Text = "Inv Qty",
                                TextColor = Color.Orange,
                                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                            },
                            new Label
                            {
                                Text = "Counted",
                                TextColor = Color.Yellow,
                                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                            },
                            new Label
                            {
                                Text = "ScanOrder",
                                TextColor = Color.LightBlue,
                                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                            }
                        }
                    },
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        BackgroundColor = Color.DarkSlateBlue,
                        Children =
                        {
                            new Label
                            {
                                Text = "Description1",
                                TextColor = Color.LightBlue,
                                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                MinimumWidthRequest = 75,
                            },
                            new Label
                            {
                                Text = "PromoID",
                                TextColor = Color.LightCyan,
                                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                            },
                        }
                    },
                    PalmItemListView,
                    buttonGrid,
                    statusLabel,
                }
            });
        }
    }
}
