namespace ModalityWorklistViewer.Properties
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
                    resourceMan = new global::System.Resources.ResourceManager("ModalityWorklistViewer.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap Collapse
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("Collapse"); }
        }

        internal static global::System.Drawing.Bitmap Expand
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("Expand"); }
        }
    }
}
