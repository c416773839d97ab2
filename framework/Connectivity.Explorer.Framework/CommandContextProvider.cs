using System.Windows.Forms;

namespace Connectivity.Explorer.Framework
{
    /// <summary>
    /// A control or window whose commands work on what it shows rather than on the shell's: the
    /// commands chosen while the focus is inside it get its active control and its selection. The
    /// nearest one around the focused control counts.
    /// </summary>
    public interface ICommandContextProvider
    {
        /// <summary>The commands' active control; null leaves the focused control.</summary>
        object GetActiveControl(Control focused);

        /// <summary>The selection the commands work on; null leaves the shell's.</summary>
        ExplorerSelectionSet SelectionSet { get; }
    }
}
