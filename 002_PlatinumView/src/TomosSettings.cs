namespace PlatinumView
{
    /// <summary>
    /// The tomosynthesis parameters of tomosSettings.xml (TomosConnexion): detector size and
    /// resolution, grid heights, kV step and the reconstructed volume.
    /// </summary>
    public struct TomosSettings
    {
        public uint nbPixelsLong;
        public uint nbPixelsTrans;
        public double resolutionMmLong;
        public double resolutionMmTrans;
        public double zGrid;
        public double zPosCenterGrid;
        public double kvStep;
        public double volume_Z_pitch;
        public double volume_Z_size_mm;
        public uint volume_Z_binning;
    }
}
