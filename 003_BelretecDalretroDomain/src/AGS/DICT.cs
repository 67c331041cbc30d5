/*
 * Holds one DICT row, with every heading from DICT_TYPE through DICT_PGRP stored as an unparsed
 * string. It has no LOCA_ID, so the row is not tied to a location.
 */
namespace Belretec.Dalretro.Domain.AGS;

public class DICT
{
    public string DICT_TYPE { get; set; }
    public string DICT_GRP { get; set; }
    public string DICT_HDNG { get; set; }
    public string DICT_STAT { get; set; }
    public string DICT_DTYP { get; set; }
    public string DICT_DESC { get; set; }
    public string DICT_UNIT { get; set; }
    public string DICT_EXMP { get; set; }
    public string DICT_REM { get; set; }
    public string FILE_FSET { get; set; }
    public string DICT_PGRP { get; set; }
}
