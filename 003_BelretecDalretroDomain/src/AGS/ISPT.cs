/*
 * Holds one ISPT row keyed by LOCA_ID, with every heading, TEST_STAT and FILE_FSET included, kept
 * as an unparsed string.
 */
namespace Belretec.Dalretro.Domain.AGS;

public class ISPT
{
    public string LOCA_ID { get; set; }
    public string ISPT_TOP { get; set; }
    public string ISPT_SEAT { get; set; }
    public string ISPT_MAIN { get; set; }
    public string ISPT_NPEN { get; set; }
    public string ISPT_NVAL { get; set; }
    public string ISPT_REP { get; set; }
    public string ISPT_CAS { get; set; }
    public string ISPT_WAT { get; set; }
    public string ISPT_TYPE { get; set; }
    public string ISPT_HAM { get; set; }
    public string ISPT_ERAT { get; set; }
    public string ISPT_SWP { get; set; }
    /// <summary>
    /// INC1 to INC6 and PEN1 to PEN6 are twelve separate numbered properties, not collections. Code
    /// that handles them must name each one, and a position with no data is just a null string.
    /// </summary>
    public string ISPT_INC1 { get; set; }
    public string ISPT_INC2 { get; set; }
    public string ISPT_INC3 { get; set; }
    public string ISPT_INC4 { get; set; }
    public string ISPT_INC5 { get; set; }
    public string ISPT_INC6 { get; set; }
    public string ISPT_PEN1 { get; set; }
    public string ISPT_PEN2 { get; set; }
    public string ISPT_PEN3 { get; set; }
    public string ISPT_PEN4 { get; set; }
    public string ISPT_PEN5 { get; set; }
    public string ISPT_PEN6 { get; set; }
    public string ISPT_ROCK { get; set; }
    public string ISPT_REM { get; set; }
    public string ISPT_ENV { get; set; }
    public string ISPT_METH { get; set; }
    public string ISPT_CRED { get; set; }
    public string TEST_STAT { get; set; }
    public string FILE_FSET { get; set; }
}
