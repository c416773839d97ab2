// Stand-in for the external account sign-in, which cannot be had here: its dialog is always
// cancelled, which the callers handle.
using System;

namespace Autodesk.Connectivity.WebServices
{
    public interface IAutodeskAccount
    {
        string AccountEmail { get; }
    }

    public static class AutodeskAccount
    {
        /// <summary>Shows the external sign-in over the window given; null when cancelled.</summary>
        public static IAutodeskAccount Login(IntPtr parentWindow)
        {
            return null;
        }
    }
}
