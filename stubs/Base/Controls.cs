// Stands in for the client framework library Base: buttons, labels and the button panel of the client's screens.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Base
{
    /// <summary>Kind of value an input box takes.</summary>
    public enum InputDataType
    {
        Default,
        Alphanumeric,
        DECIMAL,
        DATE
    }

    public enum LabelTextAlignment
    {
        LeftTop,
        LeftCenter,
        TopCenter,
        BottomCenter,
        BottomRight
    }

    public enum SortingDirection
    {
        None,
        Asc,
        Desc
    }

    /// <summary>Values of the function buttons a closing menu adds.</summary>
    public enum FunctionButtonEnum
    {
        FButtonFinishAndCloseCase = 1,
        FButtonNewCase = 2
    }

    public class BaseButton : Button
    {
        public BaseButton(string text)
        {
            Text = text;
            Font = Others.ApplyFontScale(Font);
            Height = 30;
        }
    }

    /// <summary>A button of a WMS screen: at the bottom of its tab, or filling its place in a ControlPanel.</summary>
    public class WmsButton : BaseButton
    {
        public WmsButton(string text) : base(text)
        {
            Dock = DockStyle.Bottom;
        }
    }

    /// <summary>Buttons that react at once on a device; the desktop has nothing to speed up.</summary>
    public static class FastButton
    {
        public static bool IsWinMobile;
    }

    public static class MultilineButton
    {
        /// <summary>Lets the caption wrap over several lines.</summary>
        public static void SetButtonAsMultiline(Button button)
        {
            button.AutoSize = false;
            button.TextAlign = ContentAlignment.MiddleCenter;
        }
    }

    /// <summary>A label whose text can wrap, aligned as TextAlignment says.</summary>
    public class AdvancedLabel : Label
    {
        private bool _WordWrap = true;

        public bool WordWrap
        {
            get { return _WordWrap; }
            set { _WordWrap = value; AutoEllipsis = !value; }
        }

        public LabelTextAlignment TextAlignment
        {
            get
            {
                switch (TextAlign)
                {
                    case ContentAlignment.TopLeft: return LabelTextAlignment.LeftTop;
                    case ContentAlignment.MiddleLeft: return LabelTextAlignment.LeftCenter;
                    case ContentAlignment.TopCenter: return LabelTextAlignment.TopCenter;
                    case ContentAlignment.BottomRight: return LabelTextAlignment.BottomRight;
                    default: return LabelTextAlignment.BottomCenter;
                }
            }
            set
            {
                switch (value)
                {
                    case LabelTextAlignment.LeftTop: TextAlign = ContentAlignment.TopLeft; break;
                    case LabelTextAlignment.LeftCenter: TextAlign = ContentAlignment.MiddleLeft; break;
                    case LabelTextAlignment.TopCenter: TextAlign = ContentAlignment.TopCenter; break;
                    case LabelTextAlignment.BottomRight: TextAlign = ContentAlignment.BottomRight; break;
                    default: TextAlign = ContentAlignment.BottomCenter; break;
                }
            }
        }
    }

    /// <summary>A panel that lays its controls out side by side in equal parts.</summary>
    public class ControlPanel : TableLayoutPanel
    {
        public ControlPanel()
        {
            Dock = DockStyle.Bottom;
            Height = 34;
            RowCount = 1;
        }

        public void AddControls(params Control[] controls)
        {
            SuspendLayout();
            ColumnStyles.Clear();
            ColumnCount = Math.Max(controls.Length, 1);
            for (int i = 0; i < controls.Length; i++)
            {
                ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / controls.Length));
                controls[i].Dock = DockStyle.Fill;
                Controls.Add(controls[i], i, 0);
            }
            ResumeLayout();
        }

        /// <summary>Adds one control after those already in the panel.</summary>
        public void AddControl(Control control)
        {
            Control[] controls = new Control[Controls.Count + 1];
            Controls.CopyTo(controls, 0);
            controls[controls.Length - 1] = control;
            SmazControly();
            AddControls(controls);
        }

        /// <summary>Removes all controls from the panel.</summary>
        public void SmazControly()
        {
            Controls.Clear();
            ColumnStyles.Clear();
        }
    }
}
