using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Connectivity.Common
{
    /// <summary>
    /// An error provider that also tints the controls in error, unless that is turned off for a
    /// control.
    /// </summary>
    public class ExtendedErrorProvider : Component, ISupportInitialize
    {
        private static readonly Color ErrorColor = Color.MistyRose;

        /// <summary>
        /// The icon stays steady rather than blinking while a control is in error.
        /// </summary>
        private readonly ErrorProvider m_provider = new ErrorProvider { BlinkStyle = ErrorBlinkStyle.NeverBlink };
        private readonly Dictionary<Control, bool> m_colorChange = new Dictionary<Control, bool>();
        private readonly Dictionary<Control, Color> m_originalColors = new Dictionary<Control, Color>();

        public ExtendedErrorProvider()
        {
        }

        public ExtendedErrorProvider(IContainer container)
        {
            container.Add(this);
        }

        public ContainerControl ContainerControl
        {
            get { return m_provider.ContainerControl; }
            set { m_provider.ContainerControl = value; }
        }

        /// <summary>Marks the control with the error; null or empty clears it.</summary>
        public void SetError(Control control, string error)
        {
            // Null is passed on as an empty string, which the inner provider takes as clearing the
            // error.
            m_provider.SetError(control, error ?? string.Empty);

            bool colorChange;
            // With tinting turned off, the control still gets the error icon, but its color is
            // left alone.
            if (m_colorChange.TryGetValue(control, out colorChange) && !colorChange)
                return;
            if (!string.IsNullOrEmpty(error))
            {
                // Only the first error saves the color, so a second error in a row does not save
                // the tint as the original.
                if (!m_originalColors.ContainsKey(control))
                    m_originalColors[control] = control.BackColor;
                control.BackColor = ErrorColor;
            }
            else
            {
                Color original;
                // Clearing a control that was never tinted leaves its color as it is.
                if (m_originalColors.TryGetValue(control, out original))
                {
                    control.BackColor = original;
                    m_originalColors.Remove(control);
                }
            }
        }

        public string GetError(Control control)
        {
            return m_provider.GetError(control);
        }

        /// <summary>Whether a control in error is tinted; on by default.</summary>
        public void SetColorChangeOnError(Control control, bool changeColor)
        {
            m_colorChange[control] = changeColor;
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                m_provider.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>A section heading: its text in bold followed by a rule.</summary>
    public class HeaderLabelControl : Control
    {
        public HeaderLabelControl()
        {
            // Every pixel is drawn in OnPaint, double buffered to avoid flicker, and redrawn on
            // resize so the rule stretches to the new width.
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
            Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            // New text changes the measured width where the rule starts, so the whole control is
            // repainted.
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Size text = TextRenderer.MeasureText(e.Graphics, Text, Font);
            // Centres the text vertically; for example, a height of 20 and a text height of 14 put
            // it at y = 3.
            TextRenderer.DrawText(e.Graphics, Text, Font, new Point(0, (Height - text.Height) / 2), ForeColor);
            int y = Height / 2;
            // The rule runs at mid-height from 4 px past the text to the right edge.
            e.Graphics.DrawLine(SystemPens.ControlDark, text.Width + 4, y, Width, y);
        }
    }
}
