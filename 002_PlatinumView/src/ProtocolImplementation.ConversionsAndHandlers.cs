using System;
using System.Windows;
using System.Net.Sockets;
using System.Collections.Generic;

namespace PlatinumView
{
    public partial class ProtocolImplementation
    {
        private static Logs myLogs = Logs.Instance;

        /// <summary>
        /// Handles a received set of collimator data. Code 35 carries the collimator mode, code 2
        /// the filter, and every other code is treated as an axis position. The mode and filter
        /// events are raised at once for each item found.
        /// </summary>
        private void getCollimatorPositionsReceived(object sender, HashSetArgs<Data> e)
        {        
            HashSet<Data> received = e.myParam;
            HashSet<AxisPositions> toSend = new HashSet<AxisPositions>();
            
            foreach (Data currentData in received)
            {
                // The checks run in order, so codes 35 and 2 never reach the axis conversion
                // below. Any other code must be known to fromGetCollimatorPositionsToIHM, or the
                // loop throws: the remaining items are dropped and no position is sent.
                if (currentData.GetHCode() == 35)
                {
                    int tempMode = currentData.GetField();
                    // The listener receives true when the field is 0 and false for any other
                    // value.
                    if(CollimatorModeReceivedEvent!=null)
                        CollimatorModeReceivedEvent(this, new BoolEventArgs(tempMode == 0), true);
                }
                else if (currentData.GetHCode() == 2)
                {
                    int tempFilter = currentData.GetField();
                    // This throws for any filter number outside 0 to 3, and the CollimatorFilterReceivedEvent event is then
                    // not raised.
                    int hmiFilter = fromGetCollimatorFilterToIHM(tempFilter);
                    if (CollimatorFilterReceivedEvent != null)
                        CollimatorFilterReceivedEvent(this, new IntEventArgs(hmiFilter), true);
                }
                else
                {                
                    // The raw field is tagged with its protocol unit and its HMI axis; no scaling
                    // happens here. A code with no unit case is tagged as boolean.
                    AxisPositions tempoAxisPosition = new AxisPositions(Convert.ToDouble(currentData.GetField()), fromGetCollimatorPositionsToProtocolUnit(currentData.GetHCode()), fromGetCollimatorPositionsToIHM(currentData.GetHCode()));
                    toSend.Add(tempoAxisPosition);
                }
            }
            // The positions event is raised once, after the loop, with every position item of the
            // message.
            if (GetCollimatorPositionsReceivedEvent != null)
                GetCollimatorPositionsReceivedEvent(this, new HashSetArgs<AxisPositions>(toSend), true);
        }

        #region conversionFunctions

        #region getPositions
        /// <summary>
        /// convert ihmMorvDirection to hCode
        /// <param name=" axis">IHM number</param> 
        /// <returns>Protocol HCode</returns>
        public static UInt16 fromIHMToSetJogMovements(UInt16 axis)
        {
            // Every accepted value maps to itself, so the method only checks that the axis is in 0
            // to 11. Any other value throws.
            switch (axis)
            {
                case 9:
                    return 9;
                case 11:
                    return 11;
                case 10:
                    return 10;
                case 4:
                    return 4;
                case 8:
                    return 8;
                case 2:
                    return 2;
                case 0:
                    return 0;
                case 7:
                    return 7;
                case 6:
                    return 6;
                case 3:
                    return 3;
                case 1:
                    return 1;
                case 5:
                    return 5;
                default:
                    throw new Exception("TableService is unable to convert axis given number to HCode - fromIHMToSetJogMovements");
            }
        }

        /// <summary>
        /// HMI axes 9 to 11 have no calibration code and throw, like any other unmapped value.
        /// </summary>
        public static UInt16 fromIHMToSetCalibrationAxis(UInt16 axis)
        {
            switch (axis)
            {
                case 4:
                    return 31;
                case 8:
                    return 65;
                case 2:
                    return 19;
                case 0:
                    return 5;
                case 7:
                    return 48;
                case 6:
                    return 42;
                case 3:
                    return 25;
                case 1:
                    return 13;
                case 5:
                    return 37;            
                default:
                    throw new Exception("TableService is unable to convert axis given number to HCode - fromIHMToSetCalibrationAxis");
            }
        }

        /// <summary>
        /// concerves radial, rotation, image rotation and lateral position IHMcode to Protocol HCode
        /// </summary>
        /// <param name=" axis">Protocol number.</param>
        /// <returns> IHM Hcode</returns>
        public static UInt16 fromGetPositionsToIHM(UInt16 axis)
        {
            // Codes 42 and 43 pass through unchanged. Code 14 gives 13, 10 gives 5, 5 gives 4, 25
            // gives 7, 9 gives 6 and 24 gives 8.
            switch (axis)
            {
                case 14:
                    return 13;
                case 2:
                    return 2;
                case 1:
                    return 1;
                case 0:
                    return 0;
                case 3:
                    return 3;
                case 10:
                    return 5;
                case 5:
                    return 4;
                case 25:
                    return 7;
                case 9:
                    return 6;
                case 24:
                    return 8;
                case 42:
                    return 42;
                case 43:
                    return 43;
                default:
                    throw new Exception("TableService is unable to convert axis given number to HCode - fromGetPositionsToIHM");
            }
        }
        #endregion getPositions
        #region tableState
        /// <summary>
        /// converts axis Hcode for getPosition message
        /// </summary>
        /// <param name=" axis">Protocol HCode</param>
        /// <returns>IHM number</returns>
        public static UInt16 fromTableStateToIHM(UInt16 axis)
        {
            // The first ten cases match fromGetPositionsToIHM. Codes 26 to 29 are added for table
            // state, and both 28 and 29 give HMI 11.
            switch (axis)
            {
                case 14:
                    return 13;
                case 2:
                    return 2;
                case 1:
                    return 1;
                case 0:
                    return 0;
                case 3:
                    return 3;
                case 10:
                    return 5;
                case 5:
                    return 4;
                case 25:
                    return 7;
                case 9:
                    return 6;
                case 24:
                    return 8;
                case 26:
                    return 9;
                case 27:
                    return 10;
                case 28:
                    return 11;
                // Two protocol codes lead to the same HMI axis, so this mapping cannot be
                // inverted.
                case 29:
                    return 11;
                default:
                    throw new Exception("TableService is unable to convert axis given number to HCode - fromTableStateToIHM");
            }
        }
        #endregion tableState
        #region converter

        #region EncoderValues
        /// <summary>
        /// converts encoderValues Hcode to IHMcodes
        /// </summary>
        /// <param name=" axis"></param>
        /// <returns>ihmCode</returns>
        public static UInt16 fromTableEncoderValuesToIHM(UInt16 axis)
        {
            // This mapping differs from the position maps. For example, encoder code 1 gives HMI 2
            // and code 7 gives HMI 1.
            switch (axis)
            {

                case 5:
                    return 5;
                case 1:
                    return 2;
                case 4:
                    return 7;
                case 0:
                    return 0;
                case 3:
                    return 3;
                case 8:
                    return 12;
                case 9:
                    return 8;
                case 6:
                    return 6;
                case 7:
                    return 1;
                case 2:
                    return 4;
                default:
                    throw new Exception("TableService is unable to convert axis given number to HCode - fromTableEncoderValuesToIHM");
            }
        }
        #endregion EncoderValues
        #endregion


        /// <summary>
        /// this function determine if the axis needs conversion in the milimetter system and converts it
        /// </summary>
        /// <param name=" axis"></param>
        /// <returns>float conversion in mm</returns>
        public static Unit fromGetPositionsToProtocolUnit(UInt16 axis)
        {
            // Codes 42 and 43, which fromGetPositionsToIHM accepts, fall through to boolean here
            // and are therefore left unscaled.
            switch (axis)
            {
                case 14:
                    return Units.Instance._01mm;
                case 2:
                    return Units.Instance._01mm;
                case 1:
                    return Units.Instance._01mm;
                case 0:
                    return Units.Instance._01mm;
                case 3:
                    return Units.Instance._01degrees;
                case 10:
                    return Units.Instance._01degrees;
                case 5:
                    return Units.Instance._01mm;
                case 25:
                    return Units.Instance._01mm;
                case 9:
                    return Units.Instance._01mm;
                case 24:
                    return Units.Instance._01Kg;
                // Any code not listed is treated as boolean, so its value is later passed on as-is
                // with no unit scaling.
                default:
                    return Units.Instance.boolean;
            }
        }

        /// <summary>
        /// this function determine if the axis needs conversion in the milimetter system and converts it
        /// </summary>
        /// <param name=" axis"></param>
        /// <returns>float conversion in mm</returns>
        public static Unit fromTableStateToProtocolUnit(UInt16 axis)
        {
            // Code 25 returns _01mm, although its comment describes a boolean impulse. Code 29 has
            // no case and falls to boolean, even though it maps to the same HMI axis as 28.
            switch (axis)
            {
                //cpiSTOLTORLA,0,cpSTOLTORLA,                //stolArm Radial position                                       uint16_t -> 10 um
                case 14:
                    return Units.Instance._01mm;
                //cpiLONG,      2,cpLONG,                   //longitudinal position                                         uint16_t -> 10 um
                case 2:
                    return Units.Instance._01mm;
                //cpiSOUPZOB,   1,cpSOUPZOB,                //vertical stand position                                       uint16_t -> 10 um
                case 1:
                    return Units.Instance._01mm;
                //cpiSTOLTORAN, 0,cpSTOLTORAN,              //stolArm Radial encoder position                                       int -> 10 um
                case 0:
                    return Units.Instance._01mm;
                //cpiALFA,      3,cpALFA,                   //rotation angle position                                        int16_t, 100 mrad
                case 3:
                    return Units.Instance._01degrees;
                //cpiSOUPALFA , 3,cpSOUPALFA,               //rotation stand angle position                                         int16_t -> 10 um
                case 10:
                    return Units.Instance._01degrees;
                //cpiBOK,       5,cpBOK,                    //lateral position                                              uint16_t -> 10 um
                case 5:
                    return Units.Instance._01mm;
                //cpiBREDZIA,   5,cpGRID,                   //grid position                                                 bool -> impulse
                case 25:
                    return Units.Instance._01mm;
                //cpiCOMP,      9,cpCOMP,                   //compression position 
                case 9:
                    return Units.Instance._01mm;
                case 24:
                    return Units.Instance._01Kg;
                //cpiMOVRAD       26  /*cpSTATUSRADIAL*/ ,   //moving radial
                case 26:
                    return Units.Instance._01mm;
                //cpiMOVBOK       28  /*cpSTATUSZOOM*/  ,    //moving lateral
                case 28:
                    return Units.Instance._01mm;
                //cpiMOVLONG      27  /*cpSTATUSLONG*/  ,    //moving longitudinal
                case 27:
                    return Units.Instance._01mm;
                default:
                    return Units.Instance.boolean;
            }
        }

        /// <summary>
        /// this function determine if the axis needs conversion in the milimetter system and converts it
        /// </summary>
        /// <param name=" axis"></param>
        /// <returns>float conversion in mm</returns>
        public static Unit fromTableEncoderValuesToProtocolUnit(UInt16 axis)
        {
            // The cases are matched by number only. The comment names above the first case do not
            // line up with the returned units.
            switch (axis)
            {
                //cpRADIALWHEEL 0
                //cpRADIALCALC  1
                //cpOBRWSKAZ    2
                //cpRADIALPOT2  3           
                case 4:
                    return Units.Instance._01mm;
                case 1:
                    return Units.Instance._01mm;
                case 2:
                    return Units.Instance._01mm;
                case 0:
                    return Units.Instance._01mm;
                case 3:
                    return Units.Instance._01degrees;
                case 5:
                    return Units.Instance._01degrees;
                default:
                    return Units.Instance.boolean;
            }
        }

        #region getCollimator
        /// <summary>
        /// convert getCollimatorFilter to HMI Filter ids
        /// <param name=" axis">Protocol filter number</param>
        /// <returns>HMI filter number</returns>
        public static int fromGetCollimatorFilterToIHM(int id)
        {
            // This is the inverse of fromIHMToGetCollimatorFilter. Protocol 2 and 3 map crosswise
            // to HMI 4 and 3, so the two tables must be changed together.
            switch (id)
            {
                //AL : numéro filtre => indentifiant HMI : 1
                case 0:
                    return 1;
                //CU : numéro filtre => indentifiant HMI : 2
                case 1:
                    return 2;
                //0xFE : numéro filtre => indentifiant HMI : 4
                case 2:
                    return 4;
                //0xFD : numéro filtre => indentifiant HMI : 3
                case 3:
                    return 3;

                default:
                    throw new Exception("TableService is unable to convert collimator filter given number to HMI id");
            }
        }
        #endregion getCollimator

        #region setCollimator
        /// <summary>
        /// convert setCollimatorFilter to HMI Filter ids
        /// <param name=" axis">Protocol filter number</param>
        /// <returns>HMI filter number</returns>
        public static int fromIHMToGetCollimatorFilter(int id)
        {
            // The reverse mapping gives HMI 3 → 3 and HMI 4 → 2. Any value outside 1 to 4 throws.
            switch (id)
            {
                //AL : identifiant HMI => numéro filtre : 0
                case 1:
                    return 0;
                //CU : identifiant HMI => numéro filtre : 1
                case 2:
                    return 1;
                //0xFE : identifiant HMI => numéro filtre : 3
                case 3:
                    return 3;
                //0xFD : indentifiant HMI => numéro filtre : 2
                case 4:
                    return 2;

                default:
                    throw new Exception("TableService is unable to convert collimator filter given number to HMI id");
            }
        }
        /// <summary>
        /// conserves setCollimatorPositions IHMcode to Protocol HCode
        /// </summary>
        /// <param name=" axis">IHM number.</param>
        /// <returns> Protocol Hcode</returns>
        public static UInt16 fromSetCollimatorPositionsToIHM(UInt16 axis)
        {
            // This maps protocol set codes 15, 25 and 60 to HMI 9, 10 and 11, the reverse of
            // fromIHMToSetPosition for those axes.
            switch (axis)
            {
                //v(pas utilisé) : cpSTOLTORLA,15,cpGETSOLENOIDY //solenoid Y position                                        uint16_t -> 10 um
                case 15:
                    return 9;
                //w : cpSOUPZOB,25,cpGETSOLENOIDZ                               //solenoid Z position                                          uint16_t -> 10 um
                case 25:
                    return 10;
                //x : cpSETSOLENOIDY:60,cpSOUPZOB               //vertical stand position                                       uint16_t -> 10 um
                case 60:
                    return 11;

                default:
                    throw new Exception("TableService is unable to convert set collimator Position axis given number to HCode");
            }
        }

        /// <summary>
        /// this function determine if the axis needs conversion in the milimetter system and converts it
        /// </summary>
        /// <param name=" axis"></param>
        /// <returns>float conversion in mm</returns>
        public static Unit fromSetCollimatorPositionsToProtocolUnit(UInt16 axis)
        {
            // The set collimator codes use whole mm, unlike the 0.1 mm units of the get path.
            // Values therefore go through fromPositionToProtocolSetCollimatorPosition, which
            // scales to mm.
            switch (axis)
            {
                //v(pas utilisé) : cpSTOLTORLA,15,cpGETSOLENOIDY //solenoid Y position                                        uint16_t -> 10 um
                case 15:
                    return Units.Instance.mm;
                //w : cpSOUPZOB,25,cpGETSOLENOIDZ                               //solenoid Z position                                          uint16_t -> 10 um
                case 25:
                    return Units.Instance.mm;
                //x : cpSETSOLENOIDY:60,cpSOUPZOB               //vertical stand position                                       uint16_t -> 10 um
                case 60:
                    return Units.Instance.mm;
                default:
                    return Units.Instance.boolean;
            }
        }
        #endregion setCollimator

        #region setPositions
        /// <summary>
        /// converts radial, radialEncoder, rotation, image rotation, grid and positionCompression IHMcode to Protocol HCode
        /// </summary>
        /// <param name=" axis"></param>
        /// <returns>Protocol Hcode</returns>
        public static UInt16 fromSetPositionsToIHM(UInt16 axis)
        {
            // Code 19 gives 16, and fromIHMToSetPosition maps 16 back to 19.
            switch (axis)
            {
                //"ubLong", 2, false, 10, 0, 20000
                case 2:
                    return 2;
                //"ubGornyZrodlob",1, false, 10, 0, 2500
                //"ubGornyZrodloKalkulator", 4, false, 10, 0, 2500
                case 1:
                    return 1;
                //"ubStolRadialny", 0, false, 10, 0, 15000
                //"ubRadialnyEncoderStolu", 7, false,10,-50000, 30000
                case 0:
                    return 0;
                //"ubStolAlfa",3, true, 1,-250000, 250000, 1 / ConstantTab::uiTickAngle
                case 3:
                    return 3;
                //"ubGornyZrodloAlfa", 10, true, 1 / ConstantTab::uiTickAngle, -35000, 35000
                case 10:
                    return 5;
                //"ubGornyZrodloAlfaEncoder" , 6,true,2,0, 10000
                case 5:
                    return 4;
                //"ubLoopCassettePosition", 15, true, 10, 0, 136000   
                case 15:
                    return 7;
                //"ubGridSoli", 14, false, 10, 0, 50000 
                case 14:
                    return 13;
                //"ubCompression", 9, false, 1, 0, 350 
                case 9:
                    return 6;
                case 19:
                    return 16; //Stay on Current
                default:
                    throw new Exception("TableService is unable to convert setPosition axis given number to HCode");
            }
        }
        /// <summary>
        /// this function determine if the axis needs conversion in the milimetter system and converts it
        /// </summary>
        /// <param name=" axis"></param>
        /// <returns>float conversion in mm</returns>
        public static Unit fromSetPositionsToProtocolUnit(UInt16 axis)
        {
            switch (axis)
            {
                //ubLong, 2, false, 10, 0, 20000 cmLongitudinal : Récupération HCode => multiplier par 100 car mm
                case 2:
                    return Units.Instance._01mm;
                //"ubGornyZrodlob", 1, false, 10, 0, 2500 cmPionowy : Récupération HCode => multiplier par 100 car mm
                case 1:
                    return Units.Instance._01mm;
                //"ubStolRadialny", 0, false, 10, 0, 15000 cmRadialny : Récupération HCode => multiplier par 100 car mm
                case 0:
                    return Units.Instance._01mm;
                //"ubStolAlfa",3, true, 1,-250000, 250000, 1 / ConstantTab::uiTickAngle, degreesRotPionowy : Récupération HCode => multiplier par 100 car degrees
                case 3:
                    return Units.Instance._01degrees;
                //"ubGornyZrodloAlfa",  10, true, 1 / ConstantTab::uiTickAngle, -35000, 35000 stPionowy : Récupération HCode => multiplier par 100 car degrees
                case 10:
                    return Units.Instance._01degrees;
                //ubGornyZrodlobok", 5, false,10,-50000, 30000 cmBoczny : Récupération mm => convertir mm en 10um pour HCode
                case 5:
                    return Units.Instance._01mm;//Hcode is (mm, false, 10, -50000, 30000)
                //"ubClipFilmowy", 15, true, 10, 0, 136000   mm : Récupération mm => convertir mm en 10um pour HCode
                case 15:
                    return Units.Instance._01mm;
                //ubGridSoli", 14, false, 10, 0, 50000 cmSolid : Récupération mm => convertir mm en 10um pour HCode
                case 14:
                    return Units.Instance._01mm;
                //"ubCompression", 9, false, 1, 0, 350 mm : Récupération mm => convertir mm en 10um pour HCode
                case 9:
                    return Units.Instance._01mm;
                default:
                    return Units.Instance.boolean;
            }
        }

        /// <summary>
        /// converts setCollimatorPositions IHMcode to Protocol HCode
        /// </summary>
        /// <param name=" axis">IHM number.</param>
        /// <returns> Protocol Hcode</returns>
        public static UInt16 fromGetCollimatorPositionsToIHM(UInt16 axis)
        {
            // Codes 5 and 3 both give HMI 11, so the mapping cannot be inverted. Code 3 has no
            // unit case in fromGetCollimatorPositionsToProtocolUnit and is tagged as boolean.
            switch (axis)
            {
                //v(pas utilisé) : cpSTOLTORLA,15,cpGETSOLENOIDY //solenoid Y position                                        uint16_t -> 10 um
                case 0:
                    return 9;
                //w : cpSOUPZOB,25,cpGETSOLENOIDZ                               //solenoid Z position                                          uint16_t -> 10 um
                case 1:
                    return 10;
                //x : cpSETSOLENOIDY:60,cpSOUPZOB               //vertical stand position                                       uint16_t -> 10 um
                case 5:
                    return 11;
                //Set & Get Pressence M5 -> Conversion laser
                case 3:
                    return 11;
                default:
                    throw new Exception("TableService is unable to convert axis given number to HCode - fromGetCollimatorPositionsToIHM");
            }
        }

        /// <summary>
        /// this function determine if the axis needs conversion in the milimetter system and converts it
        /// </summary>
        /// <param name=" axis"></param>
        /// <returns>float conversion in mm</returns>
        public static Unit fromGetCollimatorPositionsToProtocolUnit(UInt16 axis)
        {
            switch (axis)
            {
                //v(pas utilisé) : cpSTOLTORLA,15,cpGETSOLENOIDY //solenoid Y position                                        uint16_t -> 10 um
                case 0:
                    return Units.Instance._01mm;
                //w : cpSOUPZOB,25,cpGETSOLENOIDZ                               //solenoid Z position                                          uint16_t -> 10 um
                case 1:
                    return Units.Instance._01mm;
                //x : cpSETSOLENOIDY:60,cpSOUPZOB               //vertical stand position                                       uint16_t -> 10 um
                case 5:
                    return Units.Instance._01mm;
                default:
                    return Units.Instance.boolean;
            }

        }

        /// <summary>
        /// convert IHM setPositon Axis to ProtocolProtocol axis
        /// <param name=" axis"> IHM number</param>
        /// <returns> Protocol HCode</returns>
        public static UInt16 fromIHMToSetPosition(UInt16 ihmH)
        {
            // HMI 9 and 7 both map to 15. HMI 8 always throws NotImplementedException instead of
            // the generic Exception, so callers that catch only one type must allow for both.
            switch (ihmH)
            {
                case 9:
                    return 15;
                case 11:
                    return 60;
                case 10:
                    return 25;
                case 4:
                    return 5;
                case 8:
                    throw new NotImplementedException("Compressor position couldn't be set");
                case 2:
                    return 2;
                case 0:
                    return 0;
                case 7:
                    return 15;
                case 6:
                    return 9;
                case 13:
                    return 14;
                case 3:
                    return 3;
                case 1:
                    return 1;
                case 5:
                    return 10;
                case 16:
                    return 19;
                default:
                    throw new Exception("TableService is unable to convert axis given number to HCode - fromIHMToSetPosition");
            }
        }
        #endregion setPositions

        #region froPositionToProtocol
        /// <summary>
        /// transform the double of the position into an int
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public static int fromPositionToProtocolSetTablePosition(AxisPositions position)
        {
            // Boolean values are only rounded to an int, with no unit scaling.
            if(position.unit.myCathegory== Units.Instance.boolean.myCathegory)
                return Convert.ToInt32(position.axisPosition);
            // This rescales by the ratio of multiply factors into 0.1 mm units, whatever the
            // source category. For example, 12.3 with a factor of 1 against _01mm's factor of 10
            // gives 123. Math.Round uses banker's rounding, so 0.5 becomes 0 and 1.5 becomes 2.
            double toConvert=position.axisPosition * (Units.Instance._01mm.myMultiplyFactor / position.unit.myMultiplyFactor);
            // Convert.ToInt32 throws OverflowException if the scaled value is outside the Int32
            // range.
            return Convert.ToInt32(Math.Round(toConvert));
                
        }

        /// <summary>
        /// transform the double of the position into an int
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public static int fromPositionToProtocolSetCollimatorPosition(AxisPositions position)
        {
            if (position.unit.myCathegory == Units.Instance.boolean.myCathegory)
                return Convert.ToInt32(position.axisPosition);
            // This works like the table version, but the target is whole mm. A value of 123 in
            // _01mm becomes 12.3 and rounds to 12.
            double toConvert=position.axisPosition * (Units.Instance.mm.myMultiplyFactor / position.unit.myMultiplyFactor);
            return Convert.ToInt32(Math.Round(toConvert));                
        }

        #endregion

        #endregion

        #region handlerDeclaration
        public delegate void ADCValuesReceivedEventHandler(object sender, HashSetArgs<AxisPositions> e);
        public delegate void APRSentToTableHandler(object sender, ObjectEventArgs<AxisPositions[]> e);
        public delegate void AckReceivedHandler(object sender, EventArgs e);
        public delegate void AnswerReceivedHandler(object sender, EventArgs e);
        public delegate void CassetteInformationReceivedHandler(object sender, ObjectEventArgs<CassetteInformation> e, bool getAnswer);
        public delegate void CollimatorFilterReceivedEventHandler(object sender, IntEventArgs e, bool getAnswer);
        public delegate void CollimatorKeyReceivedEventHandler(object sender, BoolEventArgs e);
        public delegate void CollimatorLightEventHandler(object sender, BoolEventArgs e);
        public delegate void CollimatorModeReceivedEventHandler(object sender, BoolEventArgs e, bool getAnswer);        
        public delegate void Command();
        public delegate void ConsoleInformationReceivedHandler(object sender, HashSetArgs<BytesData> e);
        public delegate void DeviceInfoReceivedHandler(object sender, ObjectEventArgs<TableInformation> e);
        public delegate void DirectModeInputEventHandler(object sender, BoolEventArgs e, bool getAnswer);
        public delegate void EmergencyButtonEventHandler(object sender, BoolEventArgs e, bool getAnswer);
        public delegate void GetCollimatorPositionsReceivedHandler(object sender, HashSetArgs<AxisPositions> e, bool getAnswer);
        public delegate void GetPositionReceivedHandler(object sender, EventArgs e);
        public delegate void GetPositionsReceivedHandler(object sender, HashSetArgs<AxisPositions> e, bool getAnswer);                
        public delegate void GridStatusHandler(object sender, ObjectEventArgs<GridStatus> e);        
        public delegate void ImageFlipChangedEventHandler(object sender, ObjectEventArgs<ImageFlips> e, bool getAnswer);
        public delegate void JoysticksReleasedHandler(object sender, EventArgs e);
        public delegate void LIHPressedHandler(object sender, BoolEventArgs e);
        public delegate void MicroPressedHandler(object sender, BoolEventArgs e);
        public delegate void MovementsInhibitedHandler(object sender, ObjectEventArgs<MovementsForbidden> e);
        public delegate void MoverImagerChangedHandler(object sender, IntEventArgs e, bool getAnswer);
        public delegate void MoverStatusChangedHandler(object sender, IntEventArgs e, bool getAnswer);
        public delegate void NackReceivedHandler(object sender, EventArgs e);
        public delegate void PositionReachedHandler(object sender, EventArgs e);
        public delegate void PrepPressedHandler(object sender, BoolEventArgs e);
        public delegate void RADPressedHandler(object sender, BoolEventArgs e);
        public delegate void ScopyPressedHandler(object sender, BoolEventArgs e);
        public delegate void ServiceKeyHandler(object sender, BoolEventArgs e, bool getAnswer);
        public delegate void TableAPRLoadedHandler(object sender, EventArgs e);
        public delegate void TableAlignmentEventHandler(object sender, BoolEventArgs e, bool getAnswer);
        public delegate void TableAvailableHandler(object sender, EventArgs e);
        public delegate void TableErrorHandler(object sender, ObjectEventArgs<ErrorInformation> e);
        public delegate void TableInformationProcessedHandler(object sender, EventArgs e);
        public delegate void TableIsSleepingHandler(object sender, BoolEventArgs e);
        public delegate void TableManualCommandsReceivedHandler(object sender, ObjectEventArgs<TableManualCommands> e);
        public delegate void TablePositionsCalibrationReceivedHandler(object sender, HashSetArgs<Data> e);
        public delegate void TableRampsSpeedsCalibrationReceivedHandler(object sender, HashSetArgs<Data> e);
        public delegate void TableWaitingHandler(object sender, EventArgs e);
        public delegate void TableWarningHandler(object sender, StringEventArgs e);
        public delegate void TomographyCancelledHandler(object sender, EventArgs e);
        public delegate void TomographyInformationReceivedHandler(object sender, ObjectEventArgs<TomographyInformation> e);
        public delegate void TomosFileCreatedHandler(object sender, EventArgs e);
        #endregion

        #region lockers
        /// <summary>
        /// Both lock objects are static, so every instance shares them.
        /// </summary>
        private static object atomicSendings = new Object();
        private static object locker = new Object();        
        #endregion
    }    
}
