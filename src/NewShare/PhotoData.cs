/*
 * Holds one photo to share: its text fields and the media-library Picture. It is filled either
 * through the empty constructor and setters or all at once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Xna.Framework.Media;

namespace FunShot.NewShare
{
    public class PhotoData
    {
        #region 프로퍼티

        public String Name { get; set; }
        public String Title { get; set; }
        public String Content { get; set; }
        public String AlbumName { get; set; }
        public Picture Photo { get; set; }

        #endregion

        public PhotoData() { }
        /// <summary>
        /// Assigns each argument to its property without checks, so null arguments stay null.
        /// </summary>
        public PhotoData(string name, string title, string content, string albumName, Picture photo)
        {
            this.Name = name;
            this.Title = title;
            this.Content = content;
            this.AlbumName = albumName;
            this.Photo = photo;
        }
    }
}
