/*
 * Holds a protocol's identifying fields and its set of APR settings; the copying constructor
 * builds a new set filled with new APR objects made from each source entry, so changes to the
 * copy's set leave the source's set untouched.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PlatinumView
{
	public class APRProtocol
	{
		public int id = -1;
		public HashSet<APR> settings;
        public string englishName;
        public string bodyPartIdBelongsTo;
        public string laterality;
        public ImagerExamID examContext;

		public APRProtocol()
		{
            settings = new HashSet<APR>();
		}

        /// <summary>
        /// Deep copy constructor for APRProtocol
        /// </summary>
        public APRProtocol(APRProtocol copy)
        {
            bodyPartIdBelongsTo = copy.bodyPartIdBelongsTo;
            englishName = copy.englishName;
            id = copy.id;
            laterality = copy.laterality;
            examContext = copy.examContext;
            settings = new HashSet<APR>();

            // Deep copy of APR list
            APR newApr;
            foreach (APR apr in copy.settings)
            {
                // APR has no equality override, so each new copy is a distinct set entry.
                newApr = new APR(apr);
                settings.Add(newApr);
            }
        }
	}
}
