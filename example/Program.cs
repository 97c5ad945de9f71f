namespace DecodeCapture
{
    using System;
    using System.Globalization;
    using System.IO;
    using DecodeUtils.Enums;
    using DecodeUtils.Events;
    using DecoderNFC;

    /// <summary>
    /// Plays the analyzer's part: reads a capture file, hands each frame to CDecoderNFC and prints
    /// what it decoded.
    /// </summary>
    public static class CProgram
    {
        /// <summary>
        /// Decodes the capture file named by the first argument: one frame a line,
        /// "&lt;sender&gt; &lt;hex bytes&gt;".
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: DecodeCapture <capture file>   (one frame a line: <sender> <hex bytes>)");
                return 1;
            }

            var decoder = new CDecoderNFC();
            decoder.Init();
            Console.WriteLine("Reader frames: " + string.Join(", ", decoder.GetReaderFrames()));
            Console.WriteLine("Card frames: " + string.Join(", ", decoder.GetCardFrames()));

            var lines = File.ReadAllLines(args[0]);
            for (var i = 0; i < lines.Length; i++)
            {
                var line = lines[i].Trim();
                if (line.Length == 0)
                {
                    continue;
                }

                var frame = ParseFrame(line);
                if (frame == null)
                {
                    Console.WriteLine("line " + (i + 1) + ": cannot read \"" + line + "\", skipped");
                    continue;
                }

                Console.WriteLine();
                Console.WriteLine(line);
                var decoded = decoder.Decode(frame);
                if (decoded == null)
                {
                    Console.WriteLine("  not an NFC sender: left to other decoders");
                    continue;
                }

                Console.WriteLine("  " + decoded.Direction + " " + decoded.EventType.EventType + ", status " + decoded.Status);
                PrintNodes(decoded, decoded.ValueNode, "    ");
            }

            return 0;
        }

        /// <summary>
        /// Reads "&lt;sender&gt; &lt;hex bytes&gt;"; null when the sender is no ESender name, a byte is
        /// not two hex digits or there is no byte.
        /// </summary>
        private static CEvent ParseFrame(string line)
        {
            var tokens = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length < 2 || Array.IndexOf(Enum.GetNames(typeof(ESender)), tokens[0]) < 0)
            {
                return null;
            }

            var bytes = new byte[tokens.Length - 1];
            for (var i = 1; i < tokens.Length; i++)
            {
                if (tokens[i].Length != 2 || !byte.TryParse(tokens[i], NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out bytes[i - 1]))
                {
                    return null;
                }
            }

            return new CEvent((ESender)Enum.Parse(typeof(ESender), tokens[0]), bytes);
        }

        /// <summary>
        /// Prints the children of node, one a line, indented by depth, with their statuses.
        /// </summary>
        private static void PrintNodes(CEvent decoded, CEventNode node, string indent)
        {
            foreach (var child in node.Nodes)
            {
                var status = child.EventNodeStatus;
                if (status == null)
                {
                    Console.WriteLine(indent + child.Value);
                }
                else
                {
                    Console.WriteLine(indent + child.Value + "  [" + status.StatusName + ": " + status.StatusDescription
                        + " | " + CNfcIp1Status.GetErrorLabel(status.StatusName)
                        + " | " + CNfcIp1Status.IsRelevantError(status.StatusName, decoded.EventType) + "]");
                }

                PrintNodes(decoded, child, indent + "  ");
            }
        }
    }
}
