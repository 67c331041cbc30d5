/*
 * Holds the single TRAN row that ProjectData keeps. TRAN_DATE is a non-nullable DateTime, so an
 * unset date reads as DateTime.MinValue, while every other heading stays an unparsed string.
 */
namespace Belretec.Dalretro.Domain.AGS;

public class TRAN
{
    public string TRAN_ISNO { get; set; }
    public DateTime TRAN_DATE { get; set; }
    public string TRAN_PROD { get; set; }
    public string TRAN_STAT { get; set; }
    public string TRAN_DESC { get; set; }
    public string TRAN_AGS { get; set; }
    public string TRAN_RECV { get; set; }
    public string TRAN_DLIM { get; set; }
    public string TRAN_RCON { get; set; }
    public string TRAN_REM { get; set; }
    public string FILE_FSET { get; set; }
}
