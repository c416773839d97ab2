using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;

namespace Connectivity.WebClient.Framework
{
    /// <summary>One step of the trail of pages the user went through.</summary>
    [Serializable]
    public class BreadCrumb
    {
        public Guid _id = Guid.NewGuid();

        public BreadCrumb(int level, string id, string title, string url)
        {
            Level = level;
            Id = id;
            Title = title;
            Url = url;
            HistoryToPrevious = -1;
        }

        public int Level { get; private set; }
        public string Id { get; private set; }
        public string Title { get; set; }
        public string Url { get; set; }

        /// <summary>How many steps of the browser's history lead back to the previous crumb (negative).</summary>
        public int HistoryToPrevious { get; set; }
    }

    /// <summary>Crumbs are the same when their level and id are.</summary>
    public class DefaultBreadCrumbComparer : IComparer<BreadCrumb>
    {
        public int Compare(BreadCrumb x, BreadCrumb y)
        {
            int level = x.Level.CompareTo(y.Level);
            return level != 0 ? level : string.CompareOrdinal(x.Id, y.Id);
        }
    }

    /// <summary>The trail of the user's session, shallowest level first.</summary>
    [Serializable]
    public class BreadCrumbs
    {
        private const string SessionKey = "PSExplorer#BreadCrumbs";
        private readonly List<BreadCrumb> m_trail = new List<BreadCrumb>();

        /// <summary>The trail of the current session (a new one for a request without a session).</summary>
        public static BreadCrumbs Load()
        {
            HttpSessionState session = HttpContext.Current != null ? HttpContext.Current.Session : null;
            if (session == null)
                return new BreadCrumbs();
            var crumbs = session[SessionKey] as BreadCrumbs;
            if (crumbs == null)
                session[SessionKey] = crumbs = new BreadCrumbs();
            return crumbs;
        }

        public BreadCrumb Acquire(int level, string id, string title, string url)
        {
            return Acquire(level, id, title, url, -1, new DefaultBreadCrumbComparer());
        }

        public BreadCrumb Acquire(int level, string id, string title, string url, int seedValue)
        {
            return Acquire(level, id, title, url, seedValue, new DefaultBreadCrumbComparer());
        }

        public BreadCrumb Acquire(int level, string id, string title, string url, IComparer<BreadCrumb> comparer)
        {
            return Acquire(level, id, title, url, -1, comparer);
        }

        /// <summary>
        /// The crumb for a page: the one already on the trail that the comparer matches, with the
        /// crumbs after it dropped, or a new one that replaces the crumbs of its level and deeper.
        /// </summary>
        public BreadCrumb Acquire(int level, string id, string title, string url, int seedValue, IComparer<BreadCrumb> comparer)
        {
            var crumb = new BreadCrumb(level, id, title, url) { HistoryToPrevious = seedValue };
            int index = m_trail.FindIndex(c => comparer.Compare(c, crumb) == 0);
            if (index >= 0)
            {
                m_trail.RemoveRange(index + 1, m_trail.Count - index - 1);
                m_trail[index].Title = title;
                return m_trail[index];
            }
            m_trail.RemoveAll(c => c.Level >= level);
            m_trail.Add(crumb);
            return crumb;
        }

        public BreadCrumb Get(string id)
        {
            return m_trail.Find(c => c.Id == id);
        }

        /// <summary>The crumb before the one given; null for the first.</summary>
        public BreadCrumb GetPrevious(BreadCrumb crumb)
        {
            int index = m_trail.IndexOf(crumb);
            return index > 0 ? m_trail[index - 1] : null;
        }

        /// <summary>Drops the crumb with the id and every crumb after it.</summary>
        public void Pop(Guid id)
        {
            int index = m_trail.FindIndex(c => c._id == id);
            if (index >= 0)
                m_trail.RemoveRange(index, m_trail.Count - index);
        }

        public void Clear()
        {
            m_trail.Clear();
        }
    }

    /// <summary>The crumbs of the web client's pages.</summary>
    public static class BreadCrumbLabels
    {
        public class BreadCrumbLabel
        {
            internal BreadCrumbLabel(int level, string id)
            {
                Level = level;
                Id = id;
            }

            public int Level { get; private set; }
            public string Id { get; private set; }
        }

        public static readonly BreadCrumbLabel FileList = new BreadCrumbLabel(0, "FileList");
        public static readonly BreadCrumbLabel ItemList = new BreadCrumbLabel(0, "ItemList");
        public static readonly BreadCrumbLabel Search = new BreadCrumbLabel(0, "Search");
        public static readonly BreadCrumbLabel Configuration = new BreadCrumbLabel(0, "Configuration");
        public static readonly BreadCrumbLabel SearchResult = new BreadCrumbLabel(1, "SearchResult");
        public static readonly BreadCrumbLabel ConfigurationEdit = new BreadCrumbLabel(1, "ConfigurationEdit");
        public static readonly BreadCrumbLabel FilePreview = new BreadCrumbLabel(2, "FilePreview");
        public static readonly BreadCrumbLabel ItemPreview = new BreadCrumbLabel(2, "ItemPreview");
    }

    /// <summary>What keeps the trail of crumbs of the page.</summary>
    public interface IBreadCrumbProvider
    {
        void Activate(int level, string id, string title);
        void Activate(int level, string id, string title, int seedValue);
        void Activate(int level, string id, string title, string url);
        void Activate(int level, string id, string title, string url, int seedValue);
        void Activate(int level, string id, string title, string url, IComparer<BreadCrumb> iComparer);
        void Activate(int level, string id, string title, string url, int seedValue, IComparer<BreadCrumb> iComparer);
        void Modify(string id, int delta);
        void Clear();
    }

    /// <summary>The buttons of the navigation bar; each name is the id of its control.</summary>
    public enum NavigationButtonId
    {
        idItemsBtn,
        idFilesBtn,
        idPlotMgrBtn,
        idConfigBtn
    }

    public static class NavigationButtonIds
    {
        public const NavigationButtonId ItemsButtonId = NavigationButtonId.idItemsBtn;
        public const NavigationButtonId FilesButtonId = NavigationButtonId.idFilesBtn;
        public const NavigationButtonId PlotMgrButtonId = NavigationButtonId.idPlotMgrBtn;
        public const NavigationButtonId ConfigButtonId = NavigationButtonId.idConfigBtn;
    }

    public interface INavigationBar
    {
        void SetActiveButton(NavigationButtonId buttonId);
        void SetActiveButton(NavigationButtonId buttonId, string activeUrl);
        void SetVisibleState(NavigationButtonId buttonId, bool visible);
        string GetButtonUrl(NavigationButtonId buttonId);
    }

    /// <summary>What the quick search looks in; the pages name the same two fields in several ways.</summary>
    public enum SearchField
    {
        Items,
        Files,
        Item = Items,
        File = Files,
        ItemSearch = Items
    }

    public interface IQuickSearch
    {
        void SetActiveSearchField(SearchField field);
        void MaintainSearchTerm(string term);
    }
}
