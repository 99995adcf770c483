/*
 * Tests GlassTheme's static styling. Apply recolours a control tree and keeps styling controls
 * added to it later. SetDashboardDesign changes Accent and clamps the design index. Palette remaps
 * colours, and StyleMenu installs GlassMenuRenderer and widens items. DrawDashboardWallpaper only
 * reports drawing for controls placed in a panel with WallpaperBackdrop set.
 */
using System.Drawing;
using System.Windows.Forms;
using PubgTool;
using Xunit;

namespace ExternalUpdater.Tests
{
    public class GlassThemeTests
    {
        [Fact]
        public void ApplyStylesTheTreeAndControlsAddedLater()
        {
            using (var form = new GlassForm())
            {
                var button = new Button { Text = "Go" };
                var label = new Label { Text = "Name" };
                form.Controls.Add(button);
                form.Controls.Add(label);
                GlassTheme.Apply(form);
                Assert.Equal(FlatStyle.Flat, button.FlatStyle);
                // Buttons get a fixed dark fill of (44,48,61) rather than the Accent colour.
                Assert.Equal(Color.FromArgb(44, 48, 61), button.BackColor);
                Assert.Equal(GlassTheme.Text, button.ForeColor);
                Assert.Equal(Color.Transparent, label.BackColor);
                Assert.Equal(GlassTheme.Text, label.ForeColor);
                var later = new Button();
                form.Controls.Add(later);
                // The later button is styled without a second Apply call, so Apply keeps watching
                // the form for added controls.
                Assert.Equal(FlatStyle.Flat, later.FlatStyle);
            }
        }

        [Fact]
        public void DesignsChangeTheAccentAndClamp()
        {
            // The design is static state shared with other tests, so design 2 is set again in the
            // finally block.
            try
            {
                GlassTheme.SetDashboardDesign(0);
                Color red = GlassTheme.Accent;
                GlassTheme.SetDashboardDesign(2);
                Color cyan = GlassTheme.Accent;
                Assert.NotEqual(red, cyan);
                // Out-of-range indices clamp: -1 gives design 0's accent, and 5 gives design 2's
                // accent, which makes 2 the top of the range.
                GlassTheme.SetDashboardDesign(-1);
                Assert.Equal(red, GlassTheme.Accent);
                GlassTheme.SetDashboardDesign(5);
                Assert.Equal(cyan, GlassTheme.Accent);
            }
            finally { GlassTheme.SetDashboardDesign(2); }
        }

        [Fact]
        public void PaletteMapsBlueToAccentDarkToSurfaceAndKeepsTheRest()
        {
            // A blue such as (40,120,220) becomes Accent and a dark grey (60,60,60) becomes
            // Surface. A light grey (200,200,200) passes through unchanged.
            Assert.Equal(GlassTheme.Accent, GlassTheme.Palette(40, 120, 220));
            Assert.Equal(GlassTheme.Surface, GlassTheme.Palette(60, 60, 60));
            Assert.Equal(Color.FromArgb(200, 200, 200), GlassTheme.Palette(200, 200, 200));
        }

        [Fact]
        public void StyleMenuColoursAndWidensItemsAndSubmenus()
        {
            using (var menu = new ContextMenuStrip())
            {
                var item = new ToolStripMenuItem("Settings");
                var child = new ToolStripMenuItem("A much longer submenu entry");
                item.DropDownItems.Add(child);
                menu.Items.Add(item);
                GlassTheme.StyleMenu(menu);
                Assert.IsType<GlassMenuRenderer>(menu.Renderer);
                Assert.Equal(GlassTheme.Text, item.ForeColor);
                // Items must be at least 40 pixels wider than their measured text, and this also
                // holds for the submenu child.
                Assert.True(item.Width >= TextRenderer.MeasureText("Settings", menu.Font).Width + 40);
                Assert.Equal(GlassTheme.Text, child.ForeColor);
                Assert.True(child.Width >= TextRenderer.MeasureText(child.Text, menu.Font).Width + 40);
            }
        }

        [Fact]
        public void OnlyControlsOverAWallpaperBackdropDrawIt()
        {
            using (var backdrop = new GlassPanel { WallpaperBackdrop = true, Size = new Size(200, 100) })
            using (var plain = new GlassPanel { Size = new Size(200, 100) })
            using (var bitmap = new Bitmap(200, 100))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                var inside = new Label { Bounds = new Rectangle(10, 10, 50, 20) };
                var outside = new Label { Bounds = new Rectangle(10, 10, 50, 20) };
                backdrop.Controls.Add(inside);
                plain.Controls.Add(outside);
                // Both labels have the same bounds, so only the parent's WallpaperBackdrop flag
                // decides the result.
                Assert.True(GlassTheme.DrawDashboardWallpaper(inside, graphics));
                Assert.False(GlassTheme.DrawDashboardWallpaper(outside, graphics));
                // Shrinking the backdrop to 1x1 still yields true, so overlap with the panel's
                // area does not matter.
                backdrop.Size = new Size(1, 1);
                Assert.True(GlassTheme.DrawDashboardWallpaper(inside, graphics));
            }
        }
    }
}
