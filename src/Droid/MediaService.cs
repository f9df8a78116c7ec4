/*
 * Implements the shared IMediaService on Android: it resizes image bytes to JPEG, picks an image
 * from the gallery and saves bytes into app-specific media storage. Picking works through
 * MainActivity: GetImageStreamAsync launches a system chooser and stores a TaskCompletionSource on
 * MainActivity.Instance, which OnActivityResult completes. GetImageFromGallery awaits that task
 * and turns the stream into bytes. Saving uses the activity from CrossCurrentActivity, which
 * MainActivity.OnCreate initializes.
 */
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Provider;
using LanvaTix.Droid;
using Plugin.CurrentActivity;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

[assembly: Dependency(typeof(LanvaTix.Droid.MediaService))]
namespace LanvaTix.Droid
{
    public class MediaService : IMediaService
    {
        public byte[] ResizeImage(byte[] imageData, float width, float height, int quality)
        {
            Android.Graphics.Bitmap originalImage = Android.Graphics.BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);
            float newHeight = 0;
            float newWidth = 0;

            int oldHeight = originalImage.Height;
            int oldWidth = originalImage.Width;

            // Scales so the longer side reaches its bound and the other side keeps the aspect
            // ratio: portrait images use only height, landscape or square images only width. For
            // example, 4000x3000 with width 1024 gives a ratio of 3.90625 and a result of
            // 1024x768; 3000x4000 with height 1024 gives 768x1024.
            if (oldHeight > oldWidth)
            {
                newHeight = height;
                float ratio = oldHeight / height;
                newWidth = oldWidth / ratio;
            }
            else
            {
                newWidth = width;
                float ratio = oldWidth / width;
                newHeight = oldHeight / ratio;
            }

            Android.Graphics.Bitmap resizedImage = Android.Graphics.Bitmap.CreateScaledBitmap(originalImage, (int)newWidth, (int)newHeight, false);
            // CreateScaledBitmap can return the source bitmap itself when the size is unchanged,
            // so the original is recycled only when a new bitmap was made.
            if (!resizedImage.Equals(originalImage))
                originalImage.Recycle();

            using (MemoryStream ms = new MemoryStream())
            {
                // Quality is the JPEG quality passed to Compress, from 0 to 100. The scaled bitmap
                // is recycled once its bytes are in the stream.
                resizedImage.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, quality, ms);
                resizedImage.Recycle();
                return ms.ToArray();
            }
        }

        private Android.Content.Context CurrentContext => CrossCurrentActivity.Current.Activity;

        public async Task<System.Collections.Generic.Dictionary<string, byte[]>> GetImageFromGallery()
        {
            var result = await GetImageStreamAsync();
            if (result == null)
            {
                return null;
            }
            foreach (var stream in result)
            {
                Stream imageStream = stream.Value;
                string uri = stream.Key;
                // Returns the first entry whose stream is non-empty, as a one-entry dictionary
                // keyed by its URI. Null comes back when the pick was cancelled or every stream
                // was empty.
                if (imageStream != null)
                {
                    using (MemoryStream memStream = new MemoryStream())
                    {
                        imageStream.CopyTo(memStream);

                        if (memStream != null && memStream.Length > 0)
                        {
                            Dictionary<string, byte[]> retval = new Dictionary<string, byte[]>();
                            retval.Add(uri, memStream.ToArray());
                            return retval;
                        }
                    }
                }

            }
            return null;
        }

        public Task<System.Collections.Generic.Dictionary<string, Stream>> GetImageStreamAsync()
        {

            // Define the Intent for getting images
            Intent intent = new Intent();
            intent.SetType("image/*");
            intent.SetAction(Intent.ActionGetContent);

            // Start the picture-picker activity (resumes in MainActivity.cs)
            MainActivity.Instance.StartActivityForResult(
                Intent.CreateChooser(intent, "Select Picture"),
                MainActivity.PickImageId);

            // Save the TaskCompletionSource object as a MainActivity property
            MainActivity.Instance.PickImageTaskCompletionSource = new TaskCompletionSource<Dictionary<string, Stream>>();

            // Return Task object
            return MainActivity.Instance.PickImageTaskCompletionSource.Task;
        }

        public async Task<bool> SaveImageToGallery(byte[] imageByte, string filename)
        {
            Java.IO.File[] MediaDir = CurrentContext.GetExternalMediaDirs();
            // Writes into the first external media directory returned for the app, overwriting any
            // file of the same name. Returns false without writing when no directory is available.
            if (MediaDir.Count() > 0)
            {
                string PicturesDirectory = System.IO.Path.Combine(MediaDir[0].ToString(), filename);

                await File.WriteAllBytesAsync(PicturesDirectory, imageByte);

                string[] paths = new string[] { PicturesDirectory };
                // Asks the media scanner to index the new file so that gallery apps can list it;
                // the scan is not awaited.
                Android.Media.MediaScannerConnection.ScanFile(CurrentContext, paths, null, null);

                return true;
            }
            else
            {
                return false;
            }


        }
    }
}
