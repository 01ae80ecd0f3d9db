/*
 * Shows the login progress dialog modally; once it is on screen, the Shown handler reads its
 * single label and progress bar and clicks its cancel button. That click lets ShowDialog return,
 * so the captured text can be checked after the dialog has closed.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Pelratec.BasisTransport.Tests
{
    /// <summary>
    /// Job 8 under Xvfb: the dialog as a caller shows it while logging in.
    /// </summary>
    public class FormLoginProgressTests
    {
        [Fact]
        public void ShowsTheSubStatusAndCancelClosesIt()
        {
            using (FormLoginProgress form = new FormLoginProgress())
            {
                form.SubStatus = "Logging in to COM3...";
                string shown = null;
                form.Shown += (s, e) =>
                {
                    // Single() throws unless the form holds exactly one label, so this line also
                    // pins the layout.
                    shown = form.Controls.OfType<Label>().Single().Text;
                    Assert.Equal(ProgressBarStyle.Marquee, form.Controls.OfType<ProgressBar>().Single().Style);
                    ((Button)form.CancelButton).PerformClick();
                };
                // The test expects a click on the cancel button to end the dialog with OK, not
                // Cancel.
                Assert.Equal(DialogResult.OK, form.ShowDialog());
                Assert.Equal("Logging in to COM3...", shown);
                Assert.False(form.Visible);
            }
        }
    }
}
