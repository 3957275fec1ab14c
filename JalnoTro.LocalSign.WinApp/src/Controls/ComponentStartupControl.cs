using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace JalnoTro.LocalSign.WinApp.Controls {
    /// <summary>Control used for standardized startup information and interaction with components based on status</summary>
    public partial class ComponentStartupControl : UserControl {
        #region Public Enums

        /// <summary>Component status enum</summary>
        /// <remarks>Used to represent the component's status in the UI</remarks>
        public enum ComponentStatus { Processing = 0, Started = 1, Warning = 2, Error = 3, Unknown = 4 }
        #endregion

        #region Public Events

        /// <summary>Event raised when the HeaderButton is clicked</summary>
        protected event EventHandler<EventArgs> _HeaderButtonClick;

        /// <summary>Subscribable event raised when the HeaderButton is clicked</summary>
        public event EventHandler<EventArgs> HeaderButtonClick { add { _HeaderButtonClick += value; } remove { _HeaderButtonClick -= value; } }

        /// <summary>Event raised when the HeaderLink is clicked</summary>
        protected event EventHandler<EventArgs> _HeaderLinkClick;

        /// <summary>Subscribable event raised when the HeaderLink is clicked</summary>
        public event EventHandler<EventArgs> HeaderLinkClick { add { _HeaderLinkClick += value; } remove { _HeaderLinkClick -= value; } }
        #endregion

        #region Protected Methods

        /// <summary>Executes when <see cref="HeaderButtonClick"/> is raised</summary>
        /// <param name="e">EventArgs</param>
        protected void OnHeaderButtonClick(EventArgs e) { _HeaderButtonClick?.Invoke(this, e); }

        protected void OnHeaderLinkClick(EventArgs e) { _HeaderLinkClick?.Invoke(this, e); }

        #endregion

        #region Public Properties

        /// <summary>Gets or sets the status of the component</summary>
        /// <value>The component status affects multiple aspects visually. When set to 'Warning' or 'Error' the HeaderButton will be made visible.</value>
        public ComponentStatus Status { get { return (ComponentStatus)HeaderImageLabel.ImageIndex; } set { HeaderImageLabel.ImageIndex = (int)value; HeaderButton.Visible = Status == ComponentStatus.Warning || Status == ComponentStatus.Error; Invalidate(); } }

        /// <summary>Gets or sets the text of the HeaderButton</summary>
        /// <value>The value of HeaderButton.Text</value>
        public string HeaderButtonText { get { return HeaderButton.Text; } set { HeaderButton.Text = value; Invalidate(); } }

        /// <summary>
        /// Visibility is also set in the Invalidated handler, which resizes the link as well.
        /// </summary>
        public string HeaderLinkText { get { return HeaderLink.Text; } set { HeaderLink.Text = value; HeaderLink.Visible = !String.IsNullOrEmpty(value); Invalidate(); } }

        /// <summary>Gets or sets the header text</summary>
        /// <value>HeaderText</value>
        public string HeaderText { get { return HeaderTextLabel.Text; } set { HeaderTextLabel.Text = value; Invalidate(); } }

        /// <summary>Gets or sets the message text</summary>
        /// <value>The message text</value>
        /// <remarks>Setting this value to null or empty string will hide the MessagePanel and yield a no border message appearance.</remarks>
        public string MessageText { get { return MessageLabel.Text; } set { MessageLabel.Text = value; ToolTip.SetToolTip(MessageLabel, FormatMessageForTooltip(value)); BorderPanel.Visible = MessagePanel.Visible = !String.IsNullOrEmpty(value); Invalidate(); } }
        #endregion

        #region Constructors

        /// <summary>Constructor</summary>
        public ComponentStartupControl() {
            InitializeComponent();

            Invalidated += ComponentStartupControl_Invalidated;

            // The button only shows in Warning or Error, so setting Processing hides it and clears
            // the message before subscribers run. Refresh paints that state at once, so a handler
            // doing long work on the UI thread does not leave the old state on screen.
            HeaderButton.Click += (sender, e) => {
                Status = ComponentStatus.Processing;
                MessageText = string.Empty;
                Refresh();
                OnHeaderButtonClick(EventArgs.Empty);
            };

            HeaderLink.Click += (sender, e) => {
                OnHeaderLinkClick(EventArgs.Empty);
            };
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Every property setter calls Invalidate, so this runs after each change. It sizes the
        /// link to its measured text plus one image width so the icon and text both fit. For
        /// example, 150 px of text with 16 px images gives 166.
        /// </summary>
        protected void ComponentStartupControl_Invalidated(object sender, InvalidateEventArgs e) {
            if(String.IsNullOrEmpty(HeaderLink.Text)) {
                HeaderLink.Visible = false;
                return;
            }

            HeaderLink.Visible = true;

            // Figure out max width based on length of text + icon image width
            using(Graphics g = CreateGraphics())
                HeaderLink.Width = (int)g.MeasureString(HeaderLink.Text, HeaderLink.Font).Width + ImageList.ImageSize.Width;
        }

        /// <summary>
        /// Wraps at spaces. A word longer than maxCharsPerLine is not split and goes on a line of
        /// its own. With a limit of 10, "aaaa bbbb cccc" becomes "aaaa bbbb " and "cccc ".
        /// </summary>
        protected string FormatMessageForTooltip(string message, int maxCharsPerLine = 100) {
            // Null or empty input gives null rather than an empty string.
            if(String.IsNullOrEmpty(message)) return null;

            // Split message into words
            var words = new List<string>(message.Split(' '));

            // Initialize line list
            var lines = new List<StringBuilder> {new StringBuilder()};

            // Create lines with at most maxCharsPerLine characters
            while(words.Count > 0) {
                // Consecutive spaces produce empty entries, which are skipped.
                if(!String.IsNullOrEmpty(words[0])) {
                    // The length counts the trailing space, so a line can reach maxCharsPerLine +
                    // 1 characters.
                    if(lines[lines.Count - 1].Length + words[0].Length <= maxCharsPerLine)
                        lines[lines.Count - 1].Append(words[0] + " ");
                    else
                        lines.Add(new StringBuilder(words[0] + " "));
                }

                words.RemoveAt(0);
            }

            StringBuilder sb = new StringBuilder();
            // AppendLine ends every line with a newline, the last one too.
            lines.ForEach((line) => { sb.AppendLine(line.ToString()); });

            return sb.ToString();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            // components owns the ImageList and ToolTip.
            if(disposing && (components != null)) {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
        #endregion
    }
}
