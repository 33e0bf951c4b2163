/*
 * Shows the fatal-error dialog for real and drives it through reflection on the forms assembly,
 * which is found from CustomTaskDialog's base type. ShowAndPress runs HandleFatalError on a new
 * thread together with a forms timer that polls for the open form, records every control's text
 * and clicks the chosen button, which lets the call return. The test puts a shell script named
 * xdg-open first on PATH, and the script writes its argument to a file. The test then checks
 * whether the second button opened the log folder and which path it passed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using NXExchangeShared;
using SharedCS;
using Xunit;

namespace BackEnd.Tests.Shared
{
    /// <summary>
    /// J11, under Xvfb. The test project has no WinForms reference, so the dialog is driven by reflection.
    /// </summary>
    public class FatalErrorTests
    {
        private static readonly Assembly Forms = typeof(CustomTaskDialog).BaseType.Assembly;

        /// <summary>
        /// Reads a property declared on the named forms type, Control by default, so the same
        /// helper reads Text from any control and CancelButton from a Form.
        /// </summary>
        private static object Get(object target, string property, string type = "Control")
        {
            return Forms.GetType("System.Windows.Forms." + type).GetProperty(property).GetValue(target);
        }

        private static IEnumerable<object> Controls(object control)
        {
            // Walks the control tree depth-first with each control before its children, so the
            // form's own caption comes before its children's texts.
            return new[] { control }.Concat(((IEnumerable)Get(control, "Controls")).Cast<object>().SelectMany(Controls));
        }

        /// <summary>
        /// Shows the fatal error on a thread of its own (Application.Exit ends that thread's message loop) and
        /// presses Button1 (the dialog's cancel button) or Button2; returns the dialog's texts.
        /// </summary>
        private static List<string> ShowAndPress(string message, bool button2)
        {
            var texts = new List<string>();
            Exception failure = null;
            var thread = new Thread(() =>
            {
                // The timer is created on the dialog's thread before the dialog opens, so its
                // ticks run inside the dialog's message loop.
                object timer = Activator.CreateInstance(Forms.GetType("System.Windows.Forms.Timer"));
                timer.GetType().GetProperty("Interval").SetValue(timer, 200);
                timer.GetType().GetEvent("Tick").AddEventHandler(timer, new EventHandler((sender, e) =>
                {
                    // Ticks every 200 ms; until the dialog is open there is no form and the tick
                    // does nothing.
                    object dialog = ((IEnumerable)Forms.GetType("System.Windows.Forms.Application").GetProperty("OpenForms").GetValue(null)).Cast<object>().FirstOrDefault();
                    if (dialog != null)
                    {
                        // Stopped first so that a later tick cannot click again while the dialog
                        // closes.
                        timer.GetType().GetMethod("Stop").Invoke(timer, null);
                        texts.AddRange(Controls(dialog).Select(c => (string)Get(c, "Text")));
                        object cancel = Get(dialog, "CancelButton", "Form");
                        // Button2 is taken to be the first Button that is not the cancel button.
                        object press = button2 ? Controls(dialog).First(c => c.GetType().Name == "Button" && c != cancel) : cancel;
                        press.GetType().GetMethod("PerformClick").Invoke(press, null);
                    }
                }));
                timer.GetType().GetMethod("Start").Invoke(timer, null);
                try
                {
                    FatalError.HandleFatalError(message);
                }
                catch (Exception e)
                {
                    // The exception is kept and checked on the test thread by Assert.Null, rather
                    // than left unhandled on this thread.
                    failure = e;
                }
            });
            thread.Start();
            // Thirty seconds for the dialog to appear and be dismissed; a false Join means the
            // dialog stayed open.
            Assert.True(thread.Join(30000));
            Assert.Null(failure);
            return texts;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TheDialogShowsTheErrorAndButton2OpensTheLogFolder(bool button2)
        {
            string bin = Path.Combine(Path.GetTempPath(), "BackEnd.Tests.opener-" + Guid.NewGuid());
            string opened = Path.Combine(bin, "opened.txt");
            Directory.CreateDirectory(bin);
            // The script writes its first argument to opened.txt; putting its folder first on PATH
            // makes it the xdg-open that is found.
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" > \"" + opened + "\"\n");
            System.Diagnostics.Process.Start("chmod", "+x \"" + Path.Combine(bin, "xdg-open") + "\"").WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            try
            {
                Assert.Contains(ShowAndPress("The disk is full", button2), t => t.Contains("The disk is full"));
                // Pressing Button2 must call xdg-open with the log path, plus the newline that
                // echo adds. Pressing cancel must not call it, so no file exists.
                Assert.Equal(button2 ? NXLogger.GetLogPath() + "\n" : null, File.Exists(opened) ? File.ReadAllText(opened) : null);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(bin, true);
            }
        }
    }
}
