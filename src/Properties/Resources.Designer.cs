namespace LantekUpgrade.Properties
{
    /// <summary>
    /// A strongly-typed resource class for looking up the program's images.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("LantekUpgrade.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap ideallogo
        {
            get
            {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("ideallogo")));
            }
        }
    }
}
