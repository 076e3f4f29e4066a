/*
 * Serializable value type for one generated character card: a name, a message and a string list,
 * plus integer choices for each appearance part, which CardGenerator.GetSprites turns into layer
 * sprites.
 */
using System.Collections.Generic;

namespace SOLLAZO.Controllers.Game
{
  [System.Serializable]
  public struct CardStats {
      public string Name;
      public string Message;
      public List<string> Profs;
      public int BaseIndex;
      public int EyeBrowType;
      public int EyeType;
      public int EyeIndex;
      public int MouseType;
      public int HairIndex; 
      public int HairBackType;
      public int HairFrontType;
      public int HairTwinType;
      public int DressIndex;
      public int RibbonIndex;
      public int SocksType;
      public int HeadDressIndex;
    }
}
