namespace PlatinumView
{
    using System;

    /// <summary>
    /// Object with operator action constants
    /// </summary>
    public class OperatorAction
    {
        //Right Hand
        public const int rightHand = 0;

        //Left Hand
        public const int leftHand = 1;

        //Foot
        public const int foot = 2;
    }

    /// <summary>
    /// Object with APRTest action constants
    /// </summary>
    public class APRTestAction
    {
        //Manual Mode
        public const int manualMovements = 0;

        //Automatic Mode
        public const int automaticMovements = 1;

        //Short Sleep
        public const int shortSleep = 2;

        //Ageing detector in Tracking mode
        public const int AgeingTrackingStartPosition = 3;

        //Ageing detector in Direct mode
        public const int AgeingDirectStartPosition = 4;

        //Single movement on axis in Tracking position
        public const int TrackingAxisMove = 5;

        //Single movement on axis in Direct position
        public const int DirectAxisMove = 6;
    }

    /// <summary>
    /// Object with the differents axis to age
    /// </summary>
    public class APRTestAxis
    {
        //Carriage axis
        public const int carriage = 0;

        //Compression axis
        public const int compression = 1;

        //Lifter axis
        public const int lifter = 2;

        //Focal spot support axis
        public const int focal = 3;

        //Grid ejector axis
        public const int grid = 4;

        //Detector rotation axis
        public const int detectorRotation = 5;

        //Detector horizontal movement
        public const int cassette = 6;

        //Tilt central part of the system
        public const int tube = 7;

        //Rotation arm of the compressed breast
        public const int column = 8;

        //Longitudinal (left right) axis of compression panel
        public const int longitudinalPanel = 9;

        //Transversal axis of compression panel
        public const int transversalPanel = 10;
    }

}
