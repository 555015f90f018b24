/*
 * Identifies a configuration by gene and mode, with a subclass adding an imager; equality uses
 * Equals overloads on the concrete type, not object.Equals or GetHashCode, so a HashSet compares
 * by reference and Contains scans instead.
 */
using System;
using System.Collections.Generic;

namespace PlatinumView
{
    /// <summary>
    /// To uniquely identify a table config
    /// </summary>
    public class WorkstationID
    {
        public int geneID;
        public int tableMode;

        public WorkstationID(int gene, int mode)
        {
            geneID = gene;
            tableMode = mode;
        }

        public bool Equals(WorkstationID id)
        {
            return this.geneID == id.geneID 
                && this.tableMode == id.tableMode;
        }

        public static bool Contains(HashSet<WorkstationID> set, WorkstationID id)
        {
            // Calls the WorkstationID overload, chosen at compile time, so imager numbers of
            // ImagerExamID elements are ignored.
            foreach (WorkstationID i in set)
                if (i.Equals(id))
                    return true;
            return false;
        }
    }

    public class ImagerExamID : WorkstationID
    {
        public int myImager;

        public ImagerExamID(WorkstationID wID, int imager)
            : base(wID.geneID, wID.tableMode)
        {
            this.myImager = imager;
        }

        public bool Equals(ImagerExamID id)
        {
            // For (3, 1, imager 2) against (3, 1, imager 5) the base check passes but the imager
            // check fails.
            return base.Equals(id) && this.myImager == id.myImager;
        }
    }
}
