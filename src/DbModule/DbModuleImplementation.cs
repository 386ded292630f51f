/*
 * Lets a host pick a material, opaque construction or window from a database run by another
 * process, over a local named pipe. SelectDbObject drives each pick: connectToEvebi opens or
 * reuses the pipe and its StreamComm, a request is written, tryFocusWindow raises that process's
 * dialog, and the blocking JSON reply is turned into a DbMaterial, DbConstruction or DbWindow. The
 * pipe and StreamComm fields are shared by all calls and are replaced together.
 */
using System;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DbModule {
  public class DbModuleImplementation {

    /// <summary>
    /// Stays null until the first SelectDbObject. After Release it is closed but kept, so the next
    /// connect sees it disconnected and builds a new one.
    /// </summary>
    private NamedPipeClientStream pipeClient;
    private StreamComm comm;

    [DllImport("USER32.DLL")]
    public static extern bool SetForegroundWindow(IntPtr hWnd);
    [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);


        public DbModuleImplementation() {
    }

    /// <summary>
    /// Does nothing while the pipe is connected. Otherwise it retries a 500 ms connect until one
    /// succeeds or the user picks Cancel. On Cancel the pipe stays unconnected, the next write
    /// throws, and SelectDbObject returns null.
    /// </summary>
    void connectToEvebi() {
      if(pipeClient == null || !pipeClient.IsConnected) {
        if(pipeClient != null)
          pipeClient.Close();
        // The pipe name ends with the current Windows user name, so only a server started under
        // that same user name is reached.
        var evebiInstance = "EVEBI-DBMODULE_" + Environment.UserName;
        pipeClient = new NamedPipeClientStream(".", evebiInstance, PipeDirection.InOut, PipeOptions.None, TokenImpersonationLevel.None);
        comm = new StreamComm(pipeClient);
        bool cancel = false;
        while(!cancel) {
          try {
            pipeClient.Connect(500);
          } catch(Exception) { }
          if(!pipeClient.IsConnected) {
            if(System.Windows.Forms.MessageBox.Show("Zum Aufrufen der Datenbank muss ein EVEBI der Version 13.2 oder neuer unter gleichem Benutzer laufen. Bitte EVEBI starten. Bleibt diese Meldung bestehen, bitte EVEBI neustarten.",
              "Keine EVEBI-Instanz gefunden", MessageBoxButtons.RetryCancel, MessageBoxIcon.Exclamation) == DialogResult.Cancel)
              cancel = true;
          } else
            cancel = true;
        }
      }
    }

    public void Initialize(String databasePath, String dataPath) {
    }

    public void Release() {
      if(pipeClient != null)
        pipeClient.Close();
    }

    private DbMaterial decodeMaterial(JToken elem)
    {
      var r = new DbMaterial();
      r.dbId = elem.Value<string>("GUID");
      r.name = elem.Value<string>("name");
      r.description=elem.Value<string>("description");
      r.lambda = elem.Value<double>("lambda");
      // Replies carry no color, so every decoded material gets 0xffffff, which ColorR, ColorG and
      // ColorB each read as 255.
      r.Color = 0xffffff;
      r.hatchId = elem.Value<int>("hatchId");
      // Clamps ids above the largest Hatches value, 11, down to it, so a reply of 15 becomes 11.
      // Ids below the range are kept.
      if (r.hatchId > Enum.GetValues(typeof(Hatches)).Cast<int>().Max())
        r.hatchId = Enum.GetValues(typeof(Hatches)).Cast<int>().Max();
      foreach (var o in elem.SelectToken("thicknessList").Values<double>())        //Assumed in mm!
        r.thicknessList.Add(o / 1000);                                             //Converted to m
      return r;
    }

    private DbConstructionLayer decodeConstructionLayer(JToken elem)
    {
      var l = new DbConstructionLayer();
      l.layerNo = elem.Value<int>("layerNo");
      l.posInLayer=elem.Value<int>("posInLayer");
      l.isFrameLayer=elem.Value<bool>("isFrameLayer");
      l.thickness = elem.Value<double>("thickness");
      l.width = elem.Value<double>("width");
      l.material = decodeMaterial(elem.SelectToken("material"));
      return l;
    }

    private DbConstruction decodeConstruction(JToken elem)
    {
      var r = new DbConstruction();
      r.dbId = elem.Value<string>("GUID");
      r.shortName = elem.Value<string>("shortName");
      r.name = elem.Value<string>("name");
      r.description = elem.Value<string>("description");
      r.uValue = elem.Value<double>("uValue");
      r.Color = 0xffffff;
      // Each layer decodes its embedded material through decodeMaterial, so that material's
      // thicknesses are converted to m. The layer's own thickness and width are taken as sent.
      foreach(JToken l in elem.Value<JArray>("layerList"))
        r.layerList.Add(decodeConstructionLayer(l));
      return r;
    }

    private DbWindow decodeWindow(JToken elem)
    {
      var r = new DbWindow();
      r.dbId = elem.Value<string>("GUID");
      r.name = elem.Value<string>("name");
      r.uValue = elem.Value<double>("uValue");
      return r;
    }

    private bool tryFocusWindow(string lpClassName) {
      // Makes up to 40 attempts 100 ms apart, so it waits about four seconds at most for a window
      // of that class.
      for (int i = 40; i > 0; i--) {
        System.Threading.Thread.Sleep(100);
        var hWnd = FindWindow(lpClassName, null);
        if (hWnd != IntPtr.Zero) {
          SetForegroundWindow(hWnd);
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Returns null when the reply's error flag is true, when the entity is unknown, or when
    /// anything throws, such as an unreachable pipe or malformed JSON.
    /// </summary>
    public DbObject SelectDbObject(Entities entity, String initialDbId) {
      JObject j;
      try {
        connectToEvebi();
        switch(entity) {
          case Entities.Materials: comm.RequestMaterial(); tryFocusWindow("TBstDlg");
            break;
          case Entities.Constructions: comm.RequestOpaqueConstruction(); tryFocusWindow("TKonstrStammDlg");
            break;
          case Entities.Windows: comm.RequestWindowConstruction(); tryFocusWindow("TFenstDlg");
            break;
        }
        j = comm.ReadDocument();
        if(j.Value<bool>("error"))
          return null;
        switch(entity) {
          case Entities.Materials: return decodeMaterial(j);
          case Entities.Constructions: return decodeConstruction(j);
          case Entities.Windows: return decodeWindow(j);
          default: return null;
        }
      } catch(Exception) {
        return null;
      }
    }
    public Byte[] MakePictureFromConstruction(string dbId, double dpi = 300, double width_mm = 100, double height_mm = 100) {
      return null;
    }
  }
}
