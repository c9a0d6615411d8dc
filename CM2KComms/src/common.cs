/*
 * Option enums with explicit values, so the number each name stands for stays fixed even if
 * members are reordered.
 */
namespace CM2KComms
{
    public enum Device
    {
        RDR2100 = 0,
        RDR2000 = 1,
        KRA405B = 2
    }
    public enum RDR_AntennaSweep
    {
        Degrees90 = 0,
        Degrees100 = 1,
        Degrees120 = 2
    }
    public enum AnalogGyroType
    {
        /// <summary>
        /// Unknown is zero, so a field of this type that is never set reads as Unknown.
        /// </summary>
        Unknown = 0,
        Less26V = 1,
        Equal26V = 2,
        Equal115V = 3
    }
    public enum GyroSource
    {
        None = 0,
        ARINC_429 = 1,
        Analog = 2
    }
    public enum AltitudeSource
    {
        None = 0,
        ARINC_429 = 1,
        Gilham = 2
    }
    public enum MechanicalScanLimit
    {
        Degrees100=0,
        Degrees120=1
    }
    public enum ConnectorPosition
    {
        Top=0,
        Bottom=1
    }
}
