/*
 * Holds one GRAG row plus the GRAT rows nested under it. The sample and specimen key columns are
 * the same as those on GRAT, but nothing here checks that the nested rows actually match their
 * parent.
 */
namespace Belretec.Dalretro.Domain.AGS;

public class GRAG
{
    public string LOCA_ID { get; set; }
    public string SAMP_TOP { get; set; }
    public string SAMP_REF { get; set; }
    public string SAMP_TYPE { get; set; }
    public string SAMP_ID { get; set; }
    public string SPEC_REF { get; set; }
    public string SPEC_DPTH { get; set; }
    public string SPEC_DESC { get; set; }
    public string SPEC_PREP { get; set; }
    public string GRAG_UC { get; set; }
    public string GRAG_VCRE { get; set; }
    public string GRAG_GRAV { get; set; }
    public string GRAG_SAND { get; set; }
    public string GRAG_SILT { get; set; }
    public string GRAG_CLAY { get; set; }
    public string GRAG_FINE { get; set; }
    public string GRAG_REM { get; set; }
    public string GRAG_METH { get; set; }
    public string GRAG_LAB { get; set; }
    public string GRAG_CRED { get; set; }
    public string TEST_STAT { get; set; }
    public string FILE_FSET { get; set; }
    public List<GRAT> GRAT_Data { get; set; }

    /// <summary>
    /// Creating the list here means GRAT_Data is not null on a new instance, so callers can add
    /// child rows straight away.
    /// </summary>
    public GRAG()
    {
        GRAT_Data = new List<GRAT>();
    }
}
