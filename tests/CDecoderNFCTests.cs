namespace DecoderNFC.Tests
{
    using DecodeUtils.Enums;
    using DecodeUtils.Events;
    using DecoderNFC;
    using Xunit;

    /// <summary>
    /// Drives CDecoderNFC as the analyzer does: Init once, then Decode frame after frame.
    /// </summary>
    public class CDecoderNFCTests
    {
        [Fact]
        public void DecodesSensReqAndSensRes()
        {
            var decoder = new CDecoderNFC();
            decoder.Init();
            Assert.Equal("SENS_REQ", decoder.Decode(new CEvent(ESender.Reader, new byte[] { 0x26 })).EventType.EventType);
            var sensRes = decoder.Decode(new CEvent(ESender.Picc, new byte[] { 0x44, 0x00 }));
            Assert.Equal("SENS_RES", sensRes.EventType.EventType);
            Assert.Contains(sensRes.ValueNode.Nodes, n => n.Value == "NFCID1 size: double");
            Assert.Contains(sensRes.ValueNode.Nodes, n => n.Value == "Bit frame Single Device Detection: 4");
        }
    }
}
