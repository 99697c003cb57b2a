/*
 * Groups five integer offsets, one per register, status or string category, in a single value
 * type.
 */
namespace ControlCenter
{
    internal struct Driver
    {
        public int InputRegisterOffset;
        public int HoldingRegisterOffset;
        public int InputStatusOffset;
        public int CoilStatusOffset;
        public int StringOffset;
    }
}
