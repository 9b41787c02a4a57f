/*
 * Fixed file names for readme, version, application, update and OS images and their temporary
 * copies, plus a version-three folder fragment wrapped in backslashes.
 */
namespace FieldUpgrade.Constants {
    public class Filename {
        public const string Readme = "readme.txt";
        public const string Version = "version.txt";
        public const string AppImg = "app.img";
        public const string AppTmp = "app.tmp";
        public const string UpdateImg = "update.img";
        public const string SharkOSImg = "sharkos.img";
        public const string SharkOSTmp = "sharkos.tmp";
        public const string DirectoryVersion3 = @"\Version3\";
    }
}
