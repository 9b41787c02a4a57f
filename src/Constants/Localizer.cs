using System.Resources;

namespace FieldUpgrade.Constants
{
    public static class Localizer 
    {
        /// <summary>
        /// Assign before creating UpgradeForm; its constructor reads texts from here at once.
        /// </summary>
        public static ResourceManager Strings;
    }
}
