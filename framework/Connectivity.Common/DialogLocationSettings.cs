using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Connectivity.Common
{
    /// <summary>
    /// Where each dialog was last closed, kept in a file of the user's application data.
    /// </summary>
    public class DialogLocationSettings
    {
        /// <summary>
        /// One instance is shared by all dialogs.
        /// </summary>
        public static readonly DialogLocationSettings _DialogLocationSettings = new DialogLocationSettings();

        private Dictionary<string, Point> m_locations;

        public string GetPersistentFileName()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Connectivity");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, "DialogLocations.xml");
        }

        public bool TryGet(string dialogName, out Point location)
        {
            // A null name shares its entry with the empty name.
            return Locations.TryGetValue(dialogName ?? string.Empty, out location);
        }

        public void Save(string dialogName, Point location)
        {
            // Memory is updated before the write, so the location holds for this session even if
            // saving fails.
            Locations[dialogName ?? string.Empty] = location;
            try
            {
                // The whole dictionary is written on each save.
                new XElement("DialogLocations", Locations.Select(l => new XElement("Dialog",
                    new XAttribute("name", l.Key), new XAttribute("x", l.Value.X), new XAttribute("y", l.Value.Y))))
                    .Save(GetPersistentFileName());
            }
            catch (IOException)
            {
                // the location is a convenience only
            }
        }

        private Dictionary<string, Point> Locations
        {
            get
            {
                // The file is read once, on first use.
                if (m_locations == null)
                {
                    m_locations = new Dictionary<string, Point>();
                    try
                    {
                        if (File.Exists(GetPersistentFileName()))
                            foreach (XElement dialog in XElement.Load(GetPersistentFileName()).Elements("Dialog"))
                                m_locations[(string)dialog.Attribute("name")] = new Point((int)dialog.Attribute("x"), (int)dialog.Attribute("y"));
                    }
                    catch (Exception)
                    {
                        // a damaged file is started anew
                    }
                }
                return m_locations;
            }
        }
    }
}
