using FunShot.Resources;

namespace FunShot
{
    /// <summary>
    /// Provides access to string resources.
    /// </summary>
    public class LocalizedStrings
    {
        public LocalizedStrings()
        {
        }

        /// <summary>
        /// A single static instance is shared by every LocalizedStrings object, so bindings from
        /// any page read the same resources.
        /// </summary>
        private static Resource localizedresource = new Resource();

        public Resource LocalizedResources { get { return localizedresource; } }
    }
}
