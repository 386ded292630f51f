/*
 * Data types handed back by DbModuleImplementation.SelectDbObject. DbObject holds the id and name
 * shared by materials, constructions and windows, and constructions nest layers that each carry
 * their own material. Entities picks which kind is requested, and Hatches bounds the hatch id that
 * the material decoder keeps.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace DbModule
{
  public enum Entities
  {
    Materials = 0,
    Constructions = 1,
    Windows = 2
  }

  public enum Hatches
  {
    Plain = 0,            //Simpel
    Crosses = 1,          //Schraffur
    Insulation = 2,       //Schäumung
    Sealant = 3,
    Wood = 4,             //Holz ganz allgemein
    WoodTransverse = 5,    //Holz in Querschnittsrichtung
    WoodLongitudinal = 6,  //Holz in Faserrichtung / Längsrichtung
    Metal = 7,
    ConcreteArmoured = 8,
    ConcreteUnarmoured = 9,
    Brick = 10,
    Plaster = 11,
    /// <summary>
    /// This is the only negative member. The decoder clamps only from above, so -1 and other
    /// negative ids reach hatchId unchanged.
    /// </summary>
    None = -1
  }

  public class DbObject
  {
    public string dbId;
    public string name;

    public DbObject()
    {
    }
  }

  public class DbMaterial : DbObject
  {
    /// <summary>
    /// The decoder converts the reply's values, which are in mm, to m.
    /// </summary>
    public List<double> thicknessList;      //In m definiert
    public double lambda;
    public int hatchId;
    public string description;
    /// <summary>
    /// Packed as 0xRRGGBB, and the ColorR, ColorG and ColorB getters shift and mask it, so 0x3366CC
    /// gives 0x33, 0x66 and 0xCC.
    /// </summary>
    private int color;

    /// <summary>
    /// Starts name and description as empty strings and thicknessList as an empty list, so none of
    /// them is null before decoding.
    /// </summary>
    public DbMaterial() : base()
    {
      this.thicknessList = new List<double>();
      this.name = "";
      this.description = "";
    }

    public int Color
    {
      get { return color; }
      set { color = value; }
    }

    public byte ColorR
    {
      get { return (byte)((color >> 16) & 0xff); }
    }

    public byte ColorG
    {
      get { return (byte)((color >> 8) & 0xff); }
    }

    public byte ColorB
    {
      get { return (byte)((color) & 0xff); }
    }

  }
 
  public class DbConstruction : DbObject
  {
    public double uValue;
    public string shortName;
    public List<DbConstructionLayer> layerList;
    /// <summary>
    /// Uses the same 0xRRGGBB layout as in DbMaterial.
    /// </summary>
    private int color;
    public string description = "";

    public DbConstruction() : base()
    {
      this.layerList = new List<DbConstructionLayer>();
    }

    public int Color
    {
      get { return color; }
      set { color = value; }
    }

    public byte ColorR
    {
      get { return (byte)((color >> 16) & 0xff); }
    }
    public byte ColorG
    {
      get { return (byte)((color >> 8) & 0xff); }
    }
    public byte ColorB
    {
      get { return (byte)((color) & 0xff); }
    }
  }

  public class DbConstructionLayer
  {
    public int layerNo;
    public int posInLayer;
    public bool isFrameLayer;
    /// <summary>
    /// decodeConstructionLayer never sets this, so decoded layers keep the default false.
    /// </summary>
    private bool _isOrthogonal;
    public double thickness;
    public double width;
    public DbMaterial material;

    public bool isOrthogonal
    {
      get
      {
        return _isOrthogonal;
      }

      set
      {

        _isOrthogonal = value;
      }
    }

    public DbConstructionLayer()
    {
    }

  }

  public class DbWindow : DbObject
  {
    public double uValue;
    public string description = "";
    public DbWindow() : base() { }
  }
}
