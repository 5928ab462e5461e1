using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace FunShot.NewShare
{
    /// <summary>
    /// Album entry read from one XML element; every field stays as text, PhotoCount included, so
    /// callers parse it themselves.
    /// </summary>
    public class AlbumData
    {
        #region 프로퍼티

        public String ID { get; set; }
        public String Title { get; set; }
        public String PhotoCount { get; set; }

        #endregion

        public AlbumData(XElement XmlElement)
        {
            // A null element or any missing id, title or photoCount node leaves that property null
            // instead of throwing.
            if (XmlElement != null)
            {
                if (XmlElement.Attribute("id") != null)
                    this.ID = XmlElement.Attribute("id").Value;
                if (XmlElement.Element("title") != null)
                    this.Title = (System.String)XmlElement.Element("title").Value;
                if (XmlElement.Element("photoCount") != null)
                    this.PhotoCount = (System.String)XmlElement.Element("photoCount").Value;
            }
        }
    }
}
