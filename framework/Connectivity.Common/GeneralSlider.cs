using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Connectivity.Common
{
    public delegate void SelectItemChangeHandler(object sender, GeneralSliderItem selectItem);

    /// <summary>A stop of a slider: its label, the value it stands for, and whether it can be chosen.</summary>
    public class GeneralSliderItem
    {
        public GeneralSliderItem(string displayName)
            : this(displayName, true)
        {
        }

        public GeneralSliderItem(string displayName, bool enabled)
        {
            DisplayName = displayName;
            Enabled = enabled;
        }

        public string DisplayName { get; private set; }

        /// <summary>Whether the slider may stop here; a stop that may not is passed over.</summary>
        public bool Enabled { get; private set; }

        public object Value { get; set; }
    }

    /// <summary>
    /// A slider over a list of stops, labelled under its track, the first stop at its left. It
    /// starts on the first stop that can be chosen (with Mode set) or the first after it, and
    /// tells of each stop the user moves it to.
    /// </summary>
    public class GeneralSlider : UserControl
    {
        private readonly TrackBar m_track = new TrackBar { Dock = DockStyle.Top, Minimum = 0, Maximum = 0, TickStyle = TickStyle.BottomRight, LargeChange = 1 };
        private readonly Panel m_labels = new Panel { Dock = DockStyle.Fill };
        private int m_selectedIndex = -1;
        private bool m_initializing;

        public GeneralSlider()
        {
            Items = new List<GeneralSliderItem>();
            Height = 64;
            m_track.ValueChanged += OnTrackValueChanged;
            m_labels.Resize += (sender, e) => PlaceLabels();
            Controls.Add(m_labels);
            Controls.Add(m_track);
        }

        public List<GeneralSliderItem> Items { get; private set; }

        /// <summary>Whether the slider starts on the first stop that can be chosen; otherwise on the one after it.</summary>
        public bool Mode { get; set; }

        /// <summary>The stop chosen; -1 before InitializeGeneralSliderControl.</summary>
        public int SelectedIndex
        {
            get { return m_selectedIndex; }
        }

        public event SelectItemChangeHandler SelectItemChanged;

        /// <summary>Lays the stops out and moves to the one to start on, without telling of it.</summary>
        public void InitializeGeneralSliderControl()
        {
            m_initializing = true;
            try
            {
                m_track.Maximum = Math.Max(0, Items.Count - 1);
                m_labels.Controls.Clear();
                foreach (GeneralSliderItem item in Items)
                    m_labels.Controls.Add(new Label { Text = item.DisplayName, AutoSize = true, Enabled = item.Enabled });
                PlaceLabels();
                List<int> enabled = Enumerable.Range(0, Items.Count).Where(i => Items[i].Enabled).ToList();
                m_selectedIndex = enabled.Count == 0 ? -1 : Mode || enabled.Count == 1 ? enabled[0] : enabled[1];
                m_track.Value = Math.Max(0, m_selectedIndex);
            }
            finally
            {
                m_initializing = false;
            }
        }

        /// <summary>Moves to the stop of the label given, and tells of it.</summary>
        public void selectRev(string displayName)
        {
            int index = Items.FindIndex(i => i.DisplayName == displayName);
            if (index >= 0)
                m_track.Value = index;
        }

        private void PlaceLabels()
        {
            int count = m_labels.Controls.Count;
            int margin = 12;
            int width = Math.Max(1, m_labels.ClientSize.Width - 2 * margin);
            for (int i = 0; i < count; i++)
            {
                Control label = m_labels.Controls[i];
                int x = margin + (count > 1 ? width * i / (count - 1) : 0) - label.Width / 2;
                label.Location = new Point(Math.Max(0, Math.Min(x, m_labels.ClientSize.Width - label.Width)), 0);
            }
        }

        private void OnTrackValueChanged(object sender, EventArgs e)
        {
            if (m_initializing || m_track.Value == m_selectedIndex)
                return;
            int index = m_track.Value;
            if (!Items[index].Enabled)
            {
                // a stop that cannot be chosen is passed over in the direction moved
                int step = index > m_selectedIndex ? 1 : -1;
                while (index >= 0 && index < Items.Count && !Items[index].Enabled)
                    index += step;
                if (index < 0 || index >= Items.Count)
                    index = m_selectedIndex;
                m_track.Value = Math.Max(0, index);
                return;
            }
            m_selectedIndex = index;
            if (SelectItemChanged != null)
                SelectItemChanged(this, Items[index]);
        }
    }
}
