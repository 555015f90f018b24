namespace PlatinumView
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// object managing the available joysticks commands
    /// </summary>
    public class AvailableJoysticksCommands
    {
        /// <summary>
        /// indexes available
        /// </summary>
        public const short compressor = 0;
        /// <summary>
        /// Values 0 to 13 must stay contiguous: assign draws with Next(0, 14), and the foot filter
        /// relies on preparation, scopy and none being 2, 3 and 4.
        /// </summary>
        public const short grid = 1;
        public const short preparation = 2;
        public const short scopy = 3;
        public const short none = 4;
        public const short J1x = 5;
        public const short J2x = 6;
        public const short J3x = 7;
        public const short trackingModeSwitch = 8;
        public const short J1y = 9;
        public const short J2y = 10;
        public const short J3y = 11;
        public const short J3z = 12;
        public const short cassette = 13;
        private static object me = new object();
        /// <summary>
        /// Status of the jog controller
        /// </summary>
        private CommandsPosition currentJoysticksStatus;
        /// <summary>
        /// random number to choose from available actions
        /// </summary>
        private Random randomAction = new Random();
        /// <summary>
        /// random number to choose a % of the amplitude
        /// </summary>
        private Random randomPercentage = new Random();
        /// <summary>
        /// to get the application settings
        /// </summary>
        private App myApp = (App)App.Current;
        /// <summary>
        /// to get the table service
        /// </summary>
        private TableService myTableService = TableService.Instance;

        /// <summary>
        /// Right hand joystick current action
        /// </summary>
        public int rightHandUse = none;

        /// <summary>
        /// Left hand joystick current action
        /// </summary>
        public int leftHandUse = none;

        /// <summary>
        /// Foot joystick current action
        /// </summary>
        public int footUse = none;

        /// <summary>
        /// Event to signal a new grid move asked to ageing process
        /// </summary>
        public event GridMovementAskedHandler GridMovementAsked;
        public delegate void GridMovementAskedHandler(object sender, EventArgs e);

        /// <summary>
        /// Event to signal a new cassette movement asked to ageing process
        /// </summary>
        public event CassetteMovementAskedHandler CassetteMovementAsked;
        public delegate void CassetteMovementAskedHandler(object sender, EventArgs e);

        /// <summary>
        /// Event to signal a new detector tracking asked to ageing process
        /// </summary>
        public event TrackingModeAskedHandler TrackingModeAsked;
        public delegate void TrackingModeAskedHandler(object sender, EventArgs e);

        /// <summary>
        /// Event to signal a new assignement has been made
        /// </summary>
        public event NewAssignedActionHandler NewAssignedAction;
        public delegate void NewAssignedActionHandler(object sender, ObjectEventArgs<ActionAssigned> e);

        /// <summary>
        /// Method managing the random assignement of actions
        /// </summary>
        /// <param name="operatorAction">selection, left hand, right hand or foot</param>
        public void assign(int operatorAction)
        {
            // The same static lock guards assign and getJoysticksPosition, so a position is never
            // built from a half-updated set of limb assignments; the lock is re-entrant, so the
            // recursive retry does not deadlock.
            lock (me)
            {
            //Select operator hand
            int operatorHand = operatorAction;

            //Random between 0 and 13 included
            int randomOperatorAction = randomAction.Next(0, 14);

            //Reduce probability of preparation and none value
            if (operatorHand == OperatorAction.foot)
            {
                // Foot keeps its draw only for preparation, scopy or none (2 to 4); any other draw
                // becomes none, so of 14 outcomes 11 map to none and the foot ends on none about
                // 12 times in 14.
                if (randomOperatorAction > preparation + 2 || randomOperatorAction < preparation)
                {
                    randomOperatorAction = none;
                }
            }

            //redo assignment if pioche is already assigned, not available on this system or boundaries problem (EXT or RX)
            if ((operatorHand == OperatorAction.rightHand &&
                ((leftHandUse == randomOperatorAction || footUse == randomOperatorAction) ||
                ((leftHandUse == J1x || leftHandUse == J1y) && (randomOperatorAction == J1x || randomOperatorAction == J1y)) ||
                ((leftHandUse == J2x || leftHandUse == J2y) && (randomOperatorAction == J2x || randomOperatorAction == J2y)) ||
                ((leftHandUse == J3x || leftHandUse == J3y || leftHandUse == J3z) && (randomOperatorAction == J3x || randomOperatorAction == J3y || randomOperatorAction == J3z))))
                    ||
                (operatorHand == OperatorAction.leftHand &&
                ((rightHandUse == randomOperatorAction || footUse == randomOperatorAction) ||
                ((rightHandUse == J1x || rightHandUse == J1y) && (randomOperatorAction == J1x || randomOperatorAction == J1y)) ||
                ((rightHandUse == J2x || rightHandUse == J2y) && (randomOperatorAction == J2x || randomOperatorAction == J2y)) ||
                ((rightHandUse == J3x || rightHandUse == J3y || rightHandUse == J3z) && (randomOperatorAction == J3x || randomOperatorAction == J3y || randomOperatorAction == J3z))))
                    ||
                (operatorHand == OperatorAction.foot &&
                ((rightHandUse == randomOperatorAction || leftHandUse == randomOperatorAction ||
                ((rightHandUse == J1x || rightHandUse == J1y || leftHandUse == J1x || leftHandUse == J1y) && (randomOperatorAction == J1x || randomOperatorAction == J1y)) ||
                ((rightHandUse == J2x || rightHandUse == J2y || leftHandUse == J2x || leftHandUse == J2y) && (randomOperatorAction == J2x || randomOperatorAction == J2y)) ||
                ((rightHandUse == J3x || rightHandUse == J3y || rightHandUse == J3z || leftHandUse == J3x || leftHandUse == J3y || leftHandUse == J3z) && (randomOperatorAction == J3x || randomOperatorAction == J3y || randomOperatorAction == J3z)))))
                    ||
                (randomOperatorAction == cassette && myApp.settings.MachineType != 2)
                    ||
                (randomOperatorAction == compressor && myApp.settings.hasCompression == false)
                    ||
                ((randomOperatorAction == trackingModeSwitch || randomOperatorAction == grid || randomOperatorAction == cassette) &&
                myTableService.currentMoverStatus == 7))
            {
                // Retries by recursion until a draw passes every check; each retry redraws, so it
                // ends with probability one, but a hand with no allowed value would recurse
                // without end. None is always allowed unless another limb already holds none.
                assign(operatorAction);
            }

            //Assign new pioche
            else
            {
                if (operatorHand == OperatorAction.foot)
                {
                    footUse = randomOperatorAction;
                }               
                else if (operatorHand == OperatorAction.leftHand)
                {
                    leftHandUse = randomOperatorAction;
                }
                else if (operatorHand == OperatorAction.rightHand)
                {
                    rightHandUse = randomOperatorAction;
                }

                // Raised only after the new value is stored, so handlers see the updated
                // assignment.
                if(NewAssignedAction != null)
                {
                    NewAssignedAction(this, new ObjectEventArgs<ActionAssigned>(new ActionAssigned(){operatorHand = operatorAction, action = convertToText(randomOperatorAction)}));
                }
            }
            } // lock (me)
        }

        /// <summary>
        /// Returns an empty string for any value outside the constants above.
        /// </summary>
        private static string convertToText(int pioche)
        {
            string output = "";

            switch (pioche)
            {
                case compressor:
                    output = "Compression";
                    break;

                case grid:
                    output = "Grid ejection";
                    break;

                case preparation:
                    output = "Preparation";
                    break;

                case scopy:
                    output = "Scopy";
                    break;

                case none:
                    output = "None";
                    break;

                case J1x:
                    output = "J1 X";
                    break;

                case J2x:
                    output = "J2 X";
                    break;

                case J3x:
                    output = "J3 X";
                    break;

                case trackingModeSwitch:
                    output = "Tracking mode switch";
                    break;

                case J1y:
                    output = "J1 Y";
                    break;

                case J2y:
                    output = "J2 Y";
                    break;

                case J3y:
                    output = "J3 Y";
                    break;

                case J3z:
                    output = "J3 Z";
                    break;

                case cassette:
                    output = "Cassette ejection";
                    break;
            }

            return output;
        }

        /// <summary>
        ///used to get the joysticks position needed to the ageing process
        /// </summary>
        /// <returns>the joysticks position</returns>
        public CommandsPosition getJoysticksPosition()
        {
            // Starts from an empty command each call, so a limb's previous action is not carried
            // over; only the three current assignments are applied.
            lock (me)
            {
            //create an empty position
            currentJoysticksStatus = ProtocolImplementation.getEmptyJogsCommands();

            //too many random selection can be made, only need to select for each hand and with a foot
            //so the case of only one hand doesn't have to be considered
            LinkedList<int> newListToUse = new LinkedList<int>();
            newListToUse.AddLast(rightHandUse);
            newListToUse.AddLast(leftHandUse);
            newListToUse.AddLast(footUse);

            int up;

            foreach (int toUse in newListToUse)
            {
                switch (toUse)
                {
                    case compressor:
                        // Next(0, 2) yields 0 or 1, so exactly one of up or down is pressed, each
                        // with even odds.
                        up = randomPercentage.Next(0, 2);
                        if(up == 0)
                        {
                           currentJoysticksStatus.compressorUpPressed = true;
                        }
                        else if(up == 1)
                        {
                            currentJoysticksStatus.compressorDownPressed = true;
                        }
                        break;

                    case grid:
                        //set grid move
                        if(GridMovementAsked != null)
                        {
                            // Grid, cassette and tracking requests are raised while the lock is
                            // held, so a handler that calls back into assign or
                            // getJoysticksPosition runs re-entrantly on the same thread.
                            GridMovementAsked(this, new EventArgs());
                        }
                        break;

                    case preparation:
                        //set prep
                        currentJoysticksStatus.prepPressed = true;
                        break;

                    case scopy:
                        //scopy
                        currentJoysticksStatus.scopyPressed = true;
                        break;

                    case J1x:
                        //Joystick one X axis
                        currentJoysticksStatus.J1_DM = true;
                        currentJoysticksStatus.J1x = getRandomPercentage();
                        break;

               

                    case J1y:
                        //Joystick one Y axis
                        if (myApp.settings.hasLongitudinal == true)
                        {
                            // Assigned, not OR-ed: if J1 X was applied earlier in the same pass,
                            // this can clear its dead-man flag.
                            currentJoysticksStatus.J1_DM = Convert.ToBoolean(randomPercentage.Next(0, 2));
                        }
                        else
                        {
                            currentJoysticksStatus.J1_DM = true;
                        }
                        currentJoysticksStatus.J1y = getRandomPercentage();
                        break;

                    case J2x:
                        //Joystick two X axis
                        currentJoysticksStatus.J2_DM = true;
                        currentJoysticksStatus.J2x = getRandomPercentage();
                        break;

                    case J2y:
                        //Joystick two Y axis
                        currentJoysticksStatus.J2_DM = true;
                        currentJoysticksStatus.J2y = getRandomPercentage();
                        break;

                    case J3x:
                        //Joystick three X axis
                        currentJoysticksStatus.J3_DM = true;
                        currentJoysticksStatus.J3x = getRandomPercentage();
                        break;

                    case J3y:
                        //Joystick three Y axis
                        currentJoysticksStatus.J3_DM = true;
                        currentJoysticksStatus.J3y = getRandomPercentage();
                        break;

                    case J3z:
                        //Joystick three Z axis
                        currentJoysticksStatus.J3_DM = true;
                        currentJoysticksStatus.J3z = getRandomPercentage();
                        break;

                    case trackingModeSwitch:
                        //Tracking mode switch
                        currentJoysticksStatus.movePressed = true;
                        if(TrackingModeAsked != null)
                        {
                            TrackingModeAsked(this, new EventArgs());
                        }
                        break;

                    case cassette:
                        //Request for cassette ejection
                        if(CassetteMovementAsked != null)
                        {
                            CassetteMovementAsked(this, new EventArgs());
                        }
                        break;
                }
            }

            return currentJoysticksStatus;
            } // lock (me)
        }

        /// <summary>
        /// Method used to get random percentage from -100 to 100, excluding null values
        /// </summary>
        /// <returns>a random percentage</returns>
        private int getRandomPercentage()
        {
            // Excludes the dead band -10 to 10, 21 values, leaving 201 - 21 = 180 picks; index 0
            // gives -100, index 90 gives 11, index 179 gives 100.
            var exclude = new HashSet<int>(Enumerable.Range(-10, 21));

            var quantity = 201;
            var values = Enumerable.Range(-100, quantity).Where(i => !exclude.Contains(i));

            var index = randomPercentage.Next(0, quantity - exclude.Count);
            // ElementAt walks the filtered sequence, rebuilt on every call, up to 180 steps.
            return values.ElementAt(index);
        }
    }
}
