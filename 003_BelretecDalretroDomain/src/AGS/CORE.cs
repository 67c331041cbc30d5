/*
 * Holds one CORE row keyed by LOCA_ID. Every value, even CORE_TOP and CORE_BASE, is an unparsed
 * string, so callers must convert any numbers themselves.
 */
namespace Belretec.Dalretro.Domain.AGS;

public class CORE
{
    public string LOCA_ID { get; set; }
    public string CORE_TOP { get; set; }
    public string CORE_BASE { get; set; }
    public string CORE_PREC { get; set; }
    public string CORE_SREC { get; set; }
    public string CORE_RQD { get; set; }
    public string CORE_DIAM { get; set; }
    public string CORE_DURN { get; set; }
    public string CORE_REM { get; set; }
    public string FILE_FSET { get; set; }
}
