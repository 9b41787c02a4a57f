using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace FieldUpgrade.Tests
{
    /// <summary>
    /// Answers the modal windows that the code under test opens, in order, from a timer on the
    /// test's own thread (the modal loop keeps running it).
    /// </summary>
    static class Dialogs
    {
        /// <summary>
        /// What went wrong in the last answers; the dialog was closed instead.
        /// </summary>
        public static Exception Error;

        /// <summary>
        /// An answer may itself open a window and answer it with a nested Answer.
        /// </summary>
        public static void Answer(params Action<Form>[] answers)
        {
            var pending = new Queue<Action<Form>>(answers);
            var seen = new HashSet<Form>(Application.OpenForms.Cast<Form>());
            var timer = new Timer { Interval = 200 };
            bool busy = false;
            timer.Tick += (sender, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && !seen.Contains(f));
                if (dialog == null || busy)
                    return;
                seen.Add(dialog);
                busy = true;
                try
                {
                    pending.Dequeue()(dialog);
                }
                catch (Exception ex)
                {
                    Error = ex;
                    dialog.Close();
                }
                busy = false;
                if (pending.Count == 0)
                    timer.Dispose();
            };
            timer.Start();
        }

        public static Action<Form> Click(string button, Action<Form> check = null)
        {
            return dialog =>
            {
                check?.Invoke(dialog);
                Controls(dialog).OfType<Button>().First(b => b.Text == button).PerformClick();
            };
        }

        public static IEnumerable<Control> Controls(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandchild in Controls(child))
                    yield return grandchild;
            }
        }

        /// <summary>
        /// Runs the UI thread's queue until the condition holds or the seconds pass.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(100);
            }
            return condition();
        }
    }
}
