/*
 * Shows one red bold message label over a control by hiding the control's children, and Close
 * removes the label and unhides them. The label is static and shared, so only one control can show
 * a message at a time.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace WMS
{
    public class InfoText
    {
        private static Label _LblMsg;

        public static void Show(Control control, string zprava)
        {
            if (!control.Controls.Contains(_LblMsg))
            {
                // Showing the message on a different control first closes it where it was shown
                // before.
                if (_LblMsg != null && _LblMsg.Parent != null)
                    Close(_LblMsg.Parent);
                foreach (Control c in control.Controls)
                {
                    c.Visible = false;
                }
                _LblMsg = new Label();
                control.Controls.Add(_LblMsg);
                _LblMsg.Location = new Point(0, 0);
                // The label is the control's width minus 2 and 65% of its height, e.g. a 240×300
                // control gets a 238×195 label.
                _LblMsg.Size = new Size(control.Width - 2, (Int32)(control.Height * 0.65));
                _LblMsg.Font = new Font("Arial", 12, FontStyle.Bold);
                _LblMsg.ForeColor = Color.Red;
                _LblMsg.Text = zprava;
            }
            else if (_LblMsg != null)
                _LblMsg.Text = zprava;
        }

        public static bool TextIsVisible(Control control)
        {
            return control.Controls.Contains(_LblMsg);
        }

        public static void Close(Control control)
        {
            if (control.Controls.Contains(_LblMsg))
            {
                control.Controls.Remove(_LblMsg);
                // Close makes every child visible, including any child that was already hidden
                // before Show.
                foreach (Control c in control.Controls)
                {
                    c.Visible = true;
                }
            }
        }


    }
}
