// Answers the program's modal dialogs: a WinForms timer finds the open modal form and hands it to the next answer
// queued with Answer; a form with no answer queued is closed (its X), so no test can hang on a dialog.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace FuturePerfect.Tests
{
    public sealed class Dialogs : IDisposable
    {
        /// <summary>
        /// This is a FIFO queue, and each modal form seen uses up one answer.
        /// </summary>
        private readonly Queue<Action<Form>> _answers;
        /// <summary>
        /// A WinForms timer ticks on the UI thread, and it keeps ticking while a modal dialog pumps
        /// messages inside Call.
        /// </summary>
        private readonly Timer _timer = new Timer { Interval = 100 };
        /// <summary>Caption and text of every dialog answered, in order</summary>
        public readonly List<string> Seen = new List<string>();

        private static Dialogs _current;

        public Dialogs()
        {
            // Only the newest instance polls, so answers queued by an earlier test cannot be used
            // up by a later one.
            _current?.Dispose();
            _current = this;
            _answers = new Queue<Action<Form>>();
            _timer.Tick += (s, e) =>
            {
                // The list is a snapshot because answering or closing a form changes OpenForms
                // during enumeration.
                var form = Application.OpenForms.Cast<Form>().ToList().FirstOrDefault(f => f.Visible && f.Modal);
                if (form == null) return;
                // The dialog is recorded before it is answered, so forms closed without an answer
                // are recorded as well.
                Seen.Add(form.Text + ": " + TextOf(form));
                if (_answers.Count > 0) _answers.Dequeue()(form); else form.Close();
            };
            _timer.Start();
        }

        public string All => string.Join("\n", Seen);

        public void Answer(params Action<Form>[] answers)
        {
            foreach (var a in answers) _answers.Enqueue(a);
        }

        /// <summary>The form's message: Mono's MessageBox keeps it in a field, other forms in their labels</summary>
        private static string TextOf(Form f)
        {
            var field = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            if (field != null) return Convert.ToString(field.GetValue(f));
            return string.Join(" ", Controls(f).OfType<Label>().Select(l => l.Text));
        }

        /// <summary>
        /// Walks the controls depth-first with each parent before its children, so First finds the
        /// outermost match.
        /// </summary>
        public static IEnumerable<Control> Controls(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Controls(x)));

        /// <summary>Clicks the button whose text (without '&') is the one given</summary>
        public static Action<Form> Click(string text, Action<Form> fill = null) => f =>
        {
            fill?.Invoke(f);
            // The ampersand mnemonic is stripped before comparing. First throws if no button has
            // the given text.
            Controls(f).OfType<Button>().First(b => b.Text.Replace("&", "") == text).PerformClick();
        };

        public static Action<Form> Type(string text, string button) => Click(button, f => Controls(f).OfType<TextBox>().First().Text = text);

        public void Dispose()
        {
            _timer.Stop();
            _timer.Dispose();
        }
    }
}
