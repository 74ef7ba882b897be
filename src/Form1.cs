using System.Drawing;
using System.Windows.Forms;

namespace PreCleanSegy
{
    /// <summary>
    /// The main window: opens a SEG-Y file, filters its traces and saves a clean copy.
    /// </summary>
    public class Form1 : Form
    {
        private Button openButton;
        private Label operatorLabel;
        private TextBox operatorBox;
        private RadioButton ibmButton;
        private RadioButton ieeeButton;
        private Button saveButton;
        private Label statusLabel;

        public Form1()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            openButton = new Button { Text = "Open...", Location = new Point(12, 12), Width = 90 };
            operatorLabel = new Label { Text = "Operator:", Location = new Point(12, 50), AutoSize = true };
            operatorBox = new TextBox { Location = new Point(90, 47), Width = 360 };
            ibmButton = new RadioButton { Text = "IBM float", Location = new Point(12, 82), AutoSize = true };
            ieeeButton = new RadioButton { Text = "IEEE float", Location = new Point(120, 82), AutoSize = true, Checked = true };
            // Save has nothing to write until a file is open.
            saveButton = new Button { Text = "Save...", Location = new Point(360, 80), Width = 90, Enabled = false };
            statusLabel = new Label { Location = new Point(12, 120), Size = new Size(440, 40) };

            Text = "PreCleanSegy";
            ClientSize = new Size(464, 170);
            Controls.AddRange(new Control[] { openButton, operatorLabel, operatorBox, ibmButton, ieeeButton, saveButton, statusLabel });
        }
    }
}
