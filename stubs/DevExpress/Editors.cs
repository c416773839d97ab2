// Stand-in for the DevExpress editors (XtraEditors) the parts use, built on standard WinForms
// controls: TextEdit over TextBox, SpinEdit over NumericUpDown, SimpleButton over Button.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public enum HorzAlignment
    {
        Default,
        Near,
        Center,
        Far
    }

    public class AppearanceOptions
    {
        public bool UseBackColor { get; set; }
        public bool UseFont { get; set; }
        public bool UseTextOptions { get; set; }
    }

    public class TextOptions
    {
        public HorzAlignment HAlignment { get; set; }
    }

    /// <summary>How a control is drawn; the control applies it when the options say so.</summary>
    public class AppearanceObject
    {
        internal event EventHandler Changed;
        private Color m_backColor;

        public AppearanceObject()
        {
            Options = new AppearanceOptions();
            TextOptions = new TextOptions();
        }

        public Color BackColor
        {
            get { return m_backColor; }
            set
            {
                m_backColor = value;
                if (Changed != null)
                    Changed(this, EventArgs.Empty);
            }
        }

        public Font Font { get; set; }
        public AppearanceOptions Options { get; private set; }
        public TextOptions TextOptions { get; private set; }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum BorderStyles
    {
        Default,
        Simple,
        Flat,
        UltraFlat,
        NoBorder
    }
}

namespace DevExpress.XtraEditors.Mask
{
    /// <summary>The input mask of an editor: a .NET numeric format string such as "n0".</summary>
    public class MaskProperties
    {
        /// <summary>
        /// EditMask is only kept here; no editor of this stub applies it, so input is neither
        /// restricted nor formatted by it as it is in DevExpress editors.
        /// </summary>
        public string EditMask { get; set; }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    using DevExpress.XtraEditors.Mask;

    /// <summary>The settings of an editor.</summary>
    public class RepositoryItem : ISupportInitialize
    {
        public RepositoryItem()
        {
            Mask = new MaskProperties();
        }

        public MaskProperties Mask { get; private set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public class RepositoryItemSpinEdit : RepositoryItem
    {
        internal event EventHandler RangeChanged;
        private decimal m_minValue;
        private decimal m_maxValue = 100;

        public decimal MinValue
        {
            get { return m_minValue; }
            set { m_minValue = value; OnRangeChanged(); }
        }

        public decimal MaxValue
        {
            get { return m_maxValue; }
            set { m_maxValue = value; OnRangeChanged(); }
        }

        private void OnRangeChanged()
        {
            if (RangeChanged != null)
                RangeChanged(this, EventArgs.Empty);
        }
    }
}

namespace DevExpress.XtraEditors
{
    using DevExpress.Utils;
    using DevExpress.XtraEditors.Controls;
    using DevExpress.XtraEditors.Repository;

    /// <summary>A one-line text editor.</summary>
    public class TextEdit : TextBox
    {
        public TextEdit()
        {
            Properties = new RepositoryItem();
            TextChanged += (sender, e) => { if (EditValueChanged != null) EditValueChanged(this, e); };
        }

        public RepositoryItem Properties { get; private set; }

        /// <summary>The edited value; for a text editor its text.</summary>
        public object EditValue
        {
            get { return Text; }
            set { Text = value == null ? string.Empty : value.ToString(); }
        }

        public event EventHandler EditValueChanged;
    }

    /// <summary>A numeric editor with spin buttons, limited to Properties.MinValue..MaxValue.</summary>
    public class SpinEdit : NumericUpDown
    {
        public SpinEdit()
        {
            Properties = new RepositoryItemSpinEdit();
            Properties.RangeChanged += (sender, e) =>
            {
                Minimum = Math.Min(Properties.MinValue, Properties.MaxValue);
                Maximum = Math.Max(Properties.MinValue, Properties.MaxValue);
            };
        }

        public RepositoryItemSpinEdit Properties { get; private set; }
    }

    /// <summary>A push button with an appearance.</summary>
    public class SimpleButton : Button
    {
        public SimpleButton()
        {
            Appearance = new AppearanceObject();
            // Only the back colour is applied here. Font never reaches the button, and the text
            // alignment is applied only when ButtonStyle is set. DevExpress applies the appearance
            // whenever it changes.
            Appearance.Changed += (sender, e) =>
            {
                if (Appearance.Options.UseBackColor)
                    BackColor = Appearance.BackColor;
            };
        }

        public AppearanceObject Appearance { get; private set; }

        /// <summary>How the button's border is drawn; flat styles draw a flat button.</summary>
        public BorderStyles ButtonStyle
        {
            get { return m_buttonStyle; }
            set
            {
                m_buttonStyle = value;
                FlatStyle = value == BorderStyles.UltraFlat || value == BorderStyles.Flat || value == BorderStyles.NoBorder ? FlatStyle.Flat : FlatStyle.Standard;
                TextAlign = Appearance.Options.UseTextOptions && Appearance.TextOptions.HAlignment == HorzAlignment.Near ? ContentAlignment.MiddleLeft : ContentAlignment.MiddleCenter;
            }
        }

        private BorderStyles m_buttonStyle;
    }
}
