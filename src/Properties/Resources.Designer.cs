namespace CircleReaderUpdateTool.Properties
{
    using System.Drawing;
    using System.Resources;

    /// <summary>
    /// Typed access to the images in Properties/Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager _resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                {
                    _resourceManager = new ResourceManager("CircleReaderUpdateTool.Properties.Resources", typeof(Resources).Assembly);
                }
                return _resourceManager;
            }
        }

        internal static Bitmap sytemex_logo
        {
            get { return (Bitmap)ResourceManager.GetObject("sytemex_logo"); }
        }

        internal static Bitmap ok_icon
        {
            get { return (Bitmap)ResourceManager.GetObject("ok_icon"); }
        }

        internal static Bitmap error_icon
        {
            get { return (Bitmap)ResourceManager.GetObject("error_icon"); }
        }

        internal static Bitmap information_icon
        {
            get { return (Bitmap)ResourceManager.GetObject("information_icon"); }
        }
    }
}
