/*
 * Provides a fixed-size wait window with no control box, so the user cannot close it from its
 * title bar.
 */
namespace Belretec.Dalretro.CADServices
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// A small modeless "please wait" window; Label2 shows the current step.
    /// </summary>
    public class FormProgress : Form
    {
        public FormProgress()
        {
            this.Text = "Geotechnical Modeler";
            this.ClientSize = new Size(360, 70);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.ControlBox = false;
            this.ShowInTaskbar = false;
            this.Label2 = new Label { Location = new Point(12, 24), Size = new Size(336, 24), TextAlign = ContentAlignment.MiddleCenter };
            this.Controls.Add(this.Label2);
        }

        /// <summary>
        /// Get-only, so the label itself never changes; callers report progress by setting its
        /// Text.
        /// </summary>
        public Label Label2 { get; }
    }
}
