namespace PlatinumView
{
    //class used for the information about a BELVEVEX exam, aka a stitching exam, aka an exam composed of multiple images
    public class BELVEVEXStitching : IStitchingParameters
    {
        /// <summary>
        /// Every field is unset until the caller fills it. The nullable step count and direction
        /// keep "not given" apart from zero or false.
        /// </summary>
        public UnitValue TOD;
        public ImagerExamContext toLoad;

        public ushort? numberSteps = null;
        public bool? fromFeetToHead = null;
    }
}
