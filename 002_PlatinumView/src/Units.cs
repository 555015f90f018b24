/*
 * Defines a fixed catalogue of measurement units, each with a display label, a scale factor and a
 * numeric category, and exposes them through a lazily created shared Units object. Within a
 * category, the unit with factor 1 acts as the reference: the other factors give how many of that
 * unit make one reference unit. Unit is a serializable data holder, and getAll gathers every
 * catalogue field into a fresh set on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Media.Effects;

namespace PlatinumView
{
    public class Units
    {
        /// <summary>
        /// The constructor is public, so separate catalogues can exist besides the one returned by
        /// Instance; each holds its own Unit objects.
        /// </summary>
        public Units()
        {
        }

        /// <summary>
        /// Shared lock object that serializes the first creation of the shared instance across
        /// threads.
        /// </summary>
        private static object locker = new object();

        private static Units instance;
        public static Units Instance
        {
            get
            {
                // The outer check skips locking once the instance exists, and the inner check
                // stops a second thread that waited on the lock from creating another object.
                if (instance == null)
                {
                    lock (locker)
                    {
                        // precheck for instance - performance optimalisation
                        if (instance == null)
                        {
                            instance = new Units();
                        }
                    }
                }
                return instance;
            }
        }

        /**
         *  Units need to have a cathegory, so the value can be converted to preffered unit automaticaly
         *  based on a selected unit from the other unit of the same cathegory.
        */

        public Unit _01mm = new Unit("0.1mm", 10, (int)Unit.Cathegory.Meter);
        /// <summary>
        /// Reference unit of the Meter category, so 1 mm is 10 in 0.1mm and 0.1 in cm.
        /// </summary>
        public Unit mm = new Unit("mm", 1, (int)Unit.Cathegory.Meter);
        public Unit cm = new Unit("cm", 0.1, (int)Unit.Cathegory.Meter);
        /// <summary>
        /// 1 mm is 1/25.4 inch, which is where this factor comes from.
        /// </summary>
        public Unit _in = new Unit("in", 0.03937007874015748, (int)Unit.Cathegory.Meter);

        public Unit _01mmPs = new Unit("0.1mm/s", 10, (int)Unit.Cathegory.MeterPerSecond);
        public Unit mmPs = new Unit("mm/s", 1, (int)Unit.Cathegory.MeterPerSecond);
        public Unit cmPs = new Unit("cm/s", 0.1, (int)Unit.Cathegory.MeterPerSecond);

        public Unit _01degPs = new Unit("0.1deg/s", 10, (int)Unit.Cathegory.DegreePerSecond);
        public Unit degPs = new Unit("deg/s", 1, (int)Unit.Cathegory.DegreePerSecond);

        public Unit _01degrees = new Unit("0.1°", 10, (int)Unit.Cathegory.Degree);
        public Unit degrees = new Unit("°", 1, (int)Unit.Cathegory.Degree);

        /// <summary>
        /// An empty label with factor 1, so values in this unit keep their scale.
        /// </summary>
        public Unit boolean = new Unit("", 1, (int)Unit.Cathegory.None);

        //dawka
        public Unit g = new Unit("g", 1000, (int)Unit.Cathegory.Gram);
        public Unit _01Kg = new Unit("0.1Kg", 10, (int)Unit.Cathegory.Gram);
        /// <summary>
        /// Kg is the Gram category's reference, so 1 Kg gives 1000 in g and 10 in 0.1Kg.
        /// </summary>
        public Unit Kg = new Unit("Kg", 1, (int)Unit.Cathegory.Gram);

        // dawka absorbcie
        public Unit Gy = new Unit("Gy", 1, (int)Unit.Cathegory.Gray);
        /// <summary>
        /// Gy is the reference here; 1 Gy gives 10 dGy, 100 cGy, 1000 mGy and 1000000 µGy.
        /// </summary>
        public Unit dGy = new Unit("dGy", 10, (int)Unit.Cathegory.Gray);
        public Unit cGy = new Unit("cGy", 100, (int)Unit.Cathegory.Gray);
        public Unit mGy = new Unit("mGy", 1000, (int)Unit.Cathegory.Gray);
        public Unit uGy = new Unit("µGy", 1000000, (int)Unit.Cathegory.Gray);

        //povrch - GS plocha
        public Unit mm2 = new Unit("mm²", 1, (int)Unit.Cathegory.Area);
        /// <summary>
        /// Area factors are squares of the length ones: 1 mm² is 0.01 cm², 0.0001 dm² and 0.000001
        /// m².
        /// </summary>
        public Unit cm2 = new Unit("cm²", 0.01, (int)Unit.Cathegory.Area);
        public Unit dm2 = new Unit("dm²", 0.0001, (int)Unit.Cathegory.Area);
        public Unit m2 = new Unit("m²", 0.000001, (int)Unit.Cathegory.Area);

        //cas
        public Unit ms = new Unit("ms", 1, (int)Unit.Cathegory.Second);
        /// <summary>
        /// Milliseconds are the reference, so 1 ms is 0.01 of a tenth-second and 0.001 s.
        /// </summary>
        public Unit _01s = new Unit("0.1s", 0.01, (int)Unit.Cathegory.Second);
        public Unit s = new Unit("s", 0.001, (int)Unit.Cathegory.Second);
        /// <summary>
        /// 1 ms is 0.001/60 of a minute, which is about 0.0000167.
        /// </summary>
        public Unit mn = new Unit("mn", Convert.ToDouble(0.001 / 60), (int)(int)Unit.Cathegory.Second);

        public Unit none = new Unit("none", 1, (int)Unit.Cathegory.None);

        //proud
        public Unit A = new Unit("A", 1, (int)Unit.Cathegory.Current);
        public Unit mA = new Unit("mA", 1000, (int)Unit.Cathegory.Current);

        /// <summary>
        /// Returns a new set on every call. Unit does not override equality, so members are
        /// distinguished by reference, and boolean and none stay separate even though they have the
        /// same factor and category.
        /// </summary>
        public HashSet<Unit> getAll()
        {
            HashSet<Unit> all = new HashSet<Unit>();
            all.Add(_01mm);
            all.Add(mm);
            all.Add(cm);
            all.Add(_in);

            all.Add(_01mmPs);
            all.Add(mmPs);
            all.Add(cmPs);

            all.Add(_01degPs);
            all.Add(degPs);

            all.Add(_01degrees);
            all.Add(degrees);

            all.Add(boolean);

            all.Add(g);
            all.Add(_01Kg);
            all.Add(Kg);

            all.Add(Gy);
            all.Add(dGy);
            all.Add(cGy);
            all.Add(mGy);
            all.Add(uGy);

            all.Add(cm2);
            all.Add(mm2);
            all.Add(m2);
            all.Add(dm2);

            all.Add(ms);
            all.Add(_01s);
            all.Add(s);
            all.Add(mn);

            all.Add(none);

            all.Add(A);
            all.Add(mA);           

            return all;
        }


    }
    /// <summary>
    /// The three fields are serialized as data members. The category is kept as a plain int, so
    /// callers cast Cathegory values when they build or compare units.
    /// </summary>
    [DataContract]
    public class Unit
    {
        /// <summary>
        /// Each member is given an explicit value because the values are stored as ints in
        /// myCathegory, and changing them would change what stored units mean.
        /// </summary>
        public enum Cathegory
        {
            Meter = 0,
            Degree = 1,
            Second = 2,
            Gram = 3,
            None = 4,
            Gray = 5,
            Area = 6,
            MeterPerSecond = 7,
            DegreePerSecond = 8,
            Current = 9
        }

        [DataMember]
        public string myID;

        [DataMember]
        public double myMultiplyFactor; // needs to same the same way as double number

        [DataMember]
        public int myCathegory;

        public Unit(string id, double multiplyFactor, int cathegory)
        {
            myID = id;
            myMultiplyFactor = multiplyFactor;
            myCathegory = cathegory;
        }


    }

}
