/*
 * Opens a SEG-Y file, optionally convolves each trace with an operator the user types, and saves a
 * copy with IBM or IEEE float samples. The Open handler runs Describe, which reads and checks the
 * 3600 header bytes through ReadHeaders. Only when that succeeds are inputPath stored and Save
 * enabled, so Save can only be used after a path has passed the header checks. The Save handler
 * passes that path, the operator text and format code 1 or 5 from the radio buttons to Clean.
 * Clean streams the file one trace at a time: big-endian bytes become native floats, IBM becomes
 * IEEE if needed, the trace is convolved, and the samples go back to the chosen format and byte
 * order.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace PreCleanSegy
{
    /// <summary>
    /// The main window: opens a SEG-Y file, filters its traces and saves a clean copy.
    /// </summary>
    public class Form1 : Form
    {
        private const string SegyFilter = "SEG-Y files (*.sgy;*.segy)|*.sgy;*.segy|All files (*.*)|*.*";

        private Button openButton;
        private Label operatorLabel;
        private TextBox operatorBox;
        private RadioButton ibmButton;
        private RadioButton ieeeButton;
        private Button saveButton;
        private Label statusLabel;
        /// <summary>
        /// Set only after Describe accepts the file; Clean reopens the file at save time.
        /// </summary>
        private string inputPath;

        public Form1()
        {
            InitializeComponent();
        }

        private void OpenButton_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = SegyFilter })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                try
                {
                    // Describe runs before inputPath is assigned, so a rejected file leaves the
                    // previous path and the Save button's state untouched.
                    statusLabel.Text = Describe(dialog.FileName);
                    inputPath = dialog.FileName;
                    saveButton.Enabled = true;
                }
                catch (Exception ex)
                {
                    // Errors from Describe, such as a short file or an unsupported format code,
                    // are shown in a message box instead of escaping the event handler.
                    MessageBox.Show(this, ex.Message, Text);
                }
            }
        }

        private void SaveButton_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog { Filter = SegyFilter })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                try
                {
                    // The IBM radio button maps to format code 1 and anything else maps to 5;
                    // these are the two codes ReadHeaders accepts.
                    int traces = Clean(inputPath, dialog.FileName, operatorBox.Text, ibmButton.Checked ? 1 : 5);
                    statusLabel.Text = $"{traces} traces written to {dialog.FileName}";
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message, Text);
                }
            }
        }

        /// <summary>
        /// Reads the headers of the SEG-Y file at path and describes its traces and sample format.
        /// </summary>
        internal static string Describe(string path)
        {
            using (FileStream input = File.OpenRead(path))
            {
                byte[] headers = ReadHeaders(input, out int samples, out int format, out int traces);
                // ReadHeaders has already rejected every code except 1 and 5, so any code other
                // than 1 here is IEEE.
                string formatName = format == 1 ? "IBM float" : "IEEE float";
                // Offset 3216 is byte 16 of the binary header, which SEG-Y uses for the sample
                // interval.
                return $"{Path.GetFileName(path)}: {traces} traces of {samples} samples at {ReadUInt16(headers, 3216)} µs, {formatName}";
            }
        }

        /// <summary>
        /// Writes a copy of the SEG-Y file at inputPath to outputPath with every trace convolved
        /// with the coefficients in operatorText and its samples in outputFormat (1 = IBM float,
        /// 5 = IEEE float). Returns the number of traces written.
        /// </summary>
        internal static unsafe int Clean(string inputPath, string outputPath, string operatorText, int outputFormat)
        {
            // The operator and the input are checked before the output is created, so a refusal
            // writes nothing.
            string[] words = operatorText.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // Splitting with a null separator array breaks on any white space, so " 1  2\t3 "
            // gives 1, 2, 3. An empty or blank text gives an empty operator, and the traces are
            // then copied unfiltered.
            double[] op = new double[words.Length];
            for (int i = 0; i < words.Length; i++)
            {
                // Because the invariant culture is used, a decimal comma such as "0,25" fails here
                // instead of being read under the local culture.
                if (!double.TryParse(words[i], NumberStyles.Float, CultureInfo.InvariantCulture, out op[i]))
                {
                    throw new FormatException($"The operator coefficient \"{words[i]}\" is not a number.");
                }
            }

            using (FileStream input = File.OpenRead(inputPath))
            {
                // ReadHeaders leaves the stream at byte 3600, so the reader below starts on the
                // first trace header.
                byte[] headers = ReadHeaders(input, out int samples, out int format, out int traces);
                BinaryReader reader = new BinaryReader(input);
                // The new format code is stored big-endian. On a little-endian machine 5 is
                // swapped to 0x0500, whose native bytes are 00 05. Offset 3224 is the same field
                // ReadHeaders checked.
                byte[] formatCode = BitConverter.GetBytes(BitConverter.IsLittleEndian ? SegyConvert.Swap((ushort)outputFormat) : (ushort)outputFormat);
                Array.Copy(formatCode, 0, headers, 3224, 2);

                // The output file is created only after every check above has passed.
                using (FileStream output = File.Create(outputPath))
                {
                    output.Write(headers, 0, headers.Length);
                    // x and z are allocated once and reused for every trace, since all traces
                    // share one sample count.
                    double[] x = new double[samples];
                    double[] z = new double[samples];
                    // traces counts only whole traces, so any bytes after the last complete trace
                    // are not copied.
                    for (int t = 0; t < traces; t++)
                    {
                        byte[] traceHeader = reader.ReadBytes(240);
                        byte[] data = reader.ReadBytes(4 * samples);
                        // Pinning lets the sample bytes be converted in place as floats. After
                        // that, data holds the converted bytes that are written below.
                        fixed (byte* bytes = data)
                        {
                            float* values = (float*)bytes;
                            if (BitConverter.IsLittleEndian)
                            {
                                // SEG-Y samples are big-endian; this puts them in native order
                                // before any arithmetic.
                                SegyConvert.SwapArray(values, samples);
                            }
                            if (format == 1)
                            {
                                // Converts in place, because the input and output buffers are the
                                // same.
                                SegyConvert.ibm2ieee(values, values, samples);
                            }
                            // The operator's first index is -(length / 2), which centres an odd
                            // operator on its middle coefficient and keeps the trace aligned.
                            if (op.Length > 0)
                            {
                                for (int i = 0; i < samples; i++)
                                {
                                    // Samples are widened to double for conv, and the results are
                                    // narrowed back to float below.
                                    x[i] = values[i];
                                }
                                fixed (double* px = x, py = op, pz = z)
                                {
                                    // For the operator 1 2 3 the first index is -(3 / 2) = -1, and
                                    // the trace 1, 2, 3, 4 becomes 4, 10, 16, 17 (for example, z1
                                    // = 1·3 + 2·2 + 3·1). A four-coefficient operator starts at
                                    // -2.
                                    SegyConvert.conv(samples, 0, px, op.Length, -(op.Length / 2), py, samples, 0, pz);
                                }
                                for (int i = 0; i < samples; i++)
                                {
                                    values[i] = (float)z[i];
                                }
                            }
                            // Any outputFormat other than 1 leaves the IEEE samples as they are.
                            if (outputFormat == 1)
                            {
                                SegyConvert.ieee2ibm(values, values, samples);
                            }
                            if (BitConverter.IsLittleEndian)
                            {
                                // Swapping back to big-endian comes after all conversions, so the
                                // bytes in data match the format code written to the header.
                                SegyConvert.SwapArray(values, samples);
                            }
                        }
                        // Trace headers are copied byte for byte; only the samples change.
                        output.Write(traceHeader, 0, traceHeader.Length);
                        output.Write(data, 0, data.Length);
                    }
                    // This equals the count from ReadHeaders, since each pass of the loop writes
                    // one trace.
                    return traces;
                }
            }
        }

        /// <summary>
        /// Reads the 3200-byte text header and the 400-byte binary header, and refuses a file that
        /// is too short for them or whose samples are neither IBM (1) nor IEEE (5) floats.
        /// </summary>
        private static byte[] ReadHeaders(FileStream input, out int samples, out int format, out int traces)
        {
            string name = Path.GetFileName(input.Name);
            // Checking the length first means a truncated file gets this message instead of an
            // index error from the offset reads below.
            if (input.Length < 3600)
            {
                throw new InvalidDataException($"{name} is shorter than the 3600 bytes of the SEG-Y headers.");
            }
            // The BinaryReader is not disposed, because disposing it would close the stream the
            // caller still reads from.
            byte[] headers = new BinaryReader(input).ReadBytes(3600);
            // Offset 3220 is byte 20 of the binary header, which holds the number of samples per
            // trace.
            samples = ReadUInt16(headers, 3220);
            format = ReadUInt16(headers, 3224);
            if (format != 1 && format != 5)
            {
                throw new InvalidDataException($"{name} has sample format code {format}; only 1 (IBM float) and 5 (IEEE float) are supported.");
            }
            // Each trace is a 240-byte header plus 4 bytes per sample. For 4 samples and a
            // 4112-byte file this gives (4112 - 3600) / 256 = 2.
            traces = (int)((input.Length - 3600) / (240 + 4 * samples));
            return headers;
        }

        /// <summary>
        /// Reads the big-endian 2-byte integer at offset.
        /// </summary>
        private static int ReadUInt16(byte[] data, int offset)
        {
            ushort value = BitConverter.ToUInt16(data, offset);
            // SEG-Y header integers are big-endian, so on a little-endian machine the natively
            // read value is byte-swapped.
            return BitConverter.IsLittleEndian ? SegyConvert.Swap(value) : value;
        }

        /// <summary>
        /// Builds the controls in code. IEEE float starts checked, so Save writes format 5 unless
        /// IBM is chosen.
        /// </summary>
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

            openButton.Click += OpenButton_Click;
            saveButton.Click += SaveButton_Click;

            Text = "PreCleanSegy";
            ClientSize = new Size(464, 170);
            Controls.AddRange(new Control[] { openButton, operatorLabel, operatorBox, ibmButton, ieeeButton, saveButton, statusLabel });
        }
    }
}
