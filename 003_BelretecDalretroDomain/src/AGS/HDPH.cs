/*
 * Holds one HDPH row with typed values. HDPH_TOP, HDPH_BASE, HDPH_DIML, HDPH_DIMW and HDPH_BLEN
 * are non-nullable doubles, and HDPH_STAR, HDPH_ENDD and HDPH_LOGD are DateTime. Because none of
 * them is nullable, a missing value cannot be told apart from the defaults an unset property
 * keeps: 0 for the doubles and DateTime.MinValue for the dates.
 */
namespace Belretec.Dalretro.Domain.AGS;

public class HDPH
{
    public string LOCA_ID { get; set; }
    public double HDPH_TOP { get; set; }
    public double HDPH_BASE { get; set; }
    public string HDPH_TYPE { get; set; }
    public DateTime HDPH_STAR { get; set; }
    public DateTime HDPH_ENDD { get; set; }
    public string HDPH_CREW { get; set; }
    public string HDPH_EXC { get; set; }
    public string HDPH_SHOR { get; set; }
    public string HDPH_STAB { get; set; }
    public double HDPH_DIML { get; set; }
    public double HDPH_DIMW { get; set; }
    public string HDPH_DBIT { get; set; }
    public string HDPH_BCON { get; set; }
    public string HDPH_BTYP { get; set; }
    public double HDPH_BLEN { get; set; }
    public string HDPH_LOG { get; set; }
    public DateTime HDPH_LOGD { get; set; }
    public string HDPH_REM { get; set; }
    public string HDPH_ENV { get; set; }
    public string HDPH_METH { get; set; }
    public string HDPH_CONT { get; set; }
    public string FILE_FSET { get; set; }
}
