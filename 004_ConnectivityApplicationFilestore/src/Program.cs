using System;

namespace Connectivity.Application.FilestoreConsole
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            // The application is disposed once Run returns, even if Run throws.
            using (var application = new ApplicationClass())
                application.Run();
        }
    }
}
