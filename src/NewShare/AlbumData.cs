/*
 * Builds an album record from an XML element by copying the id attribute and the title and
 * photoCount child elements as plain strings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace FunShot.NewShare
{
    public class AlbumData
    {
        #region 프로퍼티

        public String ID { get; set; }
        public String Title { get; set; }
        public String PhotoCount { get; set; }

        #endregion

        public AlbumData(XElement element)
        {
            // A null element, or a missing attribute or child element, leaves the matching
            // property null instead of throwing.
            if (element != null)
            {
                if (element.Attribute("id") != null)
                    this.ID = element.Attribute("id").Value;
                if (element.Element("title") != null)
                    this.Title = element.Element("title").Value;
                if (element.Element("photoCount") != null)
                    this.PhotoCount = element.Element("photoCount").Value;
            }
        }
    }
}
