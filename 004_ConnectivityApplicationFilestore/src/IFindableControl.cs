namespace Connectivity.Application.FilestoreConsole
{
    /// <summary>
    /// This interface allows users to do find a text in controls such as RichTextBox and ListView.
    /// </summary>
    public interface IFindableControl
    {
        /// <summary>
        /// searchDirectionDown selects a forward search; false searches backward.
        /// </summary>
        void Find(string searchText, bool matchCase, bool searchDirectionDown);
    }
}
