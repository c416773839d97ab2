using Connectivity.Explorer.Framework;

namespace Connectivity.Application.FilestoreConsole
{
    /// <summary>
    /// Because we have both Vault and Folder entities we put them in one container.
    /// This allows for helper methods and more code reuse.
    /// </summary>
    interface IBrowseInfo : IExplorerTreenode
    {
        // Get the explorer command line argument based on this browse info type.
        string ExplorerCommandLine { get; }

        // Unified existance check for both first class objects in Vault: File and Folder.
        bool Exists { get; }

        // The full path to this element (Folder or File), useful to locate the object and to print a human readable path into the message bar.
        string FullPath { get; }
    }
}
