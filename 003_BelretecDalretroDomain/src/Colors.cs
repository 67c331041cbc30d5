/*
 * Names nine colours with fixed integer values from 1 to 9; default(Colors) is 0, which no member
 * names.
 */
namespace Belretec.Dalretro.Domain;

public enum Colors : int
{
    Red = 1,
    Yellow = 2,
    Green = 3,
    Cyan = 4,
    Blue = 5,
    Magenta = 6,
    White = 7,
    DarkGray = 8,
    LightGray = 9
}
