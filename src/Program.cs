namespace SantaKey
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // To customize application configuration such as set high DPI settings or default font,
            // see https://aka.ms/applicationconfiguration.
            ApplicationConfiguration.Initialize();
            // If the process is not elevated, FormMain's constructor exits before Run is reached.
            Application.Run(new FormMain());
        }
    }
}
