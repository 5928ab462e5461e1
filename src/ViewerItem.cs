/*
 * Wraps one saved picture, found by its media library index, and loads its bitmap on demand.
 * GetImage decodes the picture once and returns the cached bitmap after that. ClearImage drops the
 * cache, so the next GetImage reads the picture again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework.Media;

namespace FunShot
{
    /// <summary>
    /// class ViewerControl 의 Item 클래스입니다
    /// </summary>
    public class ViewerItem
    {
        public ViewerItem(Int32 Index)
        {
            nIndex = Index;
        }

        private BitmapImage bmpImage;
        private Int32 nIndex;

        /// <summary>
        /// 이미지를 로드 합니다.
        /// </summary>
        /// <returns>로드한 이미지</returns>
        public BitmapSource GetImage(MediaLibrary ml)
        {
            if (bmpImage == null)
            {
                bmpImage = new BitmapImage();
                // None turns off delayed creation, so the bitmap is decoded when its source is
                // set.
                bmpImage.CreateOptions = BitmapCreateOptions.None;

                // With a null library an empty bitmap is cached and returned, and it stays cached
                // until ClearImage is called.
                if (ml != null)
                {
                    using System.IO.Stream image = ml.SavedPictures[nIndex].GetImage();
                    bmpImage.SetSource(image);
                }
            }

            return bmpImage; 
        }

        public Int32 GetMediaLibraryIndex()
        {
            return nIndex;
        }

        public void ClearImage()
        {
            if (bmpImage != null)
            {
                bmpImage = null;
            }
        }
    }
}
