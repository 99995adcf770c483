using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ExternalUpdater.Tests
{
    /// <summary>Runs Windows Forms code on a thread of its own and answers the dialog it opens.</summary>
    static class Ui
    {
        public static void Run(Action action)
        {
            Exception error = null;
            var thread = new Thread(() => { try { action(); } catch (Exception e) { error = e; } });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>Calls answer with the first dialog that shows while show runs on this thread.</summary>
        public static T Answer<T>(Func<T> show, Action<Form> answer)
        {
            T result = default(T);
            Run(() =>
            {
                using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
                {
                    timer.Tick += (s, e) =>
                    {
                        Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
                        if (dialog == null) return;
                        timer.Stop();
                        answer(dialog);
                    };
                    timer.Start();
                    result = show();
                }
            });
            return result;
        }

        /// <summary>Delivers a key press to the focused control as the message loop would.</summary>
        public static void Press(Form form, Keys key)
        {
            Control target = form.ActiveControl ?? form;
            Message message = Message.Create(target.Handle, 0x100, (IntPtr)key, IntPtr.Zero);
            if (target.PreProcessMessage(ref message)) return;
            typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { message });
        }

        /// <summary>The control's own painting, pixel by pixel.</summary>
        public static int[] Pixels(Control control)
        {
            using (var bitmap = new Bitmap(control.Width, control.Height))
            {
                control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, control.Size));
                return Enumerable.Range(0, bitmap.Width * bitmap.Height).Select(i => bitmap.GetPixel(i % bitmap.Width, i / bitmap.Width).ToArgb()).ToArray();
            }
        }
    }
}
