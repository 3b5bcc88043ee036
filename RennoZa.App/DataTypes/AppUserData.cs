/*
 * Holds a user's avatar loaded from an image file, plus a square thumbnail made from it. Setting
 * AvatarPath loads both bitmaps; a null or empty path, or any load failure, clears both bitmaps
 * and the path.
 */
using System;

using System.Drawing;

namespace RennoZa.App.DataTypes
{
    internal class AppUserData
    {
        public static int THUMB_SIZE = 40;

        public String AvatarPath
        {
            get
            { 
                return avatarPath; 
            }
            set
            {
                if (String.IsNullOrEmpty(value)) {
                    avatarBitmap = null;
                    thumbBitmap = null;
                    avatarPath = "";
                    return;
                }

                avatarPath = value;

                try {
                    // The bitmap is copied and the loaded one disposed, so GDI+ no longer holds
                    // the source file open.
                    using (Bitmap loadBitmap = new Bitmap(avatarPath))
                    {
                        avatarBitmap = new Bitmap(loadBitmap);
                    }
                    // Scaled to THUMB_SIZE by THUMB_SIZE (40×40) without keeping the aspect ratio.
                    thumbBitmap = new Bitmap(avatarBitmap, THUMB_SIZE, THUMB_SIZE);
                }
                catch {
                    avatarBitmap = null;
                    thumbBitmap = null;
                    avatarPath = "";
                }
            }
        }

        protected String avatarPath = "";

        public Bitmap avatarBitmap;
        public Bitmap thumbBitmap;

        public AppUserData()
        {
        }

        public Bitmap AvatarBitmap
        {
            get
            {
                return avatarBitmap;
            }
        }

        public Bitmap ThumbBitmap
        {
            get
            {
                return thumbBitmap;
            }
        }
    }
}
