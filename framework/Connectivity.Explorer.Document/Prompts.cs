namespace Connectivity.Explorer.Document
{
    /// <summary>The questions the explorer asks its user, which its modules share.</summary>
    public class PromptManager
    {
    }

    /// <summary>The explorer's prompt manager.</summary>
    public static class ExplorerPromptManager
    {
        private static readonly PromptManager s_promptManager = new PromptManager();

        public static PromptManager PromptManager
        {
            get { return s_promptManager; }
        }
    }
}
