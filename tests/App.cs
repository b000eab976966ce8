using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using dBadge2_Upgrade_Utility.IniFileModel;
using dBadge2_Upgrade_Utility.MessageBoxModel;
using dBadge2_Upgrade_Utility.StatusBarModel;
using dBadge2_Upgrade_Utility.ToolStripExtraModel;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace dBadge2_Upgrade_Utility.Tests
{
    /// <summary>
    /// The program started as Program starts it, on the tests' window thread, and its window.
    /// </summary>
    public sealed class App : IDisposable
    {
        private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
        public static readonly string IniPath = Path.ChangeExtension(typeof(IniFile).Assembly.Location, ".ini");
        private static readonly BlockingCollection<ManualResetEvent> starts = new BlockingCollection<ManualResetEvent>();
        private readonly ManualResetEvent ended = new ManualResetEvent(false);

        /// <summary>
        /// Mono's WindowsFormsSynchronizationContext posts to the thread that used it first, so
        /// that the worker reports back, every start runs on this one thread.
        /// </summary>
        static App()
        {
            Thread thread = new Thread(() =>
            {
                foreach (ManualResetEvent ended in starts.GetConsumingEnumerable())
                {
                    try
                    {
                        typeof(MainForm).Assembly.EntryPoint.Invoke(null, null);
                    }
                    catch (TargetInvocationException)
                    {
                    }
                    ended.Set();
                }
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Each start is a new one: no window yet, and the INI file not yet read.
        /// </summary>
        public static void Reset()
        {
            typeof(MainForm).GetField("instance", Hidden).SetValue(null, null);
            typeof(IniFile).GetField("sections", Hidden).SetValue(null, null);
            typeof(IniFile).GetProperty("IsDirty").GetSetMethod(true).Invoke(null, new object[] { false });
        }

        public App()
        {
            Reset();
            starts.Add(ended);
            Form = WaitFor(() => (MainForm)typeof(MainForm).GetField("instance", Hidden).GetValue(null));
            WaitFor(() => Form.IsHandleCreated && Form.Visible ? Form : null);
        }

        public MainForm Form { get; private set; }
        public bool Running { get { return (!ended.WaitOne(0)); } }
        public ToolStripExtra ToolStrip { get { return (Ui(() => Form.Controls.OfType<ToolStripExtra>().Single())); } }
        public StatusBarExtra StatusBar { get { return (Ui(() => Form.Controls.OfType<StatusBarExtra>().Single())); } }
        public BrightIdeasSoftware.TreeListView List { get { return (Ui(() => Form.Controls.OfType<BrightIdeasSoftware.TreeListView>().Single())); } }

        public T Ui<T>(Func<T> function)
        {
            return ((T)Form.Invoke(function));
        }

        /// <summary>
        /// Clicks without waiting, since the click may open a modal dialog.
        /// </summary>
        public void Click(ToolStripItem button)
        {
            Form.BeginInvoke((Action)button.PerformClick);
        }

        public static T WaitFor<T>(Func<T> found, int seconds = 30) where T : class
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                T value = found();
                if (value != null)
                {
                    return (value);
                }
                Thread.Sleep(50);
            }
            throw new TimeoutException();
        }

        public T Dialog<T>(Func<T, bool> which = null) where T : Form
        {
            return (WaitFor(() => Ui(() => Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && ((which == null) || which(f))))));
        }

        /// <summary>
        /// Waits for the message box with this text, answers it and gives back its caption.
        /// </summary>
        public string Answer(string text, DialogResult answer)
        {
            MessageBoxExtra box = Dialog<MessageBoxExtra>(f => f.Controls.OfType<Label>().Any(l => l.Text == text));
            string caption = Ui(() => box.Text);
            Form.BeginInvoke((Action)(() => box.Controls.OfType<Button>().Single(b => b.DialogResult == answer).PerformClick()));
            WaitFor(() => box.Visible ? null : box);
            return (caption);
        }

        public bool Ended(int seconds = 30)
        {
            return (ended.WaitOne(seconds * 1000));
        }

        /// <summary>
        /// Closes the window without the question.
        /// </summary>
        public void Dispose()
        {
            if (Running)
            {
                typeof(MainForm).GetField("silentExit", Hidden).SetValue(Form, true);
                // Open dialogs first: each one closed ends its own modal loop.
                WaitFor(() => Ui(() =>
                {
                    Form[] dialogs = Application.OpenForms.Cast<Form>().Where(f => f != Form).ToArray();
                    foreach (Form dialog in dialogs)
                    {
                        dialog.Close();
                    }
                    return (dialogs.Length == 0 ? Form : null);
                }));
                Form.BeginInvoke((Action)Form.Close);
                Ended();
            }
        }
    }
}
