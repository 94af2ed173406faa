using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace UTMLink.Tests
{
    /// <summary>Drives the program's windows as their own handlers do, and answers its message boxes.</summary>
    static class Ui
    {
        private const BindingFlags ANY = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        public static T Get<T>(object form, string field)
        {
            return (T)form.GetType().GetField(field, ANY).GetValue(form);
        }

        public static void Click(object form, string handler, EventArgs args = null)
        {
            try
            {
                // The form itself goes in as sender, as its own events would pass it.
                form.GetType().GetMethod(handler, ANY).Invoke(form, new object[] { form, args ?? EventArgs.Empty });
            }
            catch (TargetInvocationException ex)
            {
                // Rethrowing the inner exception lets a test see the handler's own exception type.
                throw ex.InnerException;
            }
        }

        /// <summary>Runs act under the culture name, as a user of that culture would.</summary>
        public static void InCulture(string name, Action act)
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Only CurrentCulture changes, so number and date formatting follow the name while the
            // UI culture stays as it was.
            CultureInfo.CurrentCulture = new CultureInfo(name);
            try
            {
                act();
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        private static DialogResult answer = DialogResult.OK;
        private static readonly List<string> shown = new List<string>();

        /// <summary>Runs act, answering each message box it shows with reply; returns their captions and texts.</summary>
        public static List<string> Answering(DialogResult reply, Action act)
        {
            // The outer reply is kept so a nested call hands it back once its act is done.
            DialogResult outer = answer;
            int first = shown.Count;
            answer = reply;
            // A WinForms timer ticks on this thread whenever messages are pumped, and a message
            // box's modal loop pumps them, so the tick runs while the box is up.
            using (var timer = new Timer() { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    // Requiring DialogResult None keeps a box that has been answered but is still
                    // closing from being recorded twice.
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && f.Visible && f.DialogResult == DialogResult.None).ToArray())
                    {
                        shown.Add(box.Text + ":" + box.GetType().GetField("msgbox_text", ANY).GetValue(box));
                        // Setting DialogResult on a modal form ends its modal loop, as pressing
                        // the button would.
                        box.DialogResult = answer;
                    }
                };
                timer.Start();
                try
                {
                    act();
                }
                finally
                {
                    answer = outer;
                }
            }
            // Only boxes shown during this call are returned, though shown keeps every earlier
            // one.
            return shown.Skip(first).ToList();
        }

        /// <summary>
        /// Shows the connection window, chooses port and presses 接続; act runs in the list window once it is open,
        /// then the list is closed as its user closes it.
        /// </summary>
        public static List<string> Connect(FormConnect fc, string port, Action<FormList> act)
        {
            Exception error = null;
            // the program's UI thread has this context; the progress window's worker reports back through it
            System.Threading.SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            fc.Show();
            Get<ComboBox>(fc, "comboBoxComPort").Text = port;
            List<string> boxes;
            using (var timer = new Timer() { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // the list is open once its Load has begun (fc is set) and its reading has given back the control box
                    FormList list = Application.OpenForms.OfType<FormList>().FirstOrDefault(f => f.Visible);
                    if (list == null || Get<FormConnect>(list, "fc") == null || !list.ControlBox
                        || Application.OpenForms.Cast<Form>().Any(f => f is FormProgress || f.GetType().Name == "MessageBoxForm")) return;
                    // Stopping first keeps a later tick from running act again while act itself
                    // pumps messages.
                    timer.Stop();
                    try
                    {
                        act(list);
                    }
                    catch (Exception ex)
                    {
                        // An exception thrown in a Tick handler would come out of the message loop
                        // rather than this call, so it is kept and rethrown after the click.
                        error = ex;
                    }
                    list.Close();
                };
                timer.Start();
                // Boxes shown while the click runs are answered OK, and their captions and texts
                // are returned.
                boxes = Answering(DialogResult.OK, () => Click(fc, "buttonConnect_Click"));
            }
            if (error != null) throw new Exception("in the list window", error);
            return boxes;
        }

        /// <summary>The list's rows, one text a row: its cells from the thickness on, joined with commas.</summary>
        public static string[] Rows(FormList list)
        {
            return Get<DataGridView>(list, "dataGridViewMeasurant").Rows.Cast<DataGridViewRow>()
                .Select(r => string.Join(",", r.Cells.Cast<DataGridViewCell>().Skip(1).Select(c => c.Value))).ToArray();
        }
    }
}
