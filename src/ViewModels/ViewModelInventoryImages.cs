/*
 * Manages the picture list of one inventory item. It loads the item's images from the data layer,
 * adds new ones from raw bytes, deletes them, and passes gallery reads and writes through. Setting
 * InvItem starts a background reload, and each add or delete reloads the list afterwards so Images
 * follows the stored set. Caught failures become an "Error:" ModelStatus with a false or null
 * result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LanvaTix.Data;
using LanvaTix.Models;
using Plugin.SimpleAudioPlayer;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LanvaTix.ViewModels
{
    public class ViewModelInventoryImages : ViewModelBaseWithData
    {
        private List<InventoryImage> images = new List<InventoryImage>();
        private InventoryItemPlus invItem;
        private InventoryImage selectedImage;
        /// <summary>
        /// Starts at 50; SaveImage takes its own quality argument rather than reading this
        /// property.
        /// </summary>
        private int quality = 50;
        private DataLayer dataSource;

        /// <summary>
        /// Both arguments must be non-null. The repo is also kept in dataSource, which every data
        /// call in this class uses.
        /// </summary>
        public ViewModelInventoryImages(DataLayer repo, InventoryItemPlus inventoryItem, INavigation mainPageNav) : base(repo, mainPageNav)
        {
            if (repo == null)
            {
                throw new ArgumentException("Cannot create Image view model with null data layer");
            }
            if (inventoryItem == null)
            {
                throw new ArgumentException("Cannot create Image view model with null Inventory Item");
            }
            dataSource = repo;
            InvItem = inventoryItem;
        }
        public InventoryItemPlus InvItem
        {
            get
            {
                return invItem;
            }
            set
            {
                // Setting null keeps the earlier item in invItem but empties Images.
                if (value != null)
                {
                    invItem = value;
                    // The reload runs on a worker thread and is not awaited, so Images may still
                    // be empty when the constructor returns.
                    Task.Run(() => { return RefreshImages().Result; });
                }
                else
                {
                    Images = new List<InventoryImage>();
                }
            }
        }
        public List<InventoryImage> Images
        {
            get
            {
                return images;
            }
            set
            {
                images = value;
                OnPropertyChanged(nameof(Images));
            }
        }
        public InventoryImage SelectedImage
        {
            get
            {
                return selectedImage;
            }
            set
            {
                selectedImage = value;
                OnPropertyChanged(nameof(SelectedImage));
            }
        }
        public int Quality
        {
            get
            {
                return quality;
            }
            set
            {
                quality = value;
                OnPropertyChanged(nameof(Quality));
            }
        }
        public async Task<bool> RefreshImages()
        {
            if (InvItem != null)
            {
                Images = await dataSource.ImagesbyItemNumber(InvItem.ItemNumber);
            }
            else
            {
                Images = new List<InventoryImage>();
            }
            ModelStatus = images.Count.ToString() + " images";
            return true;
        }

        /// <summary>
        /// With resize set, the bytes go through the platform media service with bounds 1024 by 768
        /// and the given quality before InvImage wraps them. The stored result decides the return
        /// value, and the list is reloaded whether or not the save succeeded, unless saving throws.
        /// </summary>
        public async Task<bool> SaveImage(byte[] bytes, string sourceURL, bool resize, int quality)
        {
            try
            {
                byte[] theBytes;
                if (resize)
                {
                    theBytes = DependencyService.Get<IMediaService>().ResizeImage(bytes, 1024, 768, quality);
                }
                else
                {
                    theBytes = bytes;
                }
                bool success = await dataSource.SaveInventoryImage(InvImage(InvItem, theBytes, sourceURL, ""));
                await RefreshImages();
                return success;
            }
            catch (Exception e)
            {
                ModelStatus = "Error:" + e.Message;
            }
            return false;
        }

        /// <summary>
        /// The list is reloaded after the delete call whatever its result; a thrown error skips the
        /// reload.
        /// </summary>
        public async Task<bool> DeleteImage(InventoryImage img)
        {
            try
            {
                bool success = await dataSource.DeleteInventoryImage(img);
                await RefreshImages();
                return success;
            }
            catch (Exception e)
            {
                ModelStatus = "Error:" + e.Message;
            }
            return false;
        }
        public async Task<bool> SaveImageToGallery(byte[] bytes, string sourceURL)
        {
            try
            {
                bool success = await dataSource.SaveImageToGallery(bytes, sourceURL);
                ModelStatus = success ? "Saved" : "Not Saved";
                return success;
            }
            catch (Exception e)
            {
                ModelStatus = "Error:" + e.Message;
            }
            return false;
        }

        /// <summary>
        /// Returns null when the gallery read throws, with the message in ModelStatus.
        /// </summary>
        public async Task<Dictionary<string, byte[]>> GetImageFromGallery()
        {
            try
            {
                Dictionary<string, byte[]> data = await dataSource.GetImageFromGallery();
                return data;
            }
            catch (Exception e)
            {
                ModelStatus = "Error:" + e.Message;
            }
            return null;
        }
        public async Task<Dictionary<string, byte[]>> PickImageFromGallery()
        {
            try
            {
                return await dataSource.PickImageFromGallery();
            }
            catch (Exception e)
            {
                ModelStatus = "Error:" + e.Message;
            }
            return null;
        }
        /// <summary>
        /// Wraps the bytes as an active .jpg image of the item. An empty or whitespace description
        /// falls back to sourceURL, so description "" with source "cam" gives description "cam".
        /// </summary>
        public InventoryImage InvImage(InventoryItemPlus item, byte[] bytes, string sourceURL, string Description)
        {
            if (bytes == null)
            {
                throw new ArgumentException("Create Inv Image error. Bytes are null");
            }
            if (item == null)
            {
                throw new ArgumentException("Create Inv Image error. Item is null");
            }

            var img = new InventoryImage();
            img.ItemNumber = item.ItemNumber;
            img.Active = true;
            img.CreationDate = DateTime.Now;
            img.SourceURL = sourceURL;
            if (string.IsNullOrWhiteSpace(Description))
            {
                Description = img.SourceURL;
            }
            img.Description = Description;
            img.FileExtension = ".jpg";
            img.ImageBytes = bytes;
            return img;
        }
    }
}
