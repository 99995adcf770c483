/*
 * Tests the Glass controls by comparing their rendered pixels, and by showing a GlassForm and
 * inspecting the layout it builds around its own content. Ui.Pixels turns each control's drawing
 * into an ARGB array so that two looks can be compared for equality. The form test runs on an STA
 * thread through Ui.Run.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PubgTool;
using Xunit;

namespace ExternalUpdater.Tests
{
    public class GlassControlsTests
    {
        [Fact]
        public void IconsDrawTheirGlyphAndFallBack()
        {
            var icon = new GlassIcon { Size = new Size(48, 48), Glyph = "home" };
            int[] home = Ui.Pixels(icon);
            // An unknown glyph name must not render the same as "home".
            icon.Glyph = "no-such-glyph";
            Assert.NotEqual(home, Ui.Pixels(icon));
            icon.Glyph = "tools";
            int[] tools = Ui.Pixels(icon);
            // A null Glyph must render exactly like "tools", so a null glyph falls back to that
            // drawing.
            icon.Glyph = null;
            Assert.Equal(tools, Ui.Pixels(icon));
            Assert.NotEqual(home, tools);
        }

        [Fact]
        public void BorderedFormGetsHeaderWithCloseAndScrollingBody()
        {
            Ui.Run(() =>
            {
                var form = new GlassForm { Text = "Settings", FormBorderStyle = FormBorderStyle.FixedDialog, ClientSize = new Size(300, 200) };
                var own = new Label { Text = "Own content" };
                form.Controls.Add(own);
                form.Show();
                // Controls added before Show end up inside the panel named glassDialogBody, so the
                // label's parent is that scrolling panel.
                var body = (GlassPanel)form.Controls["glassDialogBody"];
                Assert.True(body.AutoScroll);
                Assert.Same(body, own.Parent);
                // Showing a bordered form removes the native border and adds 42 pixels of height
                // (200 to 242) for the drawn header. The width stays at 300.
                Assert.Equal(FormBorderStyle.None, form.FormBorderStyle);
                Assert.Equal(new Size(300, 242), form.ClientSize);
                GlassPanel header = form.Controls.OfType<GlassPanel>().Single(panel => panel.Dock == DockStyle.Top);
                Assert.Equal("Settings", header.Controls.OfType<Label>().Single().Text);
                // Clicking the header's "×" button must dispose the form, not merely hide it.
                header.Controls.OfType<GlassButton>().Single(button => button.Text == "×").PerformClick();
                Assert.True(form.IsDisposed);
            });
        }

        [Fact]
        public void ButtonLooksPaintDifferently()
        {
            var looks = new[]
            {
                new GlassButton { Text = "Go" },
                new GlassButton { Text = "Go", Primary = true },
                new GlassButton { Text = "Go", Navigation = true },
                new GlassButton { Text = "Go", StoreStyle = true },
                new GlassButton { Text = "Go", StoreStyle = true, NewFeatureBadge = true },
                new GlassButton { Text = "Go", Glyph = "home" },
            };
            // Each of the six variants must give a distinct pixel string. Any two looks that paint
            // the same would bring the Distinct count below six.
            Assert.Equal(looks.Length, looks.Select(button => string.Join(",", Ui.Pixels(button))).Distinct().Count());
        }
    }
}
