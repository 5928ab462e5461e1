/*
 * Declares a class whose only member is an empty parameterless constructor, so it holds no state
 * and performs no work.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Devices;
using System.IO.IsolatedStorage;
using System.Windows.Resources;

namespace FunShot.SCamera
{
    public class ShotControl
    {
        public ShotControl()
        {
        }
    }
}
