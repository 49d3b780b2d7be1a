namespace Quaronix.Flex
{
    /// <summary>
    /// The desktop platform's content loader; it loads only the shared content.
    /// </summary>
    public class DesktopContentLoader : ContentLoader
    {
    }

    /// <summary>
    /// The desktop platform's game, started from the command line.
    /// </summary>
    public class DesktopApp : App
    {
        /// <summary>
        /// Called from the App constructor, before this class's fields are set, so the loader is
        /// made here rather than kept in a field.
        /// </summary>
        protected override ContentLoader GetContentLoader()
        {
            return new DesktopContentLoader();
        }

        /// <summary>
        /// -f, /f, -fullscreen or /fullscreen starts the game full screen.
        /// </summary>
        public static void Main(string[] args)
        {
            using (var app = new DesktopApp())
            {
                app.SetVideoArgs(args);
                app.Run();
            }
        }
    }
}
