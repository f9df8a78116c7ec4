/*
 * Drives a camera page: the slider, flash switch and two option switches configure a CameraView
 * and two flags, the button fires the shutter, and the capture handler passes the image bytes to
 * the view model, which either saves them to the gallery or saves them with optional resizing and
 * the view model's quality. The shutter and zoom controls are enabled only while the camera
 * reports itself available.
 */
using System;
using LanvaTix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.CommunityToolkit.ObjectModel;
using System.Drawing;
using LanvaTix.Models;

namespace LanvaTix
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CaptureImage : ContentPage
	{
		private ViewModelInventoryImages viewModel;
		/// <summary>
		/// Both flags are read only when a capture arrives, so toggling between shutter press and
		/// capture affects that image.
		/// </summary>
		private bool saveInGallery = false;
		private bool resizePhotos = true;
		public CaptureImage(ViewModelInventoryImages viewModel)
		{
			InitializeComponent();

			zoomLabel.Text = String.Format("Zoom: {0}", zoomSlider.Value);
			this.viewModel = viewModel;
		}
		private void ZoomSlider_ValueChanged(object sender, ValueChangedEventArgs e)
		{
			cameraView.Zoom = (float)zoomSlider.Value;
			zoomLabel.Text = String.Format("Zoom: {0}", Math.Round(zoomSlider.Value));
		}


		private void FlashSwitch_Toggled(object sender, ToggledEventArgs e)
		{
			cameraView.FlashMode = e.Value ? CameraFlashMode.On : CameraFlashMode.Off;
		}

		private void ResizeSwitch_Toggled(object sender, ToggledEventArgs e)
		{
			resizePhotos = e.Value;
		}

		private void SaveInGallerySwitch_Toggled(object sender, ToggledEventArgs e)
		{
			saveInGallery = e.Value;
		}

		private void DoCameraThings_Clicked(object sender, System.EventArgs e)
		{
			cameraView.Shutter();
		}

		private void CameraView_OnAvailable(object sender, bool e)
		{
			if (e)
			{
				// I dont know why sometimes the Zoom value is
				// set def of what Maximum was set

				zoomSlider.Value = cameraView.Zoom;
				var maxZoom = cameraView.MaxZoom;
				// Keeps Maximum above Minimum, e.g. Minimum 1 and MaxZoom 1 gives Maximum 2, so
				// the slider range never collapses.
				if(maxZoom > zoomSlider.Minimum &&
				  maxZoom > zoomSlider.Value)
				{
					zoomSlider.Maximum = maxZoom;
				}
				else
				{
					zoomSlider.Maximum = zoomSlider.Minimum + 1;
				}
			}
			doCameraThings.IsEnabled = e;
			zoomSlider.IsEnabled = e;
		}
		
		private async void CameraView_MediaCaptured(object sender, MediaCapturedEventArgs e)
		{
			try
			{
				// The stub has one-second resolution, so captures within the same second get the
				// same name.
				var fnstub = "Mobile_" + DateTime.Now.ToString("yyyyMMddHHmmss");

				bool saved;
				if (saveInGallery)
				{
					saved = await viewModel.SaveImageToGallery(e.ImageData, fnstub + ".jpg");
				}
				else
					saved = await viewModel.SaveImage(e.ImageData, fnstub, resizePhotos, viewModel.Quality);
				viewModel.ModelStatus = String.Format("Image {0} saved in {1}", saved ? "" : "not", saveInGallery ? "gallery" : "CashierPRO");
			}
			catch (Exception ex)
			{
				// Any exception from either save path lands here and is shown to the user.
				viewModel.ModelStatus = "Error";
				await DisplayAlert("Error:", ex.Message, "OK");
			}
		}
	}
}
