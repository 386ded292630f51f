/*
 * Checks StreamComm.ReadDocument on in-memory frames built by Frame. One frame reaches the reader
 * in reads of at most three bytes, one declares a length above maxTransferLength, and one declares
 * more bytes than the stream holds.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

public class StreamCommTests {
  /// <summary>A reply frame as the application writes it: total length counting the 5 header bytes, op, JSON.</summary>
  internal static byte[] Frame(string json, byte op, int? length = null) {
    var payload = Encoding.UTF8.GetBytes(json);
    var frame = new byte[payload.Length + 5];
    // The length override fakes a bad header; by default it counts the header, so "{}" gives 2 + 5
    // = 7.
    BitConverter.GetBytes(length ?? frame.Length).CopyTo(frame, 0);
    frame[4] = op;
    payload.CopyTo(frame, 5);
    return frame;
  }

  class ShortReads : MemoryStream {
    public ShortReads(byte[] data) : base(data) { }
    public override int Read(byte[] buffer, int offset, int count) {
      // A read returns at most three bytes, so the 5-byte header alone takes two reads.
      return base.Read(buffer, offset, Math.Min(count, 3));
    }
  }

  [Fact]
  public void PayloadOverSeveralReadsIsJoinedAndParsed() {
    var doc = new StreamComm(new ShortReads(Frame("{\"name\":\"Ziegel\",\"lambda\":0.44}", 1))).ReadDocument();
    Assert.Equal("Ziegel", doc.Value<string>("name"));
    Assert.Equal(0.44, doc.Value<double>("lambda"));
  }

  [Fact]
  public void LengthAboveMaxTransferLengthIsRefused() {
    var comm = new StreamComm(new MemoryStream(Frame("{}", 1, StreamComm.maxTransferLength + 1)));
    Assert.Equal("Transfer length exceeded", Assert.Throws<Exception>(() => comm.ReadDocument()).Message);
  }

  [Fact]
  public void StreamEndingBeforeTheLengthThrows() {
    // The frame holds 17 bytes but declares 105, so the stream ends before the declared length is
    // reached.
    var comm = new StreamComm(new MemoryStream(Frame("{\"name\":\"x\"}", 1, 105)));
    Assert.StartsWith("Expect more data", Assert.Throws<Exception>(() => comm.ReadDocument()).Message);
  }
}
