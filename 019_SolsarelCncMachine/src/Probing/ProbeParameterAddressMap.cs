/*
 * Maps NC parameter addresses to probe slots: three slots of 20 addresses from 4500, covering 4500
 * to 4559.
 */
namespace Solsarel.Cnc.Machine.Probing
{
    public static class ProbeParameterAddressMap
    {
        public const int BaseAddress = 4500;
        public const int SlotSpan = 20;
        public const int SlotCount = 3;

        public static bool Contains(int address)
        {
            return address >= BaseAddress && address < BaseAddress + (SlotCount * SlotSpan);
        }

        /// <summary>
        /// 1-based probe number; 4547 gives probe 3 with parameter offset 7.
        /// </summary>
        public static int GetProbeIndex(int address)
        {
            return ((address - BaseAddress) / SlotSpan) + 1;
        }

        public static int GetProbeParameterIndex(int address)
        {
            return (address - BaseAddress) % SlotSpan;
        }
    }
}
