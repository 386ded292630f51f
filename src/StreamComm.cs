/*
 * Frames messages over a stream shared with the database process. The request methods write fixed
 * six-byte frames, and ReadDocument reads one reply made of a four-byte little-endian length, one
 * op byte and a UTF-8 JSON body. Calls block and are not synchronized, so a caller writes a
 * request and then reads its reply in order.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Text;

public class StreamComm {
  public const int maxTransferLength = 8 * 1024 * 1024;
  private Stream ioStream;
  private UTF8Encoding encoding;

  public StreamComm (Stream ioStream)
  {
    this.ioStream = ioStream;
    this.encoding = new UTF8Encoding(false, true);
  }

  public void RequestMaterial() {
    byte[] data = { 0x06, 0x00, 0x00, 0x00, 0x01, 0x01 };
    ioStream.Write(data, 0, 6);
  }

  public void RequestOpaqueConstruction()
  {
    byte[] data = { 0x06, 0x00, 0x00, 0x00, 0x02, 0x01 };
    ioStream.Write(data, 0, 6);
  }

  public void RequestWindowConstruction() {
    byte[] data = { 0x06, 0x00, 0x00, 0x00, 0x03, 0x01 };
    ioStream.Write(data, 0, 6);
  }

  public JObject ReadDocument() {
    int pos=0;
    int len;
    int r;
    len = ioStream.ReadByte();              //Lenght LSB
    len += ioStream.ReadByte() << 8;        //Lenght
    len += ioStream.ReadByte() << 16;       //Lenght
    len += ioStream.ReadByte() << 24;       //Lenght MSB
    ioStream.ReadByte();                    //Op
    if(len<0 || len>maxTransferLength)     //Check, must be lower or 8 MB
      throw new Exception("Transfer length exceeded");
    // The length counts the five header bytes, so a value of 105 leaves 100 body bytes.
    len -= 5;
    Byte[] bytes = new byte[len];
    while(len>0) {
      r = ioStream.Read(bytes, pos, len);       //Get Data
      pos += r;
      len -= r;
      if(r==0)
        throw new Exception("Expect more data but got none." + bytes.ToString());
    }
    return JObject.Parse(System.Text.Encoding.UTF8.GetString(bytes));
  }
}
