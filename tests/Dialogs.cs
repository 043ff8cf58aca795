using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
    /// <summary>
    /// Runs code that shows message boxes under Xvfb: a timer on the same thread reads each box's
    /// text (Mono keeps it in the private field msgbox_text), runs atEachBox and closes it.
    /// </summary>
    static class Dialogs
    {
        public static List<string> Shown(Action action, Action atEachBox = null)
        {
            List<string> texts = new List<string>();
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form form in Application.OpenForms.OfType<Form>().ToList())
                    {
                        FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        if (text == null) continue;
                        texts.Add((string)text.GetValue(form));
                        atEachBox?.Invoke();
                        form.Close();
                    }
                };
                timer.Start();
                action();
            }
            return texts;
        }
    }
}
