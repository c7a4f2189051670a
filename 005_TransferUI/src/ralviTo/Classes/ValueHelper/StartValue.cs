/*
 * Fixed values of the program's start.
 */
namespace ralviTo.Classes.ValueHelper
{
    public static class StartValue
    {
        /// <summary>
        /// How long the splash window stays before the main window opens.
        /// </summary>
        public const int SplashMilliseconds = 1500;
    }
}
