/*
 * A page that shows either one file's details or a list of text lines, depending on the view
 * model's FileInfoMode. In file mode, OK reads the selected file and opens a second page of the
 * same type modally, listing its lines. Upload sends the file through the view model's data
 * source, and Delete removes it after confirmation. Otherwise OK, like Close, pops the page from
 * whichever stack holds it. All handlers share one view model, which the caller passes in and also
 * binds to the page.
 */
namespace LanvaTix;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using LanvaTix.ViewModels;
using LanvaTix.Models;

using Xamarin.Forms;

public partial class DisplayInfo : ContentPage
{
    /// <summary>
    /// Kept from the constructor for pushing and popping pages, and handed unchanged to any page
    /// opened from here.
    /// </summary>
    INavigation navigation;
    ViewModelDisplayInfo viewModel;
    public DisplayInfo(ViewModelDisplayInfo vmDisplay, INavigation navigation)
    {
        InitializeComponent();

        this.navigation = navigation;

        viewModel = vmDisplay;
        // The handlers read the same instance the bindings show, so a change made in code shows up
        // on screen.
        BindingContext = vmDisplay;
    }


    async void OnOKButtonClicked(object sender, EventArgs e)
    {
        if (viewModel.FileInfoMode)
        {
            if (viewModel.FileInfoItem is not null)
            {
                FileInfo fileInfo = viewModel.FileInfoItem;

                if (File.Exists(fileInfo.FullName))
                {
                    // The whole file is read at once, and the list's Count feeds the subtitle: a
                    // 3-line file "a.txt" gives "a.txt 3 lines".
                    List<string> stringItems = File.ReadAllLines(fileInfo.FullName).Select(s => s).ToList();

                    // The new view model reuses the data source, so the child page works against
                    // the same source.
                    var vmStrings = new ViewModelDisplayInfo(navigation, viewModel.dataSource);
                    vmStrings.TitleText = "File Viewer";
                    vmStrings.SubTitleText = $"{fileInfo.Name} {stringItems.Count} lines";
                    vmStrings.StringItems = stringItems;

                    var contPage = new DisplayInfo(vmStrings, navigation);
                    // The child is pushed modally, so its own CloseForm finds it on the modal
                    // stack and pops it from there.
                    await navigation.PushModalAsync(contPage);
                }
                else
                {
                    await DisplayAlert("File", "File not found", "OK");
                }
            }
        }
        else
        {
            await CloseForm();
        }
    }
    async void OnUploadButtonClicked(object sender, EventArgs e)
    {
        if (viewModel.FileInfoMode)
        {
            if (viewModel.FileInfoItem is not null)
            {
                if (File.Exists(viewModel.FileInfoItem.FullName))
                {
                    var success = await viewModel.dataSource.SendFile(viewModel.FileInfoItem.FullName, false); 
                    // A false result from SendFile inserts "NOT ", which gives "File NOT sent".
                    await DisplayAlert("File Transfer", "File " + (success ? "" : "NOT ") + "sent", "OK");
                }
                else
                {
                    await DisplayAlert("File", "File not found", "OK");
                }
            }
        }
    }
    async void OnDeleteButtonClicked(object sender, EventArgs e)
    {
        if (viewModel.FileInfoMode)
        {
            if (viewModel.FileInfoItem is not null)
            {
                if (File.Exists(viewModel.FileInfoItem.FullName))
                {
                    // With accept and cancel buttons, DisplayAlert returns true only for "Yes".
                    var delete = await DisplayAlert("Are You Sure?", "Delete", "Yes", "No");

                    if (delete)
                    {
                        try
                        {
                            // The file is checked again because it may have gone while the dialog
                            // was open.
                            if (File.Exists(viewModel.FileInfoItem.FullName))
                            {
                                File.Delete(viewModel.FileInfoItem.FullName);
                                await DisplayAlert(viewModel.FileInfoItem.Name + " ", "Deleted", "OK");
                            }
                            // Runs even when the file vanished during confirmation, so a stale
                            // entry still leaves the list. A new list is assigned: the List raises
                            // no change, so removing from it left the shown rows stale.
                            viewModel.FileInfoItems = viewModel.FileInfoItems.Where(f => f != viewModel.FileInfoItem).ToList();
                        }
                        catch (Exception ex)
                        {
                            await DisplayAlert("Error", ex.Message ?? "", "OK");
                            return;
                        }
                    }
                    return;
                }
                else
                {
                    await DisplayAlert("File", "File not found", "OK");
                }
            }
        }
    }

    async void OnCloseButtonClicked(object sender, EventArgs e)
    {
        if (viewModel.FileInfoMode)
        {
            // Close clears the current selection on the shared view model, whereas OK leaves it
            // set.
            viewModel.FileInfoItem = null;
        }
        else
        {
            viewModel.StringItem = "";
        }
        await CloseForm();
    }
    /// <summary>
    /// A modal page is popped from the modal stack, any other from the navigation stack.
    /// </summary>
    async Task CloseForm()
    {
        if (IsModal(this))
        {
            await navigation.PopModalAsync();
        }
        else
            await navigation.PopAsync();
    }
    public bool IsModal(Page page)
    {
        // A NavigationPage is matched by its current page against each modal stack entry, and any
        // other page is matched by itself.
        if (page.GetType() == typeof(NavigationPage))
        {
            return page.Navigation.ModalStack.Any(p =>
              ((NavigationPage)p).CurrentPage.Equals(page));
        }
        return page.Navigation.ModalStack.Any(p => p.Equals(page));
    }
}
