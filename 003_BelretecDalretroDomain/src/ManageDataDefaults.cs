/*
 * Holds summary values for a data set: borehole count, location types, start date and total depth
 * ranges, and a CSCode.
 */
using System;
using System.Collections.Generic;

namespace Belretec.Dalretro.Domain;

public class ManageDataDefaults
{
    public int BoreholeCount { get; set; }

    public List<string> LocationTypes { get; set; }

    public DateTime? MinStartDate { get; set; }

    public DateTime? MaxStartDate { get; set; }

    public double MinTotalDepth { get; set; }

    public double MaxTotalDepth { get; set; }

    public string CSCode { get; set; }
}
