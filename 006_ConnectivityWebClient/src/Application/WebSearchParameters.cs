/*
 * Holds the criteria for one search: text conditions, folder locations, and flags for latest-only
 * results, subfolders and folder mode. The copy constructor copies each list. The property getters
 * differ in whether callers receive the live list or a copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Connectivity.Common.ServiceObjects;
using Connectivity.Services.Document;

using Connectivity.WebClient.Framework;

namespace Connectivity.WebClient.Application
{
    /// <summary>
    /// WebSearchParameters.
    /// </summary>
    [Serializable]
    public class WebSearchParameters
    {
        #region Static Public Member
        /// <summary>
        /// Static, so one comparer list is shared by every instance and is not part of an
        /// instance's serialized state.
        /// </summary>
        static SearchComparerList m_availableComparisons  = new SearchComparerList();

        public static SearchComparerList AvailableComparisons
        {
            get { return m_availableComparisons; }
        }
        #endregion
        #region Private Member Variables
        private List<WebSearchCondition> m_conditions = new List<WebSearchCondition>();
        private ArrayList m_locations  = new ArrayList();

        /// <summary>
        /// Gets and sets a value indicating wheter only the newest revisions of an file should be included
        /// in the search results, or all revisions.
        /// </summary>
        private bool m_latestOnly = true;
        #endregion

        #region Public Member Variables

        /// <summary>
        /// Gets the search condition that are used as search criterion in a search.
        /// </summary>
        public WebSearchCondition[] SearchConditions
        {
            get
            {
                // Returns a copy, so editing the array leaves the stored conditions unchanged.
                WebSearchCondition[] result = new WebSearchCondition[m_conditions.Count];
                m_conditions.CopyTo(result);
                return result;
            }
            set
            {
                // Both condition setters copy the incoming items into a new list; a null value
                // throws ArgumentNullException.
                m_conditions = new List<WebSearchCondition>(value);
            }
        }

        public List<WebSearchCondition> Conditions
        {
            get
            {
                // Unlike SearchConditions, this returns the live list, so callers can add or
                // remove conditions in place.
                return m_conditions;
            }
            set
            {
                m_conditions = new List<WebSearchCondition>(value);
            }
        }

        /// <summary>
        /// Array of folders to search in.
        /// </summary>
        public ArrayList Locations
        {
            get
            {
                // Also the live list; the setter copies.
                return m_locations;
            }
            set
            {
                m_locations = new ArrayList(value);
            }
        }

        public bool LatestOnly
        {
            get
            {
                return m_latestOnly;
            }

            set
            {
                m_latestOnly = value;
            }
        }

        /// <summary>
        /// Both default to false, while LatestOnly defaults to true.
        /// </summary>
        private bool m_searchSubfolders;
        private bool m_isFolder;

        public bool SearchSubfolders
        {
            get
            {
                return m_searchSubfolders;
            }

            set
            {
                m_searchSubfolders = value;
            }
        }

        public bool IsFolder
        {
            get
            {
                return m_isFolder;
            }

            set
            {
                m_isFolder = value;
            }
        }

        #endregion

        public WebSearchParameters()
        {
        }

        public WebSearchParameters(WebSearchParameters sp)
        {
            m_latestOnly = sp.LatestOnly;
            m_searchSubfolders = sp.SearchSubfolders;
            m_isFolder = sp.IsFolder;
            // The lists are new, but the conditions and locations in them are the same objects as
            // in the source.
            m_locations = new ArrayList(sp.Locations);
            m_conditions = new List<WebSearchCondition>(sp.Conditions);          
        }

        /// <summary>
        /// Empties both lists but leaves LatestOnly, SearchSubfolders and IsFolder as they were.
        /// </summary>
        public void Clear()
        {
            m_conditions.Clear();
            m_locations.Clear();
        }
    }
}
