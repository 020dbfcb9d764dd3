/*
 * Checks whether a newer release of a named application is available and offers to open its
 * download link. CheckNewerVersion runs at most once a day, based on the lastCheck time the caller
 * supplies, and returns the time to store for the next call. It streams the update XML and reads
 * the version and url texts inside the element named after the application. At the url text it
 * calls CompleteUpdate, which compares versions and asks the user. Download, parse and
 * version-format errors are shown in an error box rather than thrown.
 */
using System;
using System.Xml;
using System.Windows.Forms;

namespace UpdateCheck
{
    public class UpdateCheck
    {
        private DateTime lastCheck;
        private Version newVersion;
        private Version currentVersion;
        private string url = "";
        private string xmlUrl = "https://updates.example/software/update.xml";
        public UpdateCheck(Version currentVersion, DateTime lastCheck)
        {
            this.currentVersion = currentVersion;
            this.lastCheck = lastCheck;
        }

        public UpdateCheck(Version currentVersion, DateTime lastCheck, string xmlUrl) : this(currentVersion, lastCheck)
        {
            this.xmlUrl = xmlUrl;
        }

        public void CheckNewerVersion( string applicationName, out DateTime newlastCheck ) {
            if (!CheckUpdateInterval())
            {
                newlastCheck = lastCheck;
                return;
            }
            // The new check time is set before downloading, so a failed download still postpones
            // the next attempt by a day.
            newlastCheck = DateTime.Now;
            try {
                using (XmlTextReader reader = new XmlTextReader(xmlUrl)) {
                    reader.DtdProcessing = DtdProcessing.Prohibit;
                    string element = "";
                    bool correctApp = false;
                    reader.MoveToContent();
                    while (reader.Read()) {
                        // Child elements and text count only while inside the element named
                        // applicationName, and element holds the name of the latest child seen
                        // there.
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == applicationName) {
                            correctApp = true;
                        } else if (reader.NodeType == XmlNodeType.EndElement && reader.Name == applicationName) {
                            correctApp = false;
                        } else if (correctApp && reader.NodeType == XmlNodeType.Element) {
                            element = reader.Name;
                        } else if (correctApp && reader.NodeType == XmlNodeType.Text && reader.HasValue) {
                            switch (element) {
                                case "version":
                                    newVersion = new Version(reader.Value);
                                    break;
                                // Reading stops at the url text, so version must come before url
                                // inside the application element for it to be compared, and any
                                // later nodes are never read.
                                case "url":
                                    url = reader.Value;
                                    CompleteUpdate();
                                    return;
                            }
                        }
                    }
                }
            } catch (Exception exc) {
                string caption = "Error";
                string message = string.Format("Error occurred while downloading. Details: {0}", exc.Message);
                MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private bool CheckUpdateInterval() {
            // True only when more than a day has passed: a last check on Monday at 10:00 gives
            // true on Tuesday at 10:01 and false on Tuesday at 09:59.
            if (DateTime.Compare(lastCheck.AddDays(1), DateTime.Now) < 0) return true;
            else return false;
        }

        private void CompleteUpdate() {
            if (currentVersion.CompareTo(newVersion) < 0) {
                string caption = "New version detected";
                string message = "Download the new version?";
                if (DialogResult.Yes == MessageBox.Show(message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question)) {
                    Uri target;
                    // Only an absolute http or https link is passed on to be opened.
                    if (Uri.TryCreate(url, UriKind.Absolute, out target)
                        && (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps)) {
                        System.Diagnostics.Process.Start(target.AbsoluteUri);
                    }
                }
            }
        }
    }
}
