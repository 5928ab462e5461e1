/*
 * Describes one share site: which features it supports, the login state kept for it, and an icon
 * path derived from its ID.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace FunShot.NewShare
{
    public class SiteData
    {
        #region 프로퍼티

        public String ID { get; set; }
        public String Name { get; set; }
        public String Icon
        {
            get
            {
                // The path is rebuilt from ID on each read, so ID "x" gives
                // "/Images/share.logo.x.png".
                return "/Images/share.logo." + ID + ".png";
            }
        }
        public Boolean IsOAuthLogin { get; set; }
        public Boolean IsSupportTitle { get; set; }
        public Boolean IsSupportContents { get; set; }
        public Boolean IsSupportAlbum { get; set; }

        public String UserID { get; set; }
        public Boolean IsKeepLogin { get; set; }
        #endregion
    }
}
