/*
 * Holds seven public boolean flags, each starting false; with no methods or properties, any state
 * change happens through direct field writes.
 */
namespace PlatinumView
{
    public class OutputsStructure
    {
        public bool exposureActivated = false;
        public bool prepActivated = false;
        public bool tomoModeActivated = false;
        public bool tomoExposureActivated = false;
        public bool nextStitchingStepActivated = false;
        public bool startGeneratorActivated = false;
        public bool scopyModeActivated = false;
    }
}
