/*
 * Pairs a Protocol with a set of axis positions; both fields start null.
 */
using System.Collections.Generic;

namespace PlatinumView
{
    public class TotalAPR
    {
        public Protocol gene; 
        public HashSet<AxisPositions> table; 
    }
}
