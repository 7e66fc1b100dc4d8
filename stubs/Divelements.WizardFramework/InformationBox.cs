// Stand-in for InformationBox of Divelements' wizard framework, a commercial control: it shows its
// Text beside the system icon that Icon names.
using System.Drawing;
using System.Windows.Forms;

namespace Divelements.WizardFramework
{
    public enum SystemIconType
    {
        None,
        Information,
        Warning,
        Error,
        Question,
    }

    public class InformationBox : Control
    {
        private SystemIconType icon = SystemIconType.Information;

        public SystemIconType Icon
        {
            get { return icon; }
            set { icon = value; Invalidate(); }
        }

        protected override void OnTextChanged(System.EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Icon shown = SystemIcon(icon);
            int textLeft = 0;
            if (shown != null)
            {
                e.Graphics.DrawIcon(shown, new Rectangle(0, 0, 32, 32));
                textLeft = 38;
            }
            TextRenderer.DrawText(e.Graphics, Text, Font,
                new Rectangle(textLeft, 0, Width - textLeft, Height), ForeColor,
                TextFormatFlags.WordBreak | TextFormatFlags.Left | TextFormatFlags.Top);
        }

        private static Icon SystemIcon(SystemIconType type)
        {
            switch (type)
            {
                case SystemIconType.Information: return SystemIcons.Information;
                case SystemIconType.Warning: return SystemIcons.Warning;
                case SystemIconType.Error: return SystemIcons.Error;
                case SystemIconType.Question: return SystemIcons.Question;
                default: return null;
            }
        }
    }
}
