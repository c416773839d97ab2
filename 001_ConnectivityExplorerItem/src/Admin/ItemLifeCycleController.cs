/*
 * Builds the lifecycle editing data for items from the definitions that LifeCycleServices returns
 * when the controller is constructed. GetLifeCycleExtDefs turns each definition's successor list
 * into one transition row with localized state names, a description and a hint. The four action
 * entries carry bit values (8, 16 and 32, plus 0) that GetActionDescription reads back and
 * SetLifeCycleTransitionAction merges into a transition's stored action value. Reads and writes of
 * transition actions go straight to LifeCycleServices, keyed by the from and to state IDs.
 */
using System;
using System.Collections.Generic;
using Connectivity.Services.Item;
using Connectivity.Services.LifeCyclesAndRevisions;

namespace Connectivity.Explorer.Item.Admin
{
    public class ItemLifeCycleController : ILifeCycleController
    {
        /// <summary>
        /// Each definition acts both as a source state and as the lookup table for successor names.
        /// </summary>
        private List<LifeCycleDefinition> m_definitions;
        private List<LifeCycleDefEx> m_defExtensions;
        private List<String> m_defNames;
        private List<ILifeCycleAction> m_actions;

        #region ILifeCycleController Members

        public ItemLifeCycleController()
        {
            m_definitions = LifeCycleServices.Instance.GetAllLifeCycleDefs();

            // The ids 8, 16 and 32 are separate bits that together make the mask 56 used below.
            // The entry with id 0 shares its resource text with the default in
            // GetActionDescription.
            m_actions = new List<ILifeCycleAction>(4);

            LifeCycleAction action = new LifeCycleAction(8L, Resource.IDS_LIFECYCLEEDITDIALOG_ACTION_GRIDCOLUMN_VALUE1);
            m_actions.Add(action);

            action = new LifeCycleAction(16L, Resource.IDS_LIFECYCLEEDITDIALOG_ACTION_GRIDCOLUMN_VALUE2);
            m_actions.Add(action);

            action = new LifeCycleAction(32L, Resource.IDS_LIFECYCLEEDITDIALOG_ACTION_GRIDCOLUMN_VALUE3);
            m_actions.Add(action);

            action = new LifeCycleAction(0L, Resource.IDS_LIFECYCLEEDITDIALOG_ACTION_GRIDCOLUMN_VALUE4);
            m_actions.Add(action);
        }

        public List<String> GetLifeCycleDefNames()
        {
            return m_defNames;
        }

        public List<LifeCycleDefEx> GetLifeCycleExtDefs(string defName)
        {
            // The list is built on the first call and the same instance is returned on every later
            // call, whatever name is passed.
            if(m_defExtensions != null)
            {
                return m_defExtensions;
            }

            m_defExtensions = new List<LifeCycleDefEx>();

            if(m_definitions.Count == 0)
            {
                return m_defExtensions;
            }

            // One row is made per pair of state and successor ID, so a state with three successors
            // gives three rows.
            for(int i=0; i<m_definitions.Count; i++)
            {
                for(int j=0; j<m_definitions[i].SuccessorStateIDs.Length; j++)
                {
                    LifeCycleDefEx lifeCycleDefEx = new LifeCycleDefEx();
                    lifeCycleDefEx.FromState = m_definitions[i].Name;
                    lifeCycleDefEx.FromStateId = m_definitions[i].Id;
                    // Scans all definitions for the successor's ID. If several match, the last
                    // match sets ToState. If none matches, ToState keeps its initial value.
                    foreach(ILifeCycleState temp in m_definitions)
                    {
                        if(temp.Id == m_definitions[i].SuccessorStateIDs[j])
                        {
                            lifeCycleDefEx.ToState = temp.Name;
                        }
                    }
                    lifeCycleDefEx.ToStateId = m_definitions[i].SuccessorStateIDs[j];
                    String fromState = null;
                    String toState = null;

                    // The state named "Work In Progress" is shown with a resource string, and
                    // other names are shown as stored.
                    if(lifeCycleDefEx.FromState == "Work In Progress")
                    {
                        fromState = Resource.IDS_LIFECYCLEDIALOG_DESCRIPTION_GRIDCOLUMN_VALUE4;
                    }
                    else
                    {
                        fromState = lifeCycleDefEx.FromState;
                    }

                    if(lifeCycleDefEx.ToState == "Work In Progress")
                    {
                        toState = Resource.IDS_LIFECYCLEDIALOG_DESCRIPTION_GRIDCOLUMN_VALUE4;
                    }
                    else
                    {
                        toState = lifeCycleDefEx.ToState;
                    }

                    // The line break is passed as the first format argument, so the resource text
                    // decides where it appears.
                    lifeCycleDefEx.Description = String.Format(Resource.IDS_LIFECYCLEDIALOG_DESCRIPTION_GRIDCOLUMN_VALUE1, "\r\n", fromState, toState);

                    lifeCycleDefEx.SetHintLabel(String.Format(Resource.IDS_LIFECYCLEDIALOG_DESCRIPTION_GRIDCOLUMN_VALUE2, fromState, toState));
                    lifeCycleDefEx.LifecycleType = Resource.IDS_LIFECYCLEDIALOG_LIFECYCLETYPE_GRIDCOLUMN_VALUE;
                    m_defExtensions.Add(lifeCycleDefEx);

                }
            }
            return m_defExtensions;

        }

        public List<ILifeCycleAction> GetLifeCycleActions()
        {
            return m_actions;
        }

        /// <summary>
        /// Gets life cycle action description.
        /// </summary>
        /// <param name="actionID"></param>
        /// <returns></returns>
        public string GetActionDescription(long actionID)
        {
            // pick up the mask to extract action from    
            long MASK = 56L;

            // Only the bits 8, 16 and 32 are kept. For example, 25 becomes 24, which matches no
            // entry and falls back to the default, while 17 becomes 16 and gives the second
            // action's name.
            long action = actionID & MASK;

            // look up the action name from the action ID
            string actionDescription = Resource.IDS_LIFECYCLEEDITDIALOG_ACTION_GRIDCOLUMN_VALUE4;

            foreach (ILifeCycleAction actionVal in m_actions)
            {
                if(actionVal.Id == action)
                {
                    actionDescription = actionVal.Name;
                    break;
                }
            }

            return actionDescription;
        }

        public void SetLifeCycleTransitionAction(LifeCycleDefEx transitionDef, long oldAction, long action)
        {
            // 65479 is 65535 minus 56, so the 8, 16 and 32 bits and any bits above the low 16 are
            // cleared from oldAction before the new action is ORed in. For example, oldAction 9
            // and action 16 give (9 & 65479) | 16 = 17.
            long momask = 65479L;

            long actionID = momask & oldAction | action;
            LifeCycleServices.Instance.SetLifeCycleTransitionAction(transitionDef.FromStateId,transitionDef.ToStateId, actionID);
        }

        public long GetLifeCycleTransitionAction(LifeCycleDefEx transitionDef)
        {
            return LifeCycleServices.Instance.GetLifeCycleTransitionAction(transitionDef.FromStateId, transitionDef.ToStateId);
        }
        #endregion
    }
}
