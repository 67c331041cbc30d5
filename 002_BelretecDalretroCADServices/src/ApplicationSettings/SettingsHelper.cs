using System;

namespace Belretec.Dalretro.CADServices.ApplicationSettings
{
	/// <summary>
	/// Sizes given in inches are converted to millimetres for metric drawings.
	/// </summary>
	public static class SettingsHelper
	{
		//converts a size (in inches) to the value it has to be drawn (mm)
		public static double ToMM(double value)
		{
			// Rounds to the nearest half millimetre, e.g. 0.1 in is 2.54 mm and becomes 2.5.
			double val = Math.Round(25.4 * value * 2, MidpointRounding.AwayFromZero) / 2;

			// Values that would round below half a millimetre keep one decimal instead, e.g. 0.005
			// in becomes 0.1 rather than 0.
			if (val < 0.5)
				val = Math.Round(25.4 * value, 1, MidpointRounding.AwayFromZero);

			return val;
		}
	}
}
