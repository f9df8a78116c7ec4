/*
 * A page for managing inventory images, bound to a view model supplied by the caller. Its buttons
 * take photos from the camera or gallery as bytes and pass them to the view model to save, or ask
 * the view model to delete the selected image. Outcomes are reported by writing to the view
 * model's ModelStatus. The camera, gallery and delete handlers catch their own exceptions and show
 * them as status text.
 */
using LanvaTix.Models;
using LanvaTix.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanvaTix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageView : ContentPage
    {
        /// <summary>
        /// The same instance is used as the binding context, so status and selection changes made
        /// here reach the bound controls.
        /// </summary>
        private ViewModelInventoryImages viewModel;
        public ImageView(ViewModelInventoryImages viewModel)
        {            
            InitializeComponent();
            this.viewModel = viewModel;
            BindingContext = this.viewModel;
            // With the bar hidden, the close button's PopAsync is the page's own way back.
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false); //remove navigation bar
        }

        private async void OnCloseButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void OnNewButtonClicked(object sender, EventArgs e)
        {
            try {
                // A null result means no photo came back, for example when the camera is
                // cancelled.
                FileResult result = await MediaPicker.CapturePhotoAsync();
                if (result != null)
                {
                    var stream = await result.OpenReadAsync();

                    // The whole picture is copied into memory because SaveImage takes a byte array
                    // rather than a stream.
                    var memStream = new System.IO.MemoryStream();
                    await stream.CopyToAsync(memStream);
                    byte[] imageBytes = memStream.ToArray();
                    bool ok = await viewModel.SaveImage(imageBytes,result.FileName,true,viewModel.Quality);
                } else {
                    viewModel.ModelStatus = "No Image Captured";
                }
            } catch (Exception ex) {
                viewModel.ModelStatus = "Error:" + ex.Message;
            }
        }

        private async void OnNewButtonClickedOld(object sender, EventArgs e)
        {
            //OLD WAY OF CAPTURING
            CaptureImage newpage = new CaptureImage(viewModel);
            await Navigation.PushAsync(newpage);
        }

        private async void OnGetFromGalleryButtonClicked(object sender, EventArgs e) {            
            try {
                int counter = 0;
                // Keys are file names and values are the image bytes.
                Dictionary<string, Byte[]> NewImage = await PickImageFromGallery();
                if (NewImage != null) {
                    foreach (KeyValuePair<string, Byte[]> kvp in NewImage) {
                        // Entries with an empty name or no bytes are skipped, and they are not
                        // counted.
                        if (kvp.Key != string.Empty && kvp.Value != null && kvp.Value.Count() > 0) {
                            viewModel.ModelStatus = "Saving " + kvp.Key;
                            bool ok = await viewModel.SaveImage(kvp.Value, kvp.Key, true, viewModel.Quality);
                            if (ok) { counter += 1; }
                            // Each message replaces the previous one, so only the last image's
                            // result stays visible.
                            viewModel.ModelStatus = $"{kvp.Key} was {(ok ? "" : "NOT ")}saved.";
                        }
                    }
                    // The summary appears only when two or more images were saved. With one saved
                    // image, that image's own message stays. With three saved images, the status
                    // becomes "3 images saved.".
                    if (counter > 1) { viewModel.ModelStatus = counter.ToString() + " images saved."; }
                } else { 
                    viewModel.ModelStatus = "No Image Chosen";
                }
            } catch(Exception ex) {
                viewModel.ModelStatus = "Error:" + ex.Message;
            }
        }

        private async void OnDeleteButtonClicked(object sender, EventArgs e) {
            try {
                if (viewModel.SelectedImage != null) {
                    // DisplayAlert returns true only when the user taps "Yes".
                    if (await DisplayAlert("Are You Sure?", "Delete " + viewModel.SelectedImage.SourceURL + " ?", "Yes", "No")) {
                        viewModel.ModelStatus = "Deleting " + viewModel.SelectedImage.SourceURL;
                        bool ok = await viewModel.DeleteImage(viewModel.SelectedImage);                        
                        viewModel.ModelStatus = $"Image was {(ok ? "" : "NOT ")}deleted.";
                    }
                } else { await DisplayAlert("Delete", "Please select an image first.", "OK"); }
            } catch (Exception ex) {
                viewModel.ModelStatus = "Error:" + ex.Message;
            }
        }

        /// <summary>
        /// Passes the request to the view model, which returns the images keyed by name.
        /// </summary>
        public async Task<Dictionary<string, byte[]>> GetImageFromGallery() {
            return await viewModel.GetImageFromGallery();
        }

        public async Task<Dictionary<string, byte[]>> PickImageFromGallery() {
            return await viewModel.PickImageFromGallery();
        }

    }
}
