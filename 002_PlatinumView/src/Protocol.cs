/*
 * Data records for procedures and protocols, with observable collections to hold them. A Procedure
 * keeps its id, body part, translated text, stitching context and the Protocols collection it is
 * given, and turns an optional text flag into a stitching direction. A Protocol rejects ids below
 * 1 before storing any field.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace PlatinumView
{
    public class Procedure : IStitchingParameters
    {
        public int myId;
        public string myBodyPart, myTraduction;
        public ImagerExamID stitchingContext;
        public Protocols myProtocols;

        /// <summary>
        /// null: no stitching possible
        /// true: feet to head
        /// false: head to feet
        /// </summary>
        public bool? stitchingFromFeetToHead = null;

        public Procedure(int id, string bodyPart, string traduction, ImagerExamID stitching, string feetToHead, Protocols protos)
        {
            myId = id;
            myBodyPart = bodyPart;
            myTraduction = traduction;
            stitchingContext = stitching;
            // The reference to the given collection is stored, so protocols added to or removed
            // from it later show up through this procedure.
            myProtocols = protos;

            // A null or empty flag leaves the direction null, meaning no stitching.
            if (!String.IsNullOrEmpty(feetToHead))
            {
                // Convert.ToBoolean accepts "true" or "false" in any case, so "True" gives feet to
                // head and "false" gives head to feet; any other text throws FormatException and
                // the procedure is not built.
                stitchingFromFeetToHead = Convert.ToBoolean(feetToHead);
            }
        }
    }

    public class Procedures : System.Collections.ObjectModel.ObservableCollection<Procedure>
    {
        public Procedures()
        { }
    }

    public class Protocol
    {
        public int myId;
        public string myBodyPart;
        public ImagerExamID myContext;
        public string myLaterality;
        public string myTraduction;

        public Protocol(int id, string bodyPart, ImagerExamID context, string lateral, string trad)
        {
            // Unlike Procedure, this throws for 0 or a negative id before any field is assigned.
            if (id < 1)
            {
                throw new Exception("Incorrect procedure id value");
            }

            myId = id;
            myBodyPart = bodyPart;
            myContext = context;
            myLaterality = lateral;
            myTraduction = trad;
        }

    }

    public class Protocols : System.Collections.ObjectModel.ObservableCollection<Protocol>
    { }

    public class IDTuple
    {
        public string BDDID;
        public Item GeneID;
    }

}
