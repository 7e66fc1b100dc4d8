/*
 * Builds a fixed-size, centred dialog that shows the given settings text in a read-only,
 * selectable monospace box below an explanation label. Enter and Escape both click Close, whose
 * DialogResult is OK, so a modal caller gets OK from either key.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Lorronex.Vs.Php.Utils.IIS
{
    /// <summary>
    /// Shown when IIS's appcmd could not register the project's FastCGI application: the filled-in
    /// example settings, read-only and selectable, for the user to apply by hand.
    /// </summary>
    public class FastCGIRegistrationFormHelper : Form
    {
        private TextBox settings;
        private Label explanation;
        private Button closeButton;

        public FastCGIRegistrationFormHelper(string exampleSettings)
        {
            explanation = new Label();
            explanation.Dock = DockStyle.Top;
            explanation.Height = 40;
            explanation.Text = "The FastCGI application could not be registered with IIS. Add these settings to the fastCgi section of applicationHost.config by hand:";

            settings = new TextBox();
            settings.Dock = DockStyle.Fill;
            settings.Multiline = true;
            settings.ReadOnly = true;
            settings.ScrollBars = ScrollBars.Both;
            settings.WordWrap = false;
            settings.Font = new Font(FontFamily.GenericMonospace, 9);
            // The order matters: CRLF is first folded to LF, then each LF becomes
            // Environment.NewLine, so mixed input such as "a\nb\r\nc" ends with one line break per
            // line. A null exampleSettings throws here.
            settings.Text = exampleSettings.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);

            closeButton = new Button();
            closeButton.Text = "Close";
            closeButton.Dock = DockStyle.Bottom;
            closeButton.DialogResult = DialogResult.OK;

            Text = "FastCGI registration";
            ClientSize = new Size(640, 360);
            StartPosition = FormStartPosition.CenterScreen;
            // The settings box is added first so that, at the front of the z-order, it is docked
            // last and fills only the space the top label and bottom button leave.
            Controls.Add(settings);
            Controls.Add(explanation);
            Controls.Add(closeButton);
            AcceptButton = closeButton;
            CancelButton = closeButton;
        }
    }
}
