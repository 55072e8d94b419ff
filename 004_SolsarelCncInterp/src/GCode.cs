namespace Solsarel.Cnc.Interp
{
    /// <summary>
    /// The G codes the interpreter knows. Each value is the code number times ten, so G38.2 is 382
    /// and G59.3 is 593; Undefined marks an empty modal group slot.
    /// </summary>
    public enum GCode
    {
        Undefined = -1,
        G00 = 0,
        G01 = 10,
        G02 = 20,
        G03 = 30,
        G04 = 40,
        G10 = 100,
        /// <summary>
        /// Torch (ohmic) probe cycle; G15.n are the probe cycle wrappers.
        /// </summary>
        G15 = 150,
        G15_1 = 151,
        G15_2 = 152,
        G15_3 = 153,
        G15_4 = 154,
        G15_5 = 155,
        G15_6 = 156,
        G15_7 = 157,
        G15_8 = 158,
        G15_9 = 159,
        /// <summary>
        /// Work probe cycle; G16.n are the probe cycle wrappers.
        /// </summary>
        G16 = 160,
        G16_1 = 161,
        G16_2 = 162,
        G16_3 = 163,
        G16_4 = 164,
        G16_5 = 165,
        G16_6 = 166,
        G16_7 = 167,
        G16_8 = 168,
        G16_9 = 169,
        G17 = 170,
        G18 = 180,
        G19 = 190,
        G20 = 200,
        G21 = 210,
        G38_2 = 382,
        G38_3 = 383,
        G38_4 = 384,
        G38_5 = 385,
        G40 = 400,
        G41 = 410,
        G42 = 420,
        G43 = 430,
        G49 = 490,
        G53 = 530,
        G54 = 540,
        G55 = 550,
        G56 = 560,
        G57 = 570,
        G58 = 580,
        G59 = 590,
        G59_1 = 591,
        G59_2 = 592,
        G59_3 = 593,
        G61 = 610,
        G61_1 = 611,
        G64 = 640,
        G80 = 800,
        G90 = 900,
        G90_1 = 901,
        G91 = 910,
        G91_1 = 911,
        G93 = 930,
        G94 = 940,
        G95 = 950,
    }
}
