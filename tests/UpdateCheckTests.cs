/*
 * Tests UpdateCheck by writing a version list to a temporary file, running CheckNewerVersion on it
 * and closing each dialog it opens from a WinForms timer that records the dialog's caption. Both
 * tests share the Check helper. The fact covers how lastCheck is handled, and the theory covers
 * list entries, url schemes and a missing file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace UpdateCheck
{
    public class UpdateCheckTests
    {
        // Runs the checker for App 1.0 on a list (null: a missing file), answers every dialog with
        // answer, and returns the dialogs' captions in order.
        private static List<string> Check(string list, DialogResult answer, DateTime lastCheck, out DateTime newlastCheck) {
            string path = Path.GetTempFileName();
            // GetTempFileName creates the file, so a null list must delete it to reach the
            // missing-file case; any other list is wrapped in a list root element.
            if (list == null) File.Delete(path); else File.WriteAllText(path, "<list>" + list + "</list>");
            List<string> captions = new List<string>();
            // Ticks arrive through the message loop that a modal dialog runs, so the handler can
            // answer dialogs while CheckNewerVersion waits inside one.
            using (Timer timer = new Timer { Interval = 50 }) {
                timer.Tick += (sender, e) => {
                    if (Application.OpenForms.Count == 0) return;
                    Form dialog = Application.OpenForms[Application.OpenForms.Count - 1];
                    captions.Add(dialog.Text);
                    dialog.DialogResult = answer;
                    dialog.Close();
                };
                timer.Start();
                new UpdateCheck(new Version(1, 0), lastCheck, path).CheckNewerVersion("App", out newlastCheck);
            }
            return captions;
        }

        [Fact]
        public void NewerVersionPromptsOnceADay() {
            string list = "<App><version>2.0</version><url>http://localhost/a</url></App>";
            DateTime before = DateTime.Now, newlastCheck;
            // This check shows one dialog, and newlastCheck must be a time between before and the
            // end of the check.
            Assert.Equal(new[] { "New version detected" }, Check(list, DialogResult.No, DateTime.MinValue, out newlastCheck));
            Assert.InRange(newlastCheck, before, DateTime.Now);
            DateTime lastCheck = DateTime.Now.AddHours(-1);
            // With lastCheck set an hour ago, no dialog appears and the old value comes back
            // unchanged.
            Assert.Empty(Check(list, DialogResult.No, lastCheck, out newlastCheck));
            Assert.Equal(lastCheck, newlastCheck);
        }

        [Theory]
        [InlineData("<App><version>1.0</version><url>http://localhost/a</url></App>", DialogResult.Yes, "")]
        [InlineData("<App><url>http://localhost/a</url><version>2.0</version></App>", DialogResult.Yes, "")]
        [InlineData("<App><version>2.0</version></App><Other><version>3.0</version><url>http://localhost/b</url></Other>", DialogResult.Yes, "")]
        [InlineData("<App><version>2.0</version><url>ftp://localhost/a</url></App>", DialogResult.Yes, "New version detected")]
        // Yes on an https url reaches Process.Start, which throws under Mono, so the error box follows.
        [InlineData("<App><version>2.0</version><url>https://localhost/a</url></App>", DialogResult.Yes, "New version detected,Error")]
        [InlineData(null, DialogResult.OK, "Error")]
        public void ListRules(string list, DialogResult answer, string captions) {
            DateTime newlastCheck;
            // Captions are joined with commas, so an empty string means no dialog appeared.
            Assert.Equal(captions, string.Join(",", Check(list, answer, DateTime.MinValue, out newlastCheck)));
        }
    }
}
