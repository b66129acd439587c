/*
 * Maps platform type names to Clib platform types and resolves a name through that map. InitMap
 * lists each supported PlatformType once under its lowercased name and, for most of them, once
 * more under its exact enum spelling, plus two plain string keys. GetClibPlatformType lowercases
 * the requested name before the lookup, so only the lowercase entries can be matched through it.
 */
using torneTec.InterfaceDefinitions.PlatformManagement.ClibAccess;
using torneTec.PlatformManagement.Automation;
using System;
using System.Collections.Generic;
namespace torneTec.PlatformManagement.PlatformSeekers
{
  public static class ClibPlatformTypeHelper
  {
    /// <summary>
    /// Returns a new dictionary on each call, so callers usually build it once and pass it to
    /// GetClibPlatformType; it uses the default case-sensitive string comparer.
    /// </summary>
    public static Dictionary<string, ClibAccess.ClibPlatformType> InitMap()
    {
      return new Dictionary<string, ClibAccess.ClibPlatformType>()
    {
      { PlatformType.ds1006DCI.ToString().ToLower( ), ClibAccess.ClibPlatformType.ds1006 },
      { PlatformType.ds1007SCALEXIOLabBox.ToString().ToLower( ), ClibAccess.ClibPlatformType.ds1007 },
      { PlatformType.HPSADLH1xxx.ToString( ).ToLower( ), ClibAccess.ClibPlatformType.ds5201Lh1 },
      { PlatformType.ds630ECU.ToString().ToLower( ), ClibAccess.ClibPlatformType.ds630 },
      { PlatformType.HPSADSH1xxx.ToString( ).ToLower( ), ClibAccess.ClibPlatformType.ds5210Bh1 },
      { PlatformType.DS1104.ToString( ).ToLower( ), ClibAccess.ClibPlatformType.ds1104 },
      { PlatformType.DS1401.ToString( ).ToLower( ), ClibAccess.ClibPlatformType.ds1401 },
      { PlatformType.ds1006DCI.ToString( ), ClibAccess.ClibPlatformType.ds1006 },
      { PlatformType.ds1007SCALEXIOLabBox.ToString( ), ClibAccess.ClibPlatformType.ds1007 },
      { PlatformType.HPSADLH1xxx.ToString( ), ClibAccess.ClibPlatformType.ds5201Lh1 },
      { PlatformType.ds630ECU.ToString( ), ClibAccess.ClibPlatformType.ds630 },
      { PlatformType.HPSADSH1xxx.ToString( ), ClibAccess.ClibPlatformType.ds5210Bh1 },
      { "ds2301", ClibAccess.ClibPlatformType.ds2301nonhps },
      { "ds2302", ClibAccess.ClibPlatformType.ds2303Ecu },
    };
    }

    /// <summary>
    /// Lowercases the name and looks it up, for example "DS1104" becomes "ds1104" and yields
    /// ClibPlatformType.ds1104; a null name throws because ToLower is called on it.
    /// </summary>
    public static ClibAccess.ClibPlatformType GetClibPlatformType( Dictionary<string, ClibAccess.ClibPlatformType> map, string type )
    {
      var rst = ClibAccess.ClibPlatformType.undefined;
      map.TryGetValue( type.ToLower( ), out rst );
      return rst;
    }

    /// <summary>
    /// Uses the enum's name, so the result follows the same lowercased lookup as the string
    /// overload.
    /// </summary>
    public static ClibAccess.ClibPlatformType GetClibPlatformType( Dictionary<string, ClibAccess.ClibPlatformType> map, PlatformType type )
    {
      return GetClibPlatformType( map, type.ToString( ) );
    }
  }
}
