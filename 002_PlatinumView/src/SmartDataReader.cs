/*
 * Reads drive failure-prediction data through WMI once, when the instance is created, and writes
 * it to the log. For each drive instance, it logs the raw vendor-specific bytes and then a list of
 * "id : value" lines decoded from fixed-size records. Any failure, whether from the query or from
 * reading the bytes, is logged, and the instance is still created.
 */
using System;
using System.Linq;
using System.Management;

namespace PlatinumView
{
    public class SmartDataReader
    {
        private static SmartDataReader instance;
        private static object locker = new object();

        /// <summary>
        /// Double-checked locking: the second null test inside the lock stops two threads that both
        /// saw null from each creating an instance.
        /// </summary>
        public static SmartDataReader Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (locker)
                    {
                        if (instance == null)
                        {
                            instance = new SmartDataReader();
                        }
                    }
                }
                return instance;
            }
        }

        public bool? Failure = null;

        public int? temperatureCelsius = null;

        Logs myLogs = Logs.Instance;

        public SmartDataReader()
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\WMI", "SELECT VendorSpecific, InstanceName FROM MSStorageDriver_FailurePredictData"))
                {
                    foreach (ManagementObject data in searcher.Get())
                    {
                        Byte[] bytes = (Byte[])data.GetPropertyValue("VendorSpecific");
                        string instance = (string)data.GetPropertyValue("InstanceName");
                        myLogs.addLogEntry("Instance name = " + instance + " ; Raw data = " + TableTools.toString(bytes, bytes.Count()), 6);
                        string ret = "";
                        int sectionMax = 371;
                        int i, j;
                        // Records are 12 bytes apart, starting at offset 2. The bound 371 - 10 =
                        // 361 admits i = 2, 14, …, 350, which is 30 records. A record whose first
                        // byte is 0 is skipped.
                        for (i = 2; i < sectionMax - 5 - 5; i += 12)
                        {
                            if (bytes[i] >0)
                            {
                                ulong res = 0;
                                for (j = 0; j < 6; j++)
                                {
                                    // 2 << 7 is 256, so the six bytes starting at offset i + 5
                                    // form a little-endian number. For example, bytes 16 and 1
                                    // followed by zeros give 16 + 1·256 = 272.
                                    res = Convert.ToUInt64(res + Math.Pow(2 << 7, j) * bytes[i + 5 + j]);
                                }

                                ret += bytes[i] + " : " + res + System.Environment.NewLine;
                            }
                        }
                        myLogs.addLogEntry(ret, 6);


                    }
                }
            }
            catch (Exception e)
            {
                myLogs.addLogEntry("Unable to retrieve SMART data! - " + PlatinumTools.getEntireExceptionMessage(e), 1);
            }
        }
    }
}
