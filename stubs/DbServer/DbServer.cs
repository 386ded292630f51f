// Plain stand-in for the database application that DbModuleWrapper talks to: it serves the
// application's named pipe, and for each request stands in for the selection dialog by listing that
// kind's entries from a JSON data file and reading the user's pick from standard input.
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using Newtonsoft.Json.Linq;

class DbServer {
  // Indexed by the request's op byte.
  static readonly string[] kinds = { null, "materials", "constructions", "windows" };

  static void Main(string[] args) {
    var db = JObject.Parse(File.ReadAllText(args[0]));
    var pipeName = "EVEBI-DBMODULE_" + Environment.UserName;
    Console.WriteLine("Serving " + pipeName + "; Ctrl+C stops.");
    while(true) {
      // A new server stream for each connection: the client's Release closes this one.
      using(var pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1)) {
        pipe.WaitForConnection();
        var reader = new BinaryReader(pipe);
        byte[] request;
        while((request = reader.ReadBytes(6)).Length == 6) {
          var kind = kinds[request[4]];
          var payload = Encoding.UTF8.GetBytes(Pick(db.Value<JArray>(kind), kind).ToString());
          var frame = new byte[payload.Length + 5];
          BitConverter.GetBytes(frame.Length).CopyTo(frame, 0);
          frame[4] = request[4];
          payload.CopyTo(frame, 5);
          pipe.Write(frame, 0, frame.Length);
        }
      }
    }
  }

  /// <summary>
  /// The dialog: a listed number answers with that entry; an empty line, anything else or the end of
  /// input answers as a cancelled dialog does.
  /// </summary>
  static JObject Pick(JArray entries, string kind) {
    Console.WriteLine("Select one of the " + kind + " (empty line cancels):");
    for(int i = 0; i < entries.Count; i++)
      Console.WriteLine("  " + (i + 1) + ": " + entries[i].Value<string>("name"));
    int n;
    if(!int.TryParse(Console.ReadLine(), out n) || n < 1 || n > entries.Count)
      return new JObject(new JProperty("error", true));
    var reply = (JObject)entries[n - 1].DeepClone();
    reply["error"] = false;
    return reply;
  }
}
