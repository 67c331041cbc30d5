/*
 * Holds one TYPE row: TYPE_TYPE, TYPE_DESC and FILE_FSET, all as strings.
 */
namespace Belretec.Dalretro.Domain.AGS;

public class TYPE
{
    public string TYPE_TYPE { get; set; }
    public string TYPE_DESC { get; set; }
    public string FILE_FSET { get; set; }
}
