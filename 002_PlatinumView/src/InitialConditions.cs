/*
 * A plain holder of eighteen public boolean flags; the empty constructor leaves every flag false
 * until a caller sets the fields directly.
 */
namespace PlatinumView
{
	public class InitialConditions
	{
		public bool moverConnected;
		public bool generatorConnected;
		public bool tableRefreshes;
		public bool lih;
		public bool flips;
		public bool geneResults;
		public bool refreshesGene;
		public bool tableResults;
		public bool postExpo;
		public bool geneErrors;
		public bool detectorSelect;
		public bool databaseUpdates;
		public bool bypassTableAPR;
		public bool bypassCollimator;
		public bool suspensionUsed;
		public bool emergencyButton;
		public bool nextGeneratorPresetFailure;
		public bool nextTablePresetFailure;
		
		public InitialConditions()
		{
		}
	}
}
