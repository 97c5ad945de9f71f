/*
 * Drives CDecoderNFC the way a capture analyzer would. Each test builds a decoder through
 * NewDecoder, then feeds it hex frames tagged with a sender, and the decoder carries state from
 * one frame to the next within a test. Ok asserts that a frame decodes cleanly under a given
 * label, while Decode returns the raw CEvent for tests that inspect statuses and error codes. Node
 * and Values search the decoded CEventNode tree by value text, so the assertions depend on the
 * exact wording the decoder produces. Other tests cover the label lists, the CNfcIp1Status
 * descriptions and relevance rules, and the command-line entry point.
 */
namespace DecoderNFC.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using DecodeCapture;
    using DecodeUtils.Enums;
    using DecodeUtils.Events;
    using DecoderNFC;
    using Xunit;

    /// <summary>
    /// Drives CDecoderNFC as the analyzer does: Init once, then Decode frame after frame.
    /// </summary>
    public class CDecoderNFCTests
    {
        /// <summary>
        /// Shared frames reused by several tests. The F0-led and B2 4D-led forms are the two
        /// framings that DecodesNfcDepActivationInBothFramings checks, and the Pni0/Pni1 pairs
        /// drive the PNI sequence tests.
        /// </summary>
        private const string AtrReqF0 = "F0 11 D4 00 01 02 03 04 05 06 07 08 09 0A 00 00 00 32 FB F7";
        private const string AtrResF0 = "F0 12 D5 01 01 02 03 04 05 06 07 08 09 0A 00 00 00 0E 32 1F DB";
        private const string DepReqPni0 = "F0 06 D4 06 00 AA BB E6 C8";
        private const string DepResPni0 = "F0 06 D5 07 00 CC DD AC E8";
        private const string DepReqPni1 = "F0 04 D4 06 01 2B 44";
        private const string DslReq = "F0 03 D4 08 5C 7A";
        private const string DslRes = "F0 03 D5 09 0D 72";
        private const string PollingReq = "B2 4D 06 00 FF FF 01 00 3A 10";

        [Fact]
        public void DecodesNfcAActivation()
        {
            // Order matters here: a SENS_RES is only recognised after SENS_REQ or ALL_REQ (see
            // ExpectsSensResOnlyAfterSensOrAllReq), and the five-byte NFCID1 answer is read as
            // such because SDD_REQ came just before.
            var decoder = NewDecoder();
            Ok(decoder, ESender.Reader, "26", "SENS_REQ");
            var sensRes = Ok(decoder, ESender.Picc, "44 00", "SENS_RES");
            Assert.Contains("NFCID1 size: double", Values(sensRes));
            Assert.Contains("Bit frame Single Device Detection: 4", Values(sensRes));
            Ok(decoder, ESender.Reader, "93 20", "SDD_REQ");
            var nfcid = Ok(decoder, ESender.Picc, "08 12 34 56 4C", "NFCID1");
            // The SDD answer splits into four NFCID1 bytes and a BCC, and only the first byte
            // carries the "dynamically generated" note.
            Assert.Equal(new[] { "NFCID1-0: 08 (dynamically generated)", "NFCID1-1: 12", "NFCID1-2: 34", "NFCID1-3: 56", "BCC: 4C" }, Values(nfcid));
            var selReq = Ok(decoder, ESender.Reader, "93 70 08 12 34 56 4C EB 93", "SEL_REQ");
            Assert.Contains("CRC: EB 93", Values(selReq));
            var selRes = Ok(decoder, ESender.Picc, "40 FA 13", "SEL_RES");
            Assert.Contains("Target compliant with NFC Transport", Values(selRes));
            var slpReq = Ok(decoder, ESender.Reader, "50 00 57 CD", "SLP_REQ");
            Assert.Equal(new[] { "SLP_REQ: 50 00", "CRC: 57 CD" }, Values(slpReq));
            // ALL_REQ re-enables SENS_RES recognition after SLP_REQ. ESender.Tag is accepted on
            // the answer just like Picc, whereas Card frames are not decoded at all.
            Ok(decoder, ESender.Reader, "52", "ALL_REQ");
            Ok(decoder, ESender.Tag, "44 00", "SENS_RES");
        }

        [Fact]
        public void DecodesNfcFPolling()
        {
            var decoder = NewDecoder();
            // POLLING_REQ and POLLING_RES are decoded and labelled even though IsNFCType rejects
            // POLLING_REQ in TakesLabelsFromSettings.
            Ok(decoder, ESender.Reader, PollingReq, "POLLING_REQ");
            var response = Ok(decoder, ESender.Picc, "B2 4D 12 01 01 02 03 04 05 06 07 08 00 00 00 00 00 00 00 00 B5 FD", "POLLING_RES");
            Assert.Equal(new[] { "01", "02", "03", "04", "05", "06", "07", "08" }, Node(response, "NFCID2").Nodes.Select(n => n.Value));

            // A response that stops before PAD yields InvalidLength. NFCID2 is still fully filled,
            // PAD has no children, and the CRC node gets no status, so no CRC verdict is given on
            // a truncated frame.
            Decode(decoder, ESender.Reader, PollingReq);
            var noPad = Decode(decoder, ESender.Picc, "B2 4D 0A 01 01 02 03 04 05 06 07 08 09 4E");
            Assert.Equal(EErrorCode.InvalidLength, noPad.Status);
            Assert.Equal(8, Node(noPad, "NFCID2").Nodes.Count);
            Assert.Empty(Node(noPad, "PAD").Nodes);
            Assert.Null(Node(noPad, "CRC").EventNodeStatus);
            // After a polling request, a frame that does not fit the response layout falls back to
            // the Unknown label.
            Decode(decoder, ESender.Reader, PollingReq);
            Assert.Equal("Unknown", Decode(decoder, ESender.Picc, "01 02 03").EventType.EventType);
        }

        [Fact]
        public void DecodesNfcDepActivationInBothFramings()
        {
            var decoder = NewDecoder();
            var atrReq = Ok(decoder, ESender.Reader, AtrReqF0, "ATR_REQ");
            // LEN is shown in hex together with its decimal byte count, here 0x11 = 17.
            Assert.Equal("LEN: 11 (17 bytes)", atrReq.ValueNode.Nodes[0].Value);
            Assert.Equal(10, Node(atrReq, "NFCID3i").Nodes.Count);
            Assert.Equal("General bytes are available", Node(atrReq, "PPi").Nodes[1].Value);
            var atrRes = Ok(decoder, ESender.Picc, AtrResF0, "ATR_RES");
            // The TO node shows both the raw byte and the derived RWT; the expected text fixes the
            // exact millisecond rounding.
            Assert.Equal("TO: 0E (RWT = 4949 ms)", Node(atrRes, "TO").Value);
            // The same ATR_REQ body under the B2 4D framing must decode to the same NFCID3i bytes.
            var atrReqF = Ok(decoder, ESender.Reader, "B2 4D 11 D4 00 01 02 03 04 05 06 07 08 09 0A 00 00 00 32 58 0D", "ATR_REQ");
            Assert.Equal("01", Node(atrReqF, "NFCID3i").Nodes[0].Value);
            Ok(decoder, ESender.Picc, "B2 4D 12 D5 01 01 02 03 04 05 06 07 08 09 0A 00 00 00 0E 32 38 A0", "ATR_RES");
            Ok(decoder, ESender.Reader, "F0 0E D4 02 01 02 03 04 05 06 07 08 09 0A 00 16 BB", "WUP_REQ");
            Ok(decoder, ESender.Picc, "F0 04 D5 03 00 C6 71", "WUP_RES");
            var pslReq = Ok(decoder, ESender.Reader, "F0 06 D4 04 00 12 03 FD 3C", "PSL_REQ");
            // The BRS byte is split into DSI and DRI child nodes, each with its divisor, and the
            // FSL node's first child is its LR text.
            Assert.Equal(new[] { "DSI: 2 (Divisor = 4)", "DRI: 2 (Divisor = 4)" }, Node(pslReq, "BRS").Nodes.Select(n => n.Value));
            Assert.Equal("LR: Only Byte 0 to Byte 255 is valid in the Transport Data", Node(pslReq, "FSL").Nodes[0].Value);
            Ok(decoder, ESender.Picc, "F0 04 D5 05 00 16 25", "PSL_RES");
        }

        [Fact]
        public void DecodesNfcDepDataExchange()
        {
            var decoder = NewDecoder();
            // PNI state is shared across frames: a DEP_REQ with PNI 1 passes here only because a
            // DEP_RES answered the PNI 0 request (compare ChecksPniSequence).
            Ok(decoder, ESender.Reader, DepReqPni0, "DEP_REQ");
            var depRes = Ok(decoder, ESender.Picc, DepResPni0, "DEP_RES");
            Assert.Equal(new[] { "CC", "DD" }, Node(depRes, "Data").Nodes.Select(n => n.Value));
            Ok(decoder, ESender.Reader, DepReqPni1, "DEP_REQ");
            // Ok checks every node for a status, so these ACK, NACK, attention and timeout frames
            // must leave PNI tracking free of errors at this point in the exchange.
            Ok(decoder, ESender.Reader, "F0 04 D4 06 51 AE 16", "DEP_REQ_NACK");
            Ok(decoder, ESender.Picc, "F0 04 D5 07 51 AA 55", "DEP_RES_NACK");
            Ok(decoder, ESender.Reader, "F0 04 D4 06 42 B4 34", "DEP_REQ_ACK");
            Ok(decoder, ESender.Picc, "F0 04 D5 07 42 B0 77", "DEP_RES_ACK");
            Ok(decoder, ESender.Reader, "F0 04 D4 06 80 AA D1", "ATTENTION");
            Ok(decoder, ESender.Picc, "F0 04 D5 07 80 AE 92", "TARGET_PRESENT");
            Ok(decoder, ESender.Reader, "F0 05 D4 06 90 05 F9 C3", "DEP_REQ_TIMEOUT");
            var timeout = Ok(decoder, ESender.Picc, "F0 05 D5 07 90 05 9E 85", "DEP_RES_TIMEOUT");
            // The timeout response exposes its RTOX value as a top-level node.
            Assert.Contains("RTOX: 5", Values(timeout));
        }

        [Fact]
        public void DecodesNfcDepDeactivation()
        {
            var decoder = NewDecoder();
            // Each deactivation request and response must decode cleanly in sequence.
            Ok(decoder, ESender.Reader, DslReq, "DSL_REQ");
            Ok(decoder, ESender.Picc, DslRes, "DSL_RES");
            Ok(decoder, ESender.Reader, "F0 03 D4 0A 4E 59", "RLS_REQ");
            Ok(decoder, ESender.Picc, "F0 03 D5 0B 1F 51", "RLS_RES");
        }

        [Fact]
        public void LabelsUnknownFramesAndLeavesOtherSendersAlone()
        {
            var decoder = NewDecoder();
            // An unrecognised reader frame is labelled Unknown and each of its bytes becomes one
            // top-level node.
            var unknown = Decode(decoder, ESender.Reader, "01 02 03");
            Assert.Equal("Unknown", unknown.EventType.EventType);
            Assert.Equal(new[] { "01", "02", "03" }, Values(unknown));
            // Decode returns null for ESender.Card, leaving the frame to other decoders; CProgram
            // reports such frames as "left to other decoders".
            Assert.Null(Decode(decoder, ESender.Card, "26"));
        }

        [Fact]
        public void TakesLabelsFromSettings()
        {
            // The label lists need no Init. The reader list holds 16 labels and the card list 14;
            // ATTENTION appears in both, while Unknown appears only on the reader side.
            var decoder = new CDecoderNFC();
            var reader = decoder.GetReaderFrames();
            var card = decoder.GetCardFrames();
            Assert.Equal(16, reader.Count);
            Assert.Equal(14, card.Count);
            Assert.Contains("ATTENTION", reader);
            Assert.Contains("ATTENTION", card);
            Assert.Contains("Unknown", reader);
            Assert.DoesNotContain("Unknown", card);
            Assert.Contains("RLS_REQ", reader);
            Assert.Contains("RLS_RES", card);
            Assert.True(CNFCType.IsNFCType("DEP_RES_TIMEOUT"));
            Assert.False(CNFCType.IsNFCType("POLLING_REQ"));
            var type = new CNFCType(CNFCType.ENFCType.DEP_REQ);
            // ChangeType replaces the held type rather than adding to it.
            type.ChangeType(CNFCType.ENFCType.DEP_RES);
            Assert.True(type.IsType(CNFCType.ENFCType.DEP_RES));
            Assert.False(type.IsType(CNFCType.ENFCType.DEP_REQ));
        }

        [Fact]
        public void DescribesErrorStatusesAndWhereTheyCount()
        {
            // Both PNI statuses share one error label. Each status's description must also be
            // reachable again through GetDescription using its StatusName.
            var labels = new Dictionary<CNfcIp1Status.ENfcIp1Status, string>
            {
                { CNfcIp1Status.ENfcIp1Status.InvalidPniInitiator, "PNI validity" },
                { CNfcIp1Status.ENfcIp1Status.InvalidPniTarget, "PNI validity" },
                { CNfcIp1Status.ENfcIp1Status.InvalidLenByte, "LEN byte validity" },
                { CNfcIp1Status.ENfcIp1Status.InvalidDataLength, "Data payload length validity" }
            };
            foreach (var pair in labels)
            {
                var status = new CNfcIp1Status(pair.Key);
                Assert.Equal(status.StatusDescription, status.GetDescription(status.StatusName));
                Assert.Equal(pair.Value, CNfcIp1Status.GetErrorLabel(status.StatusName));
            }

            // Lookups by name return the empty string for an unrecognised name, from both
            // GetDescription and GetErrorLabel.
            Assert.Equal(CNfcIp1Status.InvalidLenByteDesc, new CNfcIp1Status().GetDescription("INVALID_LEN_BYTE"));
            Assert.NotEmpty(new CNfcIp1Status().GetDescription("CRC_ERROR"));
            Assert.Empty(new CNfcIp1Status().GetDescription("OTHER"));
            Assert.Empty(CNfcIp1Status.GetErrorLabel("OTHER"));

            // Relevance depends on both the status and the frame type. PNI initiator errors count
            // on DEP_REQ_NACK but not on DEP_RES, and target errors count the other way round.
            // CRC_ERROR counts on RLS_RES but not on SEL_RES, and data length counts on DEP_RES
            // but not on DEP_REQ.
            Assert.Equal(ERelevantError.error, Relevant(CNfcIp1Status.InvalidPniInitiator, CNFCType.ENFCType.DEP_REQ_NACK));
            Assert.Equal(ERelevantError.none, Relevant(CNfcIp1Status.InvalidPniInitiator, CNFCType.ENFCType.DEP_RES));
            Assert.Equal(ERelevantError.error, Relevant(CNfcIp1Status.InvalidPniTarget, CNFCType.ENFCType.DEP_RES_ACK));
            Assert.Equal(ERelevantError.none, Relevant(CNfcIp1Status.InvalidPniTarget, CNFCType.ENFCType.DEP_REQ));
            Assert.Equal(ERelevantError.error, Relevant("CRC_ERROR", CNFCType.ENFCType.RLS_RES));
            Assert.Equal(ERelevantError.error, Relevant(CNfcIp1Status.InvalidLenByte, CNFCType.ENFCType.WUP_REQ));
            Assert.Equal(ERelevantError.none, Relevant("CRC_ERROR", CNFCType.ENFCType.SEL_RES));
            Assert.Equal(ERelevantError.error, Relevant(CNfcIp1Status.InvalidDataLength, CNFCType.ENFCType.DEP_RES));
            Assert.Equal(ERelevantError.none, Relevant(CNfcIp1Status.InvalidDataLength, CNFCType.ENFCType.DEP_REQ));
            Assert.Equal(ERelevantError.none, Relevant("OTHER", CNFCType.ENFCType.DEP_REQ));
        }

        [Fact]
        public void ChecksPniSequence()
        {
            // On a fresh decoder, a first DEP_REQ with PNI 1 is flagged on its PNI node, with the
            // quoted description.
            var first = Decode(NewDecoder(), ESender.Reader, DepReqPni1);
            Assert.Equal("INVALID_PNI_INITIATOR", Node(first, "PNI").EventNodeStatus.StatusName);
            Assert.Equal("Invalid PNI: First DEP_REQ must have a PNI = 0", Node(first, "PNI").EventNodeStatus.StatusDescription);

            var decoder = NewDecoder();
            Decode(decoder, ESender.Reader, DepReqPni0);
            // A response whose PNI (1) does not match the request's PNI (0) is flagged as a target
            // error, and that error is relevant for the decoded frame type.
            var wrongRes = Decode(decoder, ESender.Picc, "F0 04 D5 07 01 2F 07");
            Assert.Equal("INVALID_PNI_TARGET", Node(wrongRes, "PNI").EventNodeStatus.StatusName);
            Assert.Equal(ERelevantError.error, CNfcIp1Status.IsRelevantError(Node(wrongRes, "PNI").EventNodeStatus.StatusName, wrongRes.EventType));

            decoder = NewDecoder();
            Decode(decoder, ESender.Reader, DepReqPni0);
            // A second request sent before any response keeps the expected PNI at 0, so PNI 1 is
            // flagged.
            var unacknowledged = Decode(decoder, ESender.Reader, DepReqPni1);
            Assert.Equal("INVALID_PNI_INITIATOR", Node(unacknowledged, "PNI").EventNodeStatus.StatusName);
        }

        [Fact]
        public void NewActivationRestartsPni()
        {
            var decoder = NewDecoder();
            // Two full activation rounds run on one decoder. The second DEP_REQ with PNI 0 passes
            // Ok only if activation or deactivation restarts the PNI tracking.
            foreach (var round in new[] { 1, 2 })
            {
                Ok(decoder, ESender.Reader, AtrReqF0, "ATR_REQ");
                Ok(decoder, ESender.Picc, AtrResF0, "ATR_RES");
                Ok(decoder, ESender.Reader, DepReqPni0, "DEP_REQ");
                Ok(decoder, ESender.Picc, DepResPni0, "DEP_RES");
                Ok(decoder, ESender.Reader, DslReq, "DSL_REQ");
                Ok(decoder, ESender.Picc, DslRes, "DSL_RES");
            }
        }

        [Fact]
        public void ChecksLenBytes()
        {
            var decoder = NewDecoder();
            // This frame's LEN is 07 where the clean DepReqPni0 has 06. The first top-level node,
            // LEN, gets INVALID_LEN_BYTE, while the ATR_REQ whose LEN is one below AtrReqF0's
            // yields InvalidPayload on the event.
            var dep = Decode(decoder, ESender.Reader, "F0 07 D4 06 00 AA BB CD CC");
            Assert.Equal("INVALID_LEN_BYTE", dep.ValueNode.Nodes[0].EventNodeStatus.StatusName);
            var atr = Decode(decoder, ESender.Reader, "F0 10 D4 00 01 02 03 04 05 06 07 08 09 0A 00 00 00 32 F4 E7");
            Assert.Equal(EErrorCode.InvalidPayload, atr.Status);
        }

        [Fact]
        public void ChecksInformationDataLength()
        {
            // LEN FF with 251 zero data bytes fits. In withDid, one more header byte before the
            // same 251 bytes pushes the data past its limit and marks the Data node
            // INVALID_DATA_LENGTH.
            var fits = Frame("F0 FF D4 06 00", 251, "46 E5");
            Ok(NewDecoder(), ESender.Reader, fits, "DEP_REQ");
            var withDid = Decode(NewDecoder(), ESender.Reader, Frame("F0 FF D4 06 04 00", 251, "F0 62"));
            Assert.Equal("Data (251 bytes)", Node(withDid, "Data").Value);
            Assert.Equal("INVALID_DATA_LENGTH", Node(withDid, "Data").EventNodeStatus.StatusName);
        }

        [Fact]
        public void MarksWrongCrcs()
        {
            var decoder = NewDecoder();
            // The SEL_REQ comes first so that the next Picc frame is read as SEL_RES. Its last
            // byte differs from the clean 40 FA 13, giving a CRC_ERROR node and CrcError status
            // even though that status is not relevant for SEL_RES.
            Decode(decoder, ESender.Reader, "93 70 08 12 34 56 4C EB 93");
            var selRes = Decode(decoder, ESender.Picc, "40 FA 14");
            Assert.Equal("CRC_ERROR", Node(selRes, "CRC").EventNodeStatus.StatusName);
            Assert.Equal(EErrorCode.CrcError, selRes.Status);
            // PollingReq with its last two bytes swapped must fail the CRC check.
            var polling = Decode(decoder, ESender.Reader, "B2 4D 06 00 FF FF 01 00 10 3A");
            Assert.Equal("CRC_ERROR", Node(polling, "CRC").EventNodeStatus.StatusName);
        }

        [Fact]
        public void MarksShortAndSurplusFrames()
        {
            var decoder = NewDecoder();
            // A one-byte SENS_RES and a SEL_REQ without CRC are InvalidLength. A surplus byte
            // after an NFCID1 is InvalidPayload, and the extra byte is listed under "Invalid
            // bytes".
            Decode(decoder, ESender.Reader, "26");
            Assert.Equal(EErrorCode.InvalidLength, Decode(decoder, ESender.Picc, "44").Status);
            Assert.Equal(EErrorCode.InvalidLength, Decode(decoder, ESender.Reader, "93 70 08 12 34 56 4C").Status);
            Decode(decoder, ESender.Reader, "93 20");
            var nfcid = Decode(decoder, ESender.Picc, "08 12 34 56 4C 99");
            Assert.Equal(EErrorCode.InvalidPayload, nfcid.Status);
            Assert.Equal(new[] { "99" }, Node(nfcid, "Invalid bytes").Nodes.Select(n => n.Value));
        }

        [Fact]
        public void ExpectsSensResOnlyAfterSensOrAllReq()
        {
            var decoder = NewDecoder();
            Decode(decoder, ESender.Reader, "26");
            // SLP_REQ between SENS_REQ and the answer cancels the expectation, so 44 00 stays
            // Unknown.
            Decode(decoder, ESender.Reader, "50 00 57 CD");
            Assert.Equal("Unknown", Decode(decoder, ESender.Picc, "44 00").EventType.EventType);
        }

        [Fact]
        public void ExampleDecodesCaptureFile()
        {
            var path = Path.GetTempFileName();
            // Each capture line is a sender then hex bytes. "4G" is not hex, so that line is
            // reported with its number and skipped, and the Card line is passed over.
            File.WriteAllLines(path, new[] { "Reader 26", "Picc 4G 00", "", "Card 26", "Picc 44 00", "Reader F0 03 D4 08 00 00" });
            var output = new StringWriter();
            var console = Console.Out;
            // Console output is captured, and the finally block restores Console.Out and deletes
            // the temporary file even when an assertion throws.
            Console.SetOut(output);
            try
            {
                // Main returns 1 and prints usage without arguments, and returns 0 after reading a
                // file.
                Assert.Equal(1, CProgram.Main(new string[0]));
                Assert.Equal(0, CProgram.Main(new[] { path }));
            }
            finally
            {
                Console.SetOut(console);
                File.Delete(path);
            }

            var text = output.ToString();
            Assert.Contains("usage:", text);
            // Reader frames are printed under the name Coupler, and node errors appear inline as
            // "[status: description | relevance]".
            Assert.Contains("Coupler SENS_REQ", text);
            Assert.Contains("line 2: cannot read \"Picc 4G 00\", skipped", text);
            Assert.Contains("left to other decoders", text);
            Assert.Contains("Picc SENS_RES", text);
            Assert.Contains("NFCID1 size: double", text);
            Assert.Contains("CRC: 00 00  [CRC_ERROR: ", text);
            Assert.Contains(" | error]", text);
        }

        private static CDecoderNFC NewDecoder()
        {
            var decoder = new CDecoderNFC();
            // Init must run before the first Decode on a decoder.
            decoder.Init();
            return decoder;
        }

        private static CEvent Decode(CDecoderNFC decoder, ESender sender, string hex)
        {
            // The hex must have exactly one space between bytes and no leading or trailing spaces,
            // because each split piece is parsed as base-16.
            var bytes = Array.ConvertAll(hex.Split(' '), b => Convert.ToByte(b, 16));
            return decoder.Decode(new CEvent(sender, bytes));
        }

        /// <summary>
        /// Decodes a frame that must come out with the label, no status and no node status.
        /// </summary>
        private static CEvent Ok(CDecoderNFC decoder, ESender sender, string hex, string label)
        {
            var decoded = Decode(decoder, sender, hex);
            Assert.Equal(label, decoded.EventType.EventType);
            Assert.Equal(EErrorCode.NoError, decoded.Status);
            // Every nested node is checked, not only the top level.
            Assert.All(AllNodes(decoded.ValueNode), n => Assert.Null(n.EventNodeStatus));
            return decoded;
        }

        private static string Frame(string head, int zeros, string crc)
        {
            // For example, Frame("F0 FF D4 06 00", 251, "46 E5") yields the head, then 251 copies
            // of " 00", then a space and the CRC bytes.
            return head + string.Concat(Enumerable.Repeat(" 00", zeros)) + " " + crc;
        }

        private static IEnumerable<CEventNode> AllNodes(CEventNode node)
        {
            // Recurses lazily in depth-first pre-order and leaves out the root node itself.
            return node.Nodes.SelectMany(n => new[] { n }.Concat(AllNodes(n)));
        }

        private static CEventNode Node(CEvent decoded, string start)
        {
            // Returns the first pre-order node whose value starts with the prefix. First throws
            // when nothing matches, so a wrong prefix fails the test.
            return AllNodes(decoded.ValueNode).First(n => n.Value.StartsWith(start));
        }

        private static List<string> Values(CEvent decoded)
        {
            // Only top-level values; nested nodes need Node or AllNodes.
            return decoded.ValueNode.Nodes.Select(n => n.Value).ToList();
        }

        private static ERelevantError Relevant(string status, CNFCType.ENFCType type)
        {
            // Wraps the enum in a new CNFCType because IsRelevantError takes the type object.
            return CNfcIp1Status.IsRelevantError(status, new CNFCType(type));
        }
    }
}
