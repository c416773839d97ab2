using System;
using System.Collections.Generic;
using System.Linq;
using Connectivity.Request.Foundation.Currency;
using Connectivity.Application.VaultBase;
using Connectivity.Request.Foundation.Requests;
using Connectivity.Services.Item;

namespace Connectivity.Explorer.Item
{
    //Example: PropDefID => {ConstraintType => {CategoryID => PropertyConstraint}}
    public class PropConstraintMgr : Dictionary<long, Dictionary<PropertyConstraintType, Dictionary<long, PropertyConstraint>>>
    {
        static PropConstraintMgr m_instance;
        Dictionary<PropertyConstraintType, Dictionary<long, PropertyConstraint>> m_secondLevelTable;
        Dictionary<long, PropertyConstraint> m_thirdLevelTable;
        
        //The lookup table with ID as the key for faster ID lookup use
        Dictionary<long, PropertyConstraint> m_hashIdToConstraint = new Dictionary<long, PropertyConstraint>();
        
        private enum Operation
        {
            Add,
            Remove,
            Update
        }

        private PropConstraintMgr()
        {
            LoadAllConstraints();
            // The handler is added per instance; each rebuild adds another subscription, and each
            // one clears the cache it belongs to.
            VaultExplorerAppBase.Instance.AppSignin += new EventHandler(OnVaultSignIn);
        }

        public static PropConstraintMgr Instance
        {
            get
            {
                // An empty cache is treated as unloaded, so the first access after sign-in clears
                // the table rebuilds it from the server.
                if (m_instance == null || m_instance.Count == 0)
                {
                    m_instance = new PropConstraintMgr();
                }

                return m_instance;
            }
        }
        
        /// <summary>
        /// Retrieve a property constraint object according to the input
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public PropertyConstraint GetConstraintById(long id)
        {
            // A miss triggers a full reload in case the constraint was added since the last load;
            // an ID still unknown after that returns null, and every such lookup reloads again.
            if (m_hashIdToConstraint.ContainsKey(id) == false)
            {
                Refresh();
            }

            if (m_hashIdToConstraint.ContainsKey(id))
                return m_hashIdToConstraint[id];

            return null;
        }

        /// <summary>
        /// Retrieve all the property constraint failures for the given master ids.
        /// </summary>
        /// <param name="masterIds"></param>
        /// <returns></returns>
        public List<ConstraintFailure>LoadPropConstraintFailuresByMasterIds(List<long> masterIds)
        {
            return ItemServices.Instance.GetPropConstraintFailuresByMasterIds(masterIds);
        }

        /// <summary>
        /// Remove all the constraint data and reload
        /// </summary>
        public void Refresh()
        {
            //Clear the cache structure
            Clear();
            // The ID index is cleared together with the nested tables so the two never disagree
            // after the reload.
            m_hashIdToConstraint.Clear();

            //Reload
            LoadAllConstraints();
        }

        /// <summary>
        /// Load all the item property constraints from the property definitions.
        /// </summary>
        /// <returns></returns>
        private void LoadAllConstraints()
        {
            GetPropertyDefinitions request = new GetPropertyDefinitions("ITEM");

            Connectivity.Common.RequestRuntimeManager.Instance.RequestExecutor.Execute(request);

            PropertyDefinitionDictionary propDefs = request.Result;

            foreach (PropertyDefinition propDef in propDefs.Values)
            {
                List<PropertyConstraint> constraints = propDef.Constraints.GetAllConstraints();

                foreach (PropertyConstraint constraint in constraints)
                {
                    // Only default-category constraints and constraints on item categories are
                    // cached; other entity classes are skipped.
                    if(constraint.EntityCategory.ID == EntityCategory.DefaultCategory.ID || constraint.EntityCategory.AssociatedEntityClass.Id == "ITEM")
                        UpdateCache(constraint, Operation.Add);
                }
            }
        }

        /// <summary>
        /// Update the cache structure with the give entry
        /// </summary>
        /// <param name="constraint"></param>
        /// <param name="operation"></param>
        private void UpdateCache(PropertyConstraint constraint, Operation operation)
        {
            // Removal walks the three levels and stops quietly at the first missing key, so
            // removing an absent constraint is a no-op.
            if (operation == Operation.Remove)
            {
                if (this.ContainsKey(constraint.PropDefID) == false)
                    return;//no such data at all

                
                m_secondLevelTable = this[constraint.PropDefID];

            
                if (m_secondLevelTable.ContainsKey(constraint.ConstraintType) == false)
                    return;//no such data
                
                m_thirdLevelTable = m_secondLevelTable[constraint.ConstraintType];

                
                if (m_thirdLevelTable.ContainsKey(constraint.EntityCategory.ID) == false)
                    return;//no such data
                
                m_thirdLevelTable.Remove(constraint.EntityCategory.ID);

                if (m_hashIdToConstraint.ContainsKey(constraint.ID))
                    m_hashIdToConstraint.Remove(constraint.ID);

                // Empty inner tables are pruned bottom-up, so an empty table never stays at any
                // level and Count reflects real data.
                if (m_thirdLevelTable.Count == 0)
                {
                    m_secondLevelTable.Remove(constraint.ConstraintType);
                }

                if (m_secondLevelTable.Count == 0)
                {
                    Remove(constraint.PropDefID);
                }
            }
            else
            {				
				
				
                //Check if the property definition entry exists.
                if (this.ContainsKey(constraint.PropDefID) == false)
                {
                    Add(constraint.PropDefID,
                        new Dictionary<PropertyConstraintType, Dictionary<long, PropertyConstraint>>());
                }

                m_secondLevelTable = this[constraint.PropDefID];

                //Check if the constraint type exists
                if (m_secondLevelTable.ContainsKey(constraint.ConstraintType) == false)
                {
                    m_secondLevelTable.Add(constraint.ConstraintType, new Dictionary<long, PropertyConstraint>());
                }

                m_thirdLevelTable = m_secondLevelTable[constraint.ConstraintType];

                //Check if the constraint is assoicated with a specific category
                if (m_thirdLevelTable.ContainsKey(constraint.EntityCategory.ID) == false)
                {
                    // Each category holds one constraint per definition and type; a second
                    // constraint for the same triple replaces the first.
                    m_thirdLevelTable.Add(constraint.EntityCategory.ID, constraint);
                }
                else
                {
                    m_thirdLevelTable[constraint.EntityCategory.ID] = constraint;
                }

                //Maintain a hash table with ID as the key for faster ID lookup
                if (m_hashIdToConstraint.ContainsKey(constraint.ID))
                {
                    // The ID index is overwritten rather than added to, so loading the same
                    // constraint twice does not throw.
                    m_hashIdToConstraint[constraint.ID] = constraint;
                }
                else
                {
                    m_hashIdToConstraint.Add(constraint.ID, constraint);
                }
            }
        }

        /// <summary>
        /// Only the nested tables are cleared here; the ID index keeps old entries until the next
        /// Refresh, while Instance sees Count 0 and rebuilds.
        /// </summary>
        private void OnVaultSignIn(object sender, EventArgs e)
        {
            //Remove all constraint data from previous session.
            Clear();
        }
    }
}
