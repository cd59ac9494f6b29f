namespace HL7ServiceConfiguration.Properties
{
    /// <summary>
    /// Strongly typed access to Resources.resx
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("HL7ServiceConfiguration.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Icon settings
        {
            get { return (global::System.Drawing.Icon)ResourceManager.GetObject("settings"); }
        }

        internal static global::System.Drawing.Bitmap StartService
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("StartService"); }
        }

        internal static global::System.Drawing.Bitmap StopService
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("StopService"); }
        }
    }
}
