/*
 * A Windows Forms window with two tabs: 'Channels' holds the CSV file, XML file and base channel
 * fields with the two action buttons, and 'Security' holds the user, domain and password. Convert
 * CSV passes the CSV and XML file names to csvToXML. Build channels passes the base channel, the
 * three security fields and that same XML file name to InformationArchitectureBuilder.beginBuild,
 * so the file written by Convert can be read by Build. Each button reports success in the status
 * label and any exception in a message box.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
namespace VelleDor.Utilities {
    /// <summary>
    /// The channel-tree builder: converts a CSV of channel names into the channel XML and builds
    /// those channels under the base channel, signed in with the details of the 'Security' tab.
    /// </summary>
    internal class MainForm : Form {
        private TextBox txtCSVFile = new TextBox();
        private TextBox txtXMLFile = new TextBox();
        private TextBox txtBaseChannel = new TextBox();
        private TextBox txtUserName = new TextBox();
        private TextBox txtDomain = new TextBox();
        private TextBox txtPassword = new TextBox();
        /// <summary>
        /// Shared by both buttons; a failed action leaves its previous text, because the catch
        /// blocks only show a message box.
        /// </summary>
        private Label lblStatus = new Label();

        internal MainForm() {
            Text = "VelleDor Utilities";
            ClientSize = new Size(420, 220);
            TabControl tabs = new TabControl();
            tabs.Dock = DockStyle.Fill;

            TabPage tabChannels = new TabPage("Channels");
            addField(tabChannels, "CSV file", txtCSVFile, 0);
            addField(tabChannels, "XML file", txtXMLFile, 1);
            addField(tabChannels, "Base channel", txtBaseChannel, 2);
            // Starting values the user can edit: a file name with no directory, and the channel
            // path with a trailing slash.
            txtXMLFile.Text = "cmsXMLNav.xml";
            txtBaseChannel.Text = "/Channels/";
            Button btnConvert = new Button();
            btnConvert.Text = "Convert CSV";
            // Buttons sit at y 100, just below the third field row (box at y 70, 20 high), and
            // start at x 110 to line up with the text boxes.
            btnConvert.SetBounds(110, 100, 120, 25);
            btnConvert.Click += new EventHandler(btnConvert_Click);
            Button btnBuild = new Button();
            btnBuild.Text = "Build channels";
            btnBuild.SetBounds(240, 100, 120, 25);
            btnBuild.Click += new EventHandler(btnBuild_Click);
            lblStatus.SetBounds(10, 140, 390, 25);
            tabChannels.Controls.AddRange(new Control[] {btnConvert, btnBuild, lblStatus});

            TabPage tabSecurity = new TabPage("Security");
            addField(tabSecurity, "User", txtUserName, 0);
            addField(tabSecurity, "Domain", txtDomain, 1);
            addField(tabSecurity, "Password", txtPassword, 2);
            // Only the display is masked; Text still returns what was typed, and that is what
            // beginBuild receives.
            txtPassword.PasswordChar = '*';

            tabs.TabPages.AddRange(new TabPage[] {tabChannels, tabSecurity});
            Controls.Add(tabs);
        }

        /// <summary>
        /// Rows are 30 pixels apart, and the label sits 3 pixels below its box so the texts line
        /// up. For example, row 1 puts the label at y 43 and the box at y 40.
        /// </summary>
        private void addField(TabPage tab, string strLabel, TextBox txtField, int intRow) {
            Label lbl = new Label();
            lbl.Text = strLabel;
            lbl.SetBounds(10, 13 + intRow * 30, 95, 20);
            txtField.SetBounds(110, 10 + intRow * 30, 290, 20);
            tab.Controls.AddRange(new Control[] {lbl, txtField});
        }

        private void btnConvert_Click(object sender, EventArgs e) {
            try {
                // Runs synchronously on the UI thread, so the window does not respond until the
                // conversion returns or throws.
                new csvToXML(txtCSVFile.Text, txtXMLFile.Text).convertFile();
                lblStatus.Text = "Written " + txtXMLFile.Text;
            } catch (Exception ex) {
                MessageBox.Show(ex.Message, "Convert CSV");
            }
        }

        private void btnBuild_Click(object sender, EventArgs e) {
            try {
                InformationArchitectureBuilder builder = new InformationArchitectureBuilder();
                // Argument order is base channel, user, domain, password, XML file.
                // ChannelsCreated is read only after beginBuild returns without throwing.
                builder.beginBuild(txtBaseChannel.Text, txtUserName.Text, txtDomain.Text, txtPassword.Text, txtXMLFile.Text);
                lblStatus.Text = builder.ChannelsCreated + " channels created";
            } catch (Exception ex) {
                MessageBox.Show(ex.Message, "Build channels");
            }
        }

        /// <summary>
        /// Windows Forms needs a single-threaded apartment on its UI thread for COM-based features
        /// such as common dialogs and the clipboard.
        /// </summary>
        [STAThread]
        static void Main() {
            Application.Run(new MainForm());
        }
    }
}
