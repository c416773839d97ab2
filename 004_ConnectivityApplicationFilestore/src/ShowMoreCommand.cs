/*
 * Runs the show-more action on a selected log group and enables the command only while that group
 * reports it can show more.
 */
using Connectivity.Explorer.Framework;


namespace Connectivity.Application.FilestoreConsole
{
    public class ShowMoreCommand : ExplorerCommand
    {
        public override void OnExecute(ExplorerCommandContext context)
        {
            if (context.NavSelectionSet == null)
            {
                return;
            }

            LogGroup group = context.NavSelectionSet.GetSingleSelection() as LogGroup;
            // Both conditions are needed; a group that cannot show more is left unchanged.
            if ((group != null) && group.CanShowMore)
            {
                group.ShowMore();
            }
        }

        public override void OnUpdate(ExplorerCommandContext context, ref ExplorerCommand.CommandState commandState)
        {
            if (context.NavSelectionSet == null)
            {
                return;
            }
            LogGroup group = context.NavSelectionSet.GetSingleSelection() as LogGroup;
            // Any other selection hides and disables the item; a log group keeps it visible and
            // ties Enabled to CanShowMore.
            if (group != null)
            {
                commandState.Visible = true;
                commandState.Enabled = group.CanShowMore;
            }
            else
            {
                commandState.Visible = false;
                commandState.Enabled = false;
            }
        }
    }
}
