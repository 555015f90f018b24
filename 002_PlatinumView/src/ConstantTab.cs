namespace PlatinumView
{
    /// <summary>
    /// These are int constants, not an enum, so any int is accepted where one is expected.
    /// </summary>
    public class RaysLocked
    {
        /// <summary>
        /// True if not save ray values into file
        /// </summary>
        public const int No = 0;
        /// <summary>
        /// True if save ray values into file
        /// </summary>
        public const int YesWithoutException = 1;
        /// <summary>
        /// True if save ray values into file
        /// </summary>
        public const int YesOnlyWhenMovePushed = 2;
    }

    /// <summary>
    /// Constant Describe grid type set and read
    /// </summary>
    public class GridTypes
    {
        /// <summary>
        /// Original value
        /// </summary>
        public const int missing = 0;
        /// <summary>
        /// Original value
        /// </summary>
        public const int dim151to180 = 1;
        /// <summary>
        /// range 2 gates
        /// </summary>
        public const int dim110to150 = 2;
        /// <summary>
        /// range 3 gates
        /// </summary>
        public const int dim110to180 = 3;
    }

    /// <summary>
    /// Constant Describe grid support state
    /// </summary>
    public class GridSupportStates
    {
        /// <summary>
        /// Original value
        /// </summary>
        public const int inserted = 0;
        /// <summary>
        /// Original value
        /// </summary>
        public const int extracted = 1;
        /// <summary>
        /// Original value
        /// </summary>
        public const int oscillating = 2;
        /// <summary>
        /// Original value
        /// </summary>
        public const int moving = 3;
        /// <summary>
        /// Original value
        /// </summary>
        public const int SFDOnField = 4;
        /// <summary>
        /// Original value
        /// </summary>
        public const int SFDParked = 5;
    }

    /// <summary>
    /// Constant Describe table state
    /// </summary>
    public class TableStateGridSupportStatus
    {
        /// <summary>
        /// Original value
        /// </summary>
        public const int gridParked = 0;
        /// <summary>
        /// Original value
        /// </summary>
        public const int waitAlignFlatPanel  = 1;
        /// <summary>
        /// Original value
        /// </summary>
        public const int ejectGrid = 2;
        /// <summary>
        /// Original value
        /// </summary>
        public const int gridOut = 3;
        /// <summary>
        /// Original value
        /// </summary>
        public const int loadGrid1 = 4;
        /// <summary>
        /// Original value
        /// </summary>
        public const int loadGrid2 = 15;
        /// <summary>
        /// Original value
        /// </summary>
        public const int waitReturnFlatPanel = 5;
        /// <summary>
        /// Original value
        /// </summary>
        public const int M32ErrorDuringFlatPanelMovement = 6;
        /// <summary>
        /// Original value
        /// </summary>
        public const int waitM32ResetStatusGrid = 7;
        /// <summary>
        /// Original value
        /// </summary>
        public const int reinitStatusGrid = 8;
        /// <summary>
        /// Original value
        /// </summary>
        public const int waitGridInPositionForXRays = 9;
        /// <summary>
        /// Original value
        /// </summary>
        public const int oscillationGrid = 10;
        /// <summary>
        /// Original value
        /// </summary>
        public const int stopOscillate = 11;
        /// <summary>
        /// Original value
        /// </summary>
        public const int returnToParkAfterOscillation = 12;
        /// <summary>
        /// Original value
        /// </summary>
        public const int waitReturnToParkAfterOscillation = 13;
        /// <summary>
        /// Original value
        /// </summary>
        public const int gridInPositionForXRays = 14;
        /// <summary>
        /// Original value
        /// </summary>
        public const int waitPositioningGridToPointXRays = 20;
        /// <summary>
        /// Original value
        /// </summary>
        public const int waitInitGrid1 = 98;
        /// <summary>
        /// Original value
        /// </summary>
        public const int waitInitGrid2 = 99;
    }
}
