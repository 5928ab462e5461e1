using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Devices;
using System.IO.IsolatedStorage;
using System.Windows.Resources;
using SharpGIS;

namespace FunShot.SCamera
{
    /// <summary>
    /// Has no members beyond an empty public constructor.
    /// </summary>
    public class ShotControl
    {
        public ShotControl()
        {
        }
    }
}
