/*
 * Exposes the public module calls by forwarding each one unchanged to a single
 * DbModuleImplementation created in the constructor, so one wrapper owns one pipe connection and
 * Release closes that pipe.
 */
using System;

namespace DbModule {
  public class DbModuleWrapper
  {
    DbModuleImplementation impl;

    public DbModuleWrapper() {
      this.impl = new DbModuleImplementation();
    }

    public void Initialize(string databasePath, string dataPath) {
      impl.Initialize(databasePath, dataPath);
    }

    public void Release() {
      impl.Release();
    }

    public DbObject SelectDbObject(Entities entity, string initialDbId) {
      return impl.SelectDbObject(entity, initialDbId);
    }

    public Byte[] MakePictureFromConstruction(string dbId, double dpi = 300, double width_mm = 100, double height_mm = 100) {
      return impl.MakePictureFromConstruction(dbId, dpi, width_mm, height_mm);
    }
  }
}
