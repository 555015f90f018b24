/*
 * Collects the positions recorded at each exposure of a sweep and, once the sweep ends, derives
 * the reconstruction geometry and calibration label from them. TomosExamData is built first and
 * reads detector, grid and volume settings from the running App. Each TomosAcquisition is then
 * passed to addAcquisition, which appends it to a linked list and to three parallel position lists
 * under a lock on that linked list. acquisitionComplete, called after the last exposure, fits
 * detector position against column position and derives the isocentre, grid size and resolution,
 * collimated pixel extent, ROI bounds and calibration reference.
 */
using MathNet.Numerics;
using MathNet.Numerics.Statistics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace PlatinumView
{
    /// <summary>
    /// Holds one exposure's positions and places the detector origin at the detector corner rather
    /// than its centre.
    /// </summary>
    public class TomosAcquisition
    {
        private double detLong, detTrans;

        public uint id;

        private double detectorPosition;

        public double columnPosition, tubeIncidence, focalPosition, mAs;
       
      
        public TomosAcquisition(double detectorLong, double detectorTrans)
        {
            this.detLong = detectorLong;
            this.detTrans = detectorTrans;
        }

        public double longDetectorOP, transDetectorOP, heightDetectorOP;

        /// <summary>
        /// Shifts the origin by half the detector size on each axis, so with detLong 420 and
        /// position 100, longDetectorOP is 100 - 210 = -110 and transDetectorOP is -detTrans/2.
        /// </summary>
        public void setDetectorPosition(double position)
        {
            detectorPosition = position;
            transDetectorOP = - this.detTrans / 2;
            longDetectorOP = position - this.detLong / 2;
            heightDetectorOP = 0.0;
        }

        public double getDetectorPosition()
        {

            return detectorPosition;

        }

    }

    public class TomosExamData
    {
        /// <summary>
        /// Multiplier on the mean detector pixel size that gives the slice resolution resolutionZ.
        /// </summary>
        public const double echelleZ = 2.0;

        /// <summary>
        /// The cast throws InvalidCastException if the current application is not an App.
        /// </summary>
        private App myApp = (App)App.Current;

        public double detectorLong, detectorTrans;

        public uint nbPixelsLong, nbPixelsTrans;

        public double detectorLongResolution, detectorTransResolution;

        public double kV;

        private double longGridSize, transGridSize, heightGridSize, zCenterGrid, angleMax;

        public double longGridResolution, transGridResolution, heightGridResolution, resolutionZ;

        public double volume_Z_pitch;

        private double volume_Z_size_mm;

        public uint volume_Z_binning;

        public double nbCouchesSortieCalcul;

        public double isocentreX, isocentreY, isocentreZ;

        public bool isGridUsed;

        public int examType;

        public bool metal;

         public UnitValue tableTilt, TID;

         public int collimatorNYLong, collimatorNXTrans, X1Roi, X2Roi, Y1Roi,Y2Roi;

         

         public string calibrationReference;

        
        /// <summary>
        /// The linked list is also the lock object; the three lists below keep one entry per
        /// acquisition in the same order.
        /// </summary>
        private LinkedList<TomosAcquisition> acquisitions = new LinkedList<TomosAcquisition>();
        private List<double> detectorPositions = new List<double>();
        private List<double> columnPositions = new List<double>();
        private List<double> tubePositions = new List<double>();


        public TomosExamData()
        {

            this.nbPixelsLong = myApp.tomosSettings.nbPixelsLong;
            this.nbPixelsTrans = myApp.tomosSettings.nbPixelsTrans;
            this.detectorLongResolution = myApp.tomosSettings.resolutionMmLong;
            this.detectorTransResolution = myApp.tomosSettings.resolutionMmTrans;
            this.heightGridSize = myApp.tomosSettings.zGrid;
            this.zCenterGrid = myApp.tomosSettings.zPosCenterGrid;
            this.volume_Z_pitch = myApp.tomosSettings.volume_Z_pitch;
            this.volume_Z_size_mm = myApp.tomosSettings.volume_Z_size_mm;
            // Layer count from configured volume size over pitch; acquisitionComplete later
            // replaces it with one based on the UI thickness.
            this.nbCouchesSortieCalcul = Convert.ToDouble(Math.Round(this.volume_Z_size_mm/this.volume_Z_pitch));
            this.volume_Z_binning = myApp.tomosSettings.volume_Z_binning;
            // Physical detector size, e.g. 3000 pixels × 0.14 = 420.
            this.detectorLong = nbPixelsLong * detectorLongResolution;
            this.detectorTrans = nbPixelsTrans * detectorTransResolution;
        }

        /// <summary>
        /// Returns the live list itself, so callers iterating it while acquisitions arrive should
        /// lock on it too.
        /// </summary>
        public LinkedList<TomosAcquisition> getAcquisitions()
        {
            return acquisitions;
        }

        /// <summary>
        /// columnPosition and tubeIncidence are read at this call, so they must be set before the
        /// acquisition is added.
        /// </summary>
        public void addAcquisition(TomosAcquisition acquisition)
        {
            lock (acquisitions)
            {
                acquisitions.AddLast(acquisition);
                columnPositions.Add(acquisition.columnPosition);
                detectorPositions.Add(acquisition.getDetectorPosition());
                tubePositions.Add(acquisition.tubeIncidence);
            }
        }

        public void acquisitionComplete()
        {

            lock (acquisitions)
            {
                

                // Table positions are read once, with the lock held through the service calls.
                TablePositions tp = TableService.Instance.getCurrentTablePositions();
                    
                double focaleTubeRotation = PlatinumTools.ConvertToUnit(tp.focal, Units.Instance.mm, 6);
                 
                // Fit.Line returns (intercept, slope), so Item2 is the slope s. With s = -0.25 the
                // factor is 0.25 / 1.25 = 0.2, and s = 1 would divide by zero. The fit needs at
                // least two acquisitions with differing column positions.
                Tuple<double, double> lineTransform = MathNet.Numerics.Fit.Line(columnPositions.ToArray(), detectorPositions.ToArray());
                double interceptDetSidePointsTransform = lineTransform.Item2;
                double homotethyFactorTransform = -interceptDetSidePointsTransform / (1 - interceptDetSidePointsTransform);
               
                // Weighted mean of the two position sets: with factor 0.2, mean detector 0 and
                // mean column 50, isocentreY is 10.
                this.isocentreY = (1 - homotethyFactorTransform) * Statistics.Mean(detectorPositions) +
                    homotethyFactorTransform * Statistics.Mean(columnPositions);
                        
                // With factor 0.2 and a 1000 mm focal distance, isocentreZ is 200.
                this.isocentreZ = homotethyFactorTransform * focaleTubeRotation;
                    
                // Grid size is the detector size shrunk by (1 - z/focal): 420 × 0.8 = 336.
                this.longGridSize = this.detectorLong * (1 - isocentreZ/focaleTubeRotation);
                this.transGridSize = this.detectorTrans * (1 - isocentreZ / focaleTubeRotation);
                // Half the spread of tube incidences, e.g. -15 to 15 gives 15.
                this.angleMax = (Statistics.Maximum(tubePositions) - Statistics.Minimum(tubePositions)) / 2;
                List<double> list = new List<double>();
                list.Add(this.detectorLongResolution);
                list.Add(this.detectorTransResolution);
                this.resolutionZ = Statistics.Mean(list)*echelleZ;
                // Grid resolutions are voxel counts, e.g. 336 / 0.14 = 2400.
                this.longGridResolution = Math.Round(longGridSize / this.detectorLongResolution,0);
                this.transGridResolution = Math.Round(transGridSize / this.detectorTransResolution, 0);
                this.heightGridResolution = Math.Round(heightGridSize / this.resolutionZ, 0);
                
                this.kV = CorrespondanceTables.Instance.lastRadioParameters.kVp;

                this.isGridUsed = TableService.Instance.isGridUsed();

                // The label text is "no" only when no grid is used; it is placed before "grid" in
                // calibrationReference.
                string grid = "";

                if (this.isGridUsed == false)
                {
                    grid = "no";
                }
                
                this.examType = TableService.Instance.lastTomosUISettings.myExamType;
                this.metal = TableService.Instance.lastTomosUISettings.containsMetal;

                // Integer thickness divided by the double pitch, so a thickness of 60 with pitch 1
                // gives 60 layers.
                int newThickness = PlatinumTools.ConvertToUnit(TableService.Instance.lastTomosUISettings.myThickness, Units.Instance.mm);

                this.nbCouchesSortieCalcul = Convert.ToDouble(Math.Round(newThickness / this.volume_Z_pitch));
                
                tableTilt = tp.tilting;
                TID = new UnitValue(Convert.ToDouble(myApp.settings.distanceST), Units.Instance.mm);

                // Collimator opening as a share of the detector, scaled by (SID - isocentreZ)/SID
                // and by the pixel count. With opening 210, detector 420, SID 1000, z 200 and 3000
                // pixels, the result is 0.5 × 0.8 × 3000 = 1200. It is capped at the pixel count
                // below.
                collimatorNXTrans = Convert.ToInt32(Math.Round(PlatinumTools.ConvertToUnit(tp.ColCross, Units.Instance.mm, 1) / this.detectorTrans *
                    (PlatinumTools.ConvertToUnit(tp.SID, Units.Instance.mm, 1) - this.isocentreZ) / PlatinumTools.ConvertToUnit(tp.SID, Units.Instance.mm, 1) * this.nbPixelsTrans));
                collimatorNYLong = Convert.ToInt32(Math.Round(PlatinumTools.ConvertToUnit(tp.ColLong, Units.Instance.mm, 1) / this.detectorLong *
                    (PlatinumTools.ConvertToUnit(tp.SID, Units.Instance.mm, 1) - this.isocentreZ) / PlatinumTools.ConvertToUnit(tp.SID, Units.Instance.mm, 1) * this.nbPixelsLong));

                if (collimatorNXTrans > this.nbPixelsTrans) { collimatorNXTrans = Convert.ToInt32(this.nbPixelsTrans); }
                if (collimatorNYLong > this.nbPixelsLong) { collimatorNYLong = Convert.ToInt32(this.nbPixelsLong); }
  
                // ROI bounds are centred on the detector: n × (0.5 ± opening/detector/2), so 210
                // of 420 on 3000 pixels gives 750 and 2250. Each bound is then clamped to the
                // range 0 to n.
                X1Roi = Convert.ToInt32(Math.Round(Convert.ToDouble(this.nbPixelsTrans) * (0.5 - PlatinumTools.ConvertToUnit(tp.ColCross, Units.Instance.mm, 1) / this.detectorTrans /2 ) ));
                X2Roi = Convert.ToInt32(Math.Round(Convert.ToDouble(this.nbPixelsTrans) * (0.5 + PlatinumTools.ConvertToUnit(tp.ColCross, Units.Instance.mm, 1) / this.detectorTrans /2  )));
                Y1Roi = Convert.ToInt32(Math.Round(Convert.ToDouble(this.nbPixelsLong) * (0.5 - PlatinumTools.ConvertToUnit(tp.ColLong, Units.Instance.mm, 1) / this.detectorLong /2  )));
                Y2Roi = Convert.ToInt32(Math.Round(Convert.ToDouble(this.nbPixelsLong) * (0.5 + PlatinumTools.ConvertToUnit(tp.ColLong, Units.Instance.mm, 1) / this.detectorLong /2 )));
                
                if (X1Roi > this.nbPixelsTrans) { X1Roi = Convert.ToInt32(this.nbPixelsTrans); }
                if (X2Roi > this.nbPixelsTrans) { X2Roi = Convert.ToInt32(this.nbPixelsTrans); }
                if (Y1Roi > this.nbPixelsLong) { Y1Roi = Convert.ToInt32(this.nbPixelsLong); }
                if (Y2Roi > this.nbPixelsLong) { Y2Roi = Convert.ToInt32(this.nbPixelsLong); }

                if (X1Roi < 0) { X1Roi = 0; }
                if (X2Roi < 0) { X2Roi = 0; }
                if (Y1Roi < 0) { Y1Roi = 0; }
                if (Y2Roi < 0) { Y2Roi = 0; }

                calibrationReference = "";

                // examType 0 uses kV unchanged and examType 1 snaps it to the kvStep grid. Any
                // other type keeps calibrationReference as reset above.
                if (this.examType == 0)
                {
                    calibrationReference = this.kV + "kV_" + grid + "grid";
                }
                else if (this.examType == 1)
                {
                    // Math.Round rounds halves to even, so kV 72.5 with step 5 gives 14.5, which
                    // rounds to 14, giving 70. kV 73 gives 75.
                    int kVYper = Convert.ToInt32(myApp.tomosSettings.kvStep * Math.Round(this.kV / myApp.tomosSettings.kvStep));
                    
                    // A kV that rounds to zero is raised to one step.
                    if (kVYper == 0) { kVYper = Convert.ToInt32(myApp.tomosSettings.kvStep); }
                    calibrationReference = kVYper + "kV_" + grid + "grid";
                }

            }
        } 
    }
    
}
