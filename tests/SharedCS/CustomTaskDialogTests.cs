using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using SharedCS;
using Xunit;

namespace BackEnd.Tests.SharedCS
{
    /// <summary>
    /// Needs an X display (Xvfb). The test project has no WinForms reference, so the dialog is
    /// driven by reflection.
    /// </summary>
    public class CustomTaskDialogTests
    {
        private static readonly Type Dialog = typeof(CustomTaskDialogConfig).Assembly.GetType("SharedCS.CustomTaskDialog");
        private static readonly Assembly Forms = Dialog.BaseType.Assembly;

        private static object Get(object control, string property)
        {
            return Forms.GetType("System.Windows.Forms.Control").GetProperty(property).GetValue(control);
        }

        /// <summary>
        /// Clicks the button with this text under the control; false when there is none.
        /// </summary>
        private static bool Press(object control, string text)
        {
            if (control.GetType().Name == "Button" && text == (string)Get(control, "Text"))
            {
                control.GetType().GetMethod("PerformClick").Invoke(control, null);
                return true;
            }
            foreach (object child in (IEnumerable)Get(control, "Controls"))
            {
                if (Press(child, text))
                {
                    return true;
                }
            }
            return false;
        }

        [Theory]
        [InlineData(1, "Button1")]
        [InlineData(2, "Button2")]
        public void DialogReturnsTheButtonPressed(int button, string expected)
        {
            var config = new CustomTaskDialogConfig
            {
                titleString = "Title", icon = new Bitmap(32, 32), headerString = "Header", contentString = "Content",
                button1String = "Close", button2String = "Open log folder"
            };
            string text = 1 == button ? config.button1String : config.button2String;

            // A WinForms timer on this thread ticks inside the dialog's modal loop.
            object timer = Activator.CreateInstance(Forms.GetType("System.Windows.Forms.Timer"));
            bool pressed = false;
            int ticks = 0;
            timer.GetType().GetProperty("Interval").SetValue(timer, 200);
            timer.GetType().GetEvent("Tick").AddEventHandler(timer, new EventHandler((sender, e) =>
            {
                foreach (object form in (IEnumerable)Forms.GetType("System.Windows.Forms.Application").GetProperty("OpenForms").GetValue(null))
                {
                    pressed = Press(form, text) || pressed;
                    if (pressed || ++ticks > 25)
                    {
                        timer.GetType().GetMethod("Stop").Invoke(timer, null);
                        form.GetType().GetMethod("Close").Invoke(form, null);
                        break;
                    }
                }
            }));
            timer.GetType().GetMethod("Start").Invoke(timer, null);

            object result = Dialog.GetMethod("ShowCustomTaskDialogSync").Invoke(null, new object[] { config });

            Assert.True(pressed);
            Assert.Equal(expected, result.ToString());
        }
    }
}
