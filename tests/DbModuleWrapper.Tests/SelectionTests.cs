/*
 * Drives DbModuleWrapper.SelectDbObject against a pipe served in-process, one connection per
 * selection, and checks both sides. Each test builds a reply from the JSON fixtures, and Select
 * serves it on a background task while the module connects. Select then checks the request frame
 * and returns the decoded object. The expected results show the decoding rules: thicknesses from
 * thicknessList divided by 1000, nested layers and materials, null for an error reply, and hatch
 * ids above the largest hatch clamped.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using DbModule;
using Xunit;

/// <summary>
/// Selections through DbModuleWrapper as a host calls it, against a pipe that the test serves under
/// the name connectToEvebi builds; one class, since there is one pipe name.
/// </summary>
public class SelectionTests {
  const string material = "{'error':false,'GUID':'m1','name':'Ziegel','description':'Vollziegel','lambda':0.44,'hatchId':10,'thicknessList':[100,200]}";
  const string window = "{'error':false,'GUID':'w1','name':'Holzfenster','uValue':1.3}";

  /// <summary>
  /// Builds one layer whose material GUID and name come from layerNo, so layer 2 yields GUID "m2"
  /// and name "Schicht 2", with the hatch id left to the caller.
  /// </summary>
  static string Layer(int layerNo, int hatchId) {
    return "{'layerNo':" + layerNo + ",'posInLayer':1,'isFrameLayer':true,'thickness':0.2,'width':0.6,'material':{'GUID':'m"
      + layerNo + "','name':'Schicht " + layerNo + "','description':'','lambda':0.04,'hatchId':" + hatchId + ",'thicknessList':[]}}";
  }

  static string Construction(int hatchId1, int hatchId2) {
    return "{'error':false,'GUID':'c1','shortName':'AW1','name':'Aussenwand','description':'','uValue':0.28,'layerList':["
      + Layer(1, hatchId1) + "," + Layer(2, hatchId2) + "]}";
  }

  /// <summary>Serves one connection for one request; the request frame must be 6 0 0 0 op 1.</summary>
  static DbObject Select(DbModule.DbModuleWrapper module, Entities entity, string reply, byte op) {
    // The server is created before the module is asked to select, so the pipe already exists when
    // the module connects; maxInstances 1 allows one connection at a time.
    var server = new NamedPipeServerStream("EVEBI-DBMODULE_" + Environment.UserName, PipeDirection.InOut, 1);
    var served = Task.Run(() => {
      using(server) {
        server.WaitForConnection();
        var request = new BinaryReader(server).ReadBytes(6);
        // The reply echoes the op byte that the module sent, as the stub server does.
        var frame = StreamCommTests.Frame(reply, request[4]);
        server.Write(frame, 0, frame.Length);
        return request;
      }
    });
    var result = module.SelectDbObject(entity, null);
    // The ten-second bound turns a module that never connects into a failure rather than a hung
    // test.
    Assert.True(served.Wait(TimeSpan.FromSeconds(10)), "the module never connected");
    Assert.Equal(new byte[] { 6, 0, 0, 0, op, 1 }, served.Result);
    return result;
  }

  [Fact]
  public void MaterialIsDecodedWithThicknessesInMetres() {
    var m = Assert.IsType<DbMaterial>(Select(new DbModule.DbModuleWrapper(), Entities.Materials, material, 1));
    Assert.Equal("m1", m.dbId);
    Assert.Equal("Ziegel", m.name);
    Assert.Equal("Vollziegel", m.description);
    Assert.Equal(0.44, m.lambda);
    Assert.Equal(10, m.hatchId);
    // The fixture's thicknessList is [100,200], and the test expects 0.1 and 0.2, each value
    // divided by 1000.
    Assert.Equal(new[] { 0.1, 0.2 }, m.thicknessList);
  }

  [Fact]
  public void ConstructionIsDecodedWithItsLayersAndTheirMaterials() {
    var c = Assert.IsType<DbConstruction>(Select(new DbModule.DbModuleWrapper(), Entities.Constructions, Construction(2, 4), 2));
    Assert.Equal("c1", c.dbId);
    Assert.Equal("AW1", c.shortName);
    Assert.Equal(0.28, c.uValue);
    Assert.Equal(2, c.layerList.Count);
    var layer = c.layerList[1];
    Assert.Equal(2, layer.layerNo);
    Assert.Equal(1, layer.posInLayer);
    Assert.True(layer.isFrameLayer);
    Assert.Equal(0.2, layer.thickness);
    Assert.Equal(0.6, layer.width);
    Assert.Equal("Schicht 2", layer.material.name);
    Assert.Equal(4, layer.material.hatchId);
  }

  [Fact]
  public void WindowIsDecoded() {
    var w = Assert.IsType<DbWindow>(Select(new DbModule.DbModuleWrapper(), Entities.Windows, window, 3));
    Assert.Equal("w1", w.dbId);
    Assert.Equal("Holzfenster", w.name);
    Assert.Equal(1.3, w.uValue);
  }

  [Fact]
  public void AfterReleaseTheNextSelectionConnectsAgain() {
    var module = new DbModule.DbModuleWrapper();
    Assert.IsType<DbMaterial>(Select(module, Entities.Materials, material, 1));
    // Each served connection is disposed after one request, so the next Select only succeeds if
    // the module opens a new connection after Release.
    module.Release();
    Assert.Equal("Holzfenster", Select(module, Entities.Windows, window, 3).name);
  }

  [Fact]
  public void ErrorReplyGivesNull() {
    Assert.Null(Select(new DbModule.DbModuleWrapper(), Entities.Materials, "{'error':true}", 1));
  }

  [Fact]
  public void HatchIdAboveTheLargestHatchIsClampedWhileNoneStays() {
    var c = (DbConstruction)Select(new DbModule.DbModuleWrapper(), Entities.Constructions, Construction(20, -1), 2);
    // A hatch id of 20 is expected to come back as Hatches.Plaster, and -1 is expected to come
    // back as Hatches.None.
    Assert.Equal((int)Hatches.Plaster, c.layerList[0].material.hatchId);
    Assert.Equal((int)Hatches.None, c.layerList[1].material.hatchId);
  }
}
