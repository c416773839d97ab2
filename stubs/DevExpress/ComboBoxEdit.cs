// Stand-in for the DevExpress combo box editor (XtraEditors.ComboBoxEdit) and the look and feel
// of the editors, built on the standard WinForms ComboBox: its Properties hold the appearance the
// box is drawn with.
using System;
using System.Windows.Forms;

using DevExpress.LookAndFeel;
using DevExpress.Utils;

namespace DevExpress.LookAndFeel
{
    public enum LookAndFeelStyle
    {
        Flat,
        UltraFlat,
        Style3D,
        Office2003,
        Skin
    }

    /// <summary>How an editor is drawn: its style, or the system's theme.</summary>
    public class UserLookAndFeel
    {
        public LookAndFeelStyle Style { get; set; }
        public bool UseWindowsXPTheme { get; set; }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>The settings of a combo box editor: its appearance, applied to the box at EndInit.</summary>
    public class RepositoryItemComboBox : RepositoryItem, System.ComponentModel.ISupportInitialize
    {
        internal event EventHandler Initialized;

        public RepositoryItemComboBox()
        {
            Appearance = new AppearanceObject();
            LookAndFeel = new UserLookAndFeel();
        }

        public AppearanceObject Appearance { get; private set; }
        public UserLookAndFeel LookAndFeel { get; private set; }

        public new void EndInit()
        {
            if (Initialized != null)
                Initialized(this, EventArgs.Empty);
        }
    }
}

namespace DevExpress.XtraEditors
{
    using DevExpress.XtraEditors.Repository;

    /// <summary>A combo box whose items are chosen from its list.</summary>
    public class ComboBoxEdit : ComboBox
    {
        public ComboBoxEdit()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
            Properties = new RepositoryItemComboBox();
            Properties.Initialized += (sender, e) =>
            {
                if (Properties.Appearance.Options.UseFont && Properties.Appearance.Font != null)
                    Font = Properties.Appearance.Font;
                FlatStyle = Properties.LookAndFeel.UseWindowsXPTheme ? FlatStyle.System : Properties.LookAndFeel.Style == LookAndFeelStyle.Style3D ? FlatStyle.Standard : FlatStyle.Flat;
            };
        }

        public RepositoryItemComboBox Properties { get; private set; }
    }
}
