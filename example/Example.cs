// Does the host program's part: one DbModuleWrapper, one selection for each argument (materials,
// constructions or windows), each result printed as indented JSON.
using System;
using DbModule;
using Newtonsoft.Json;

class Example {
  static void Main(string[] args) {
    var module = new DbModule.DbModuleWrapper();
    module.Initialize(null, null);
    foreach(var arg in args) {
      var selected = module.SelectDbObject((Entities)Enum.Parse(typeof(Entities), arg, true), null);
      Console.WriteLine(selected == null ? "Nothing selected." : JsonConvert.SerializeObject(selected, Formatting.Indented));
    }
    module.Release();
  }
}
