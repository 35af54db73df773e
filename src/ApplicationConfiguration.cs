namespace SantaKey
{
    /// <summary>
    /// Application bootstrap: what the .NET 6+ generator writes, which net48 does not have
    /// </summary>
    internal static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}
