/*
 * Looks up drawable resources by file name and loads them, optionally scaled to a given pixel
 * size. It uses ImageDecoder from API 28 and ContextCompat below that.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using AndroidX.Core.Content;

namespace Veltelio.NextOfKin.Droid
{
    internal static class Image
    {
        public static int GetDrawableResource(Context context, string fileName)
        {
            // Everything from the first dot on is dropped, so "alarm.png" becomes "alarm".
            // GetIdentifier returns 0 when no drawable has that name.
            var cleanedFileName = fileName.Split('.') [0];
            return context.Resources.GetIdentifier(cleanedFileName, "drawable", context.PackageName);
        }

        public static Drawable GetDrawable(Context context, string fileName)
        {
            Drawable drawable;
            var resourceId = GetDrawableResource(context, fileName);

            if ((int)Build.VERSION.SdkInt >= 28)
            {
                drawable = ImageDecoder.DecodeDrawable(ImageDecoder.CreateSource(context.Resources, resourceId));
            }
            else
            {
                drawable = ContextCompat.GetDrawable(context, resourceId);
            }

            return drawable;
        }

        public static Drawable GetDrawable(Context context, string fileName, int width, int height)
        {
            var drawable = GetDrawable(context, fileName);
            // The drawable must be a BitmapDrawable, otherwise the cast throws. The bitmap is
            // scaled with filtering and wrapped in a new drawable.
            var bitmap = Bitmap.CreateScaledBitmap(((BitmapDrawable)drawable).Bitmap, width, height, true);
            return new BitmapDrawable(context.Resources, bitmap);
        }
    }
}
