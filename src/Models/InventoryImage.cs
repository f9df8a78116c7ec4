/*
 * Holds one inventory image with its metadata and raw bytes, and exposes the bytes as a
 * Xamarin.Forms ImageSource. Both constructors call InitNew first, which stamps a new ImageID and
 * the current creation and access times.
 */
using System;
using Xamarin.Forms;

using System.Security.Cryptography;


namespace LanvaTix.Models
{
    [Serializable]
    public class InventoryImage
    {
        public string ItemNumber { get; set; }

        public Guid ImageID { get; set; }

        public string SourceURL { get; set; }

        public bool SourcedFromBuyingGroup { get; set; }

        public int Priority { get; set; } //1, 2, 3, etc. For Vendor Reference, this value determines the order in which they are displayed to user when a single reference has multiple images.

        public bool Active { get; set; }

        public string VendorName { get; set; }

        public string VendorReference { get; set; }

        public DateTime CreationDate { get; set; }

        public DateTime LastAccessDate { get; set; }

        public string Description { get; set; }

        public string Description2 { get; set; }

        public string Description3 { get; set; }

        public string Description4 { get; set; }

        public bool StoredLocally { get; set; }

        public byte[] ImageBytes { get; set; }

        public ImageSource Image
        {
            get
            {
                ImageSource imageSource;

                // Null or zero-length bytes give null; otherwise a stream-backed source is built.
                if (ImageBytes != null && ImageBytes.Length > 0)
                {
                    try
                    {
                        // The factory opens a new MemoryStream over ImageBytes each time the
                        // stream is requested, so the same array can be displayed more than once.
                        imageSource = ImageSource.FromStream(() => new System.IO.MemoryStream(ImageBytes));
                    }
                    catch (Exception)
                    {
                        // A failure while building the source yields null rather than an
                        // exception.
                        imageSource = null;
                    }


                }
                else {
                    return null;
                }








                return imageSource;

            }

        }

        public string FileExtension { get; set; }

        public string MemoField { get; set; }


        public InventoryImage()
        {
            InitNew();
        }

        public InventoryImage(string newitemnumber, byte[] newImageBytes)
        {
            InitNew();
            ItemNumber = newitemnumber;
            ImageBytes = newImageBytes;

        }

        /// <summary>
        /// Public, so calling it again gives the object a new ID and resets both dates to now.
        /// </summary>
        public void InitNew()
        {
            this.ImageID = Guid.NewGuid();
            this.LastAccessDate = DateTime.Now;
            this.CreationDate = DateTime.Now;
        }
    }


}
