/*
 * Resizes images to fit inside a bounding box, and wraps an image as an in-memory upload file.
 * ScaleImage takes its target size from ScaleDimensions, then either asks the image for a
 * thumbnail or resamples it into a new bitmap; in both cases the input image is left as it is.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using System.Web;
using System.Configuration.Provider;

using PelroBex.Util;
using PelroBex.Util.Http;

namespace PelroBex.Util.Drawing
{
    public static class ImageHelper
    {
        public static Size ScaleDimensions(
            int width, 
            int height, 
            int maxWidth, 
            int maxHeight) {
			int widthDiff = width - maxWidth;
			int heightDiff = height - maxHeight;

			// Images already within both limits keep their size, so this only ever shrinks and
			// never enlarges.
			if(widthDiff <= 0 && heightDiff <= 0) return new Size(width, height);

			double scaleBy;
			// The side exceeding its limit by the larger ratio sets the scale: 1000x500 into
			// 400x400 gives 0.4 and 0.8, scale 0.4, result 400x200.
			if((double)maxWidth/(double)width < (double)maxHeight/(double)height) scaleBy = (double)maxWidth/(double)width;
			else scaleBy = (double)maxHeight/(double)height;

			// Casting to int truncates, so a fractional side rounds down.
			return new Size((int)(width*scaleBy), (int)(height*scaleBy));
        }


        public static Image ScaleImage(Image image, int maxWidth, int maxHeight, bool thumbNail) {
            Size scaled = ScaleDimensions(image.Width, image.Height, maxWidth, maxHeight);

			if(thumbNail) {
                return image.GetThumbnailImage(scaled.Width, scaled.Height, new Image.GetThumbnailImageAbort(ThumbnailCallback), IntPtr.Zero);
			}
			else {
                Image scaledImage = new Bitmap(image, new Size(scaled.Width, scaled.Height));
                return scaledImage;
			}
        }

        /// <summary>
        /// GetThumbnailImage requires this abort callback; returning false never asks it to stop.
        /// </summary>
        public static bool ThumbnailCallback() {
            return false;
        }
        
        public static HttpUploadFile GetVirtualUploadFileFromImage(Image image, string name) { 
            ImageFormat format = image.RawFormat;
            // When the raw format's GUID equals this value, JPEG is used as the save format
            // instead.
            if(format.Guid.ToString() == "b96b3caa-0728-11d3-9d7b-0000f81ef32e") 
                format = ImageFormat.Jpeg;
                
            MemoryStream stream = new MemoryStream();
            image.Save(stream, format);
            // Rewound so that whoever reads the upload file starts at the first byte and not at
            // the end of what was written.
            stream.Seek(0, SeekOrigin.Begin);
                
            return new HttpUploadFile(stream, name, name);
        }
    }
}
