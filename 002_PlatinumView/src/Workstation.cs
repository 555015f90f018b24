using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace PlatinumView
{
    /// <summary>
    /// A workstation (table config) as read from the WORKSTATION table or the emergency file: its id
    /// (gene and table mode), the resource of its icon and the resource of its table mode.
    /// </summary>
    public class Workstation
    {
        public WorkstationID myID;
        public string myResourceId;
        public string tableModeResource;

        public Workstation(string resourceId, WorkstationID id, string tableModeResource)
        {
            this.myResourceId = resourceId;
            this.myID = id;
            this.tableModeResource = tableModeResource;
        }
    }

    public class Workstations : ObservableCollection<Workstation>
    {
        public Workstations()
        { }
    }

    /// <summary>
    /// A workstation and the imagers the IMAGER_EXAMS table allows for it.
    /// </summary>
    public class WorkstationsImagerPair
    {
        public Workstation workstation;
        public HashSet<int> availableImagers;

        public WorkstationsImagerPair(Workstation workstation, HashSet<int> availableImagers)
        {
            this.workstation = workstation;
            this.availableImagers = availableImagers;
        }
    }

    public class WorkstationsImagerPairs : HashSet<WorkstationsImagerPair>
    {
        public WorkstationsImagerPairs()
        { }

        public Workstations getWorkstations()
        {
            Workstations ret = new Workstations();
            foreach (WorkstationsImagerPair pair in this)
            {
                ret.Add(pair.workstation);
            }
            return ret;
        }
    }

    /// <summary>
    /// One exam context: a workstation with one of its imagers, with the resources of the
    /// workstation icon, of the imager and of the table mode.
    /// </summary>
    public class ImagerExamContext
    {
        public ImagerExamID myID;
        public string myResourceId;
        public string imagerResource;
        public string tableModeResource;

        public ImagerExamContext(string resourceId, ImagerExamID id, string imagerResource, string tableModeResource)
        {
            this.myResourceId = resourceId;
            this.myID = id;
            this.imagerResource = imagerResource;
            this.tableModeResource = tableModeResource;
        }
    }

    public class ImagerExamContexts : ObservableCollection<ImagerExamContext>
    {
        public ImagerExamContexts()
        { }
    }

    /// <summary>
    /// What a stitching exam is loaded from: a stored Procedure or a BELVEVEXStitching request.
    /// </summary>
    public interface IStitchingParameters
    {
    }
}
