/*
 * Turns the table's joystick, touchscreen and button state into jog packets for the mover socket,
 * and builds the other set and get request packets. sendJogMovementsPacket is the hub: it stores
 * the latest CommandsPosition in myLastJogPacket, and every setter that changes a forbid, allow or
 * pressed flag re-sends that stored packet so the new flag takes effect at once.
 * getCorrectJogValue maps each configured motion to one joystick component, and edge detection on
 * stored is*Pressed fields raises the button events only when a state changes. Packets that cannot
 * be sent while the table is busy go into a queue of at most 8 under the atomicSendings lock, and
 * each availability event sends one of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Forms;

namespace PlatinumView
{
	public partial class ProtocolImplementation
	{
		#region Methods


		/// <summary>
		/// Returns the signed jog value for one motion from the joystick component picked by
		/// requiredAxis (0–14). A null axis converts to 0 and a null inversion to false; any other
		/// axis number leaves the result at 0. For J1–J3 the x/y pairs are split by the *_DM flag:
		/// axes 0/1 read J1 only when J1_DM is false, and axes 2/3 only when it is true.
		/// </summary>
		int getCorrectJogValue(CommandsPosition jogPacket, ushort? requiredAxis, bool? isInverted, bool forbidden)
		{
			// Stays 0 when the axis is forbidden, unknown, or on the inactive side of the *_DM
			// flag.
			int jogCommand = 0;

			// Returns before inversion is applied, so a forbidden axis always yields 0 and never a
			// negated value.
			if (forbidden)
				return jogCommand;
			
			ushort axisValue = Convert.ToUInt16(requiredAxis);
			bool inversion = Convert.ToBoolean(isInverted);

			// With the matching *Exclusive setting on, only the component with the larger
			// magnitude passes and the other reads 0; ties go to x. Example: J1x=40, J1y=-60,
			// J1Exclusive true gives 0 for axis 0 (60 > 40), and for axis 1 the test 40 >= 60
			// fails, so it returns -60.
			switch (axisValue)
			{
				case 0:
					if (!jogPacket.J1_DM)
					{
						if (Convert.ToBoolean(myApp.settings.J1Exclusive) && (Math.Abs(jogPacket.J1y) > Math.Abs(jogPacket.J1x)))
							jogCommand = 0;
						else
							jogCommand = jogPacket.J1x;
					}
					break;
				case 2:
					if (jogPacket.J1_DM)
					{
						if (Convert.ToBoolean(myApp.settings.J1Exclusive) && (Math.Abs(jogPacket.J1y) > Math.Abs(jogPacket.J1x)))
							jogCommand = 0;
						else
							jogCommand = jogPacket.J1x;
					}
					break;
				case 1:
					if (!jogPacket.J1_DM)
					{
						if (Convert.ToBoolean(myApp.settings.J1Exclusive) && (Math.Abs(jogPacket.J1x) >= Math.Abs(jogPacket.J1y)))
							jogCommand = 0;
						else
							jogCommand = jogPacket.J1y;
					}
					break;
				case 3:
					if (jogPacket.J1_DM)
					{
						if (Convert.ToBoolean(myApp.settings.J1Exclusive) && (Math.Abs(jogPacket.J1x) >= Math.Abs(jogPacket.J1y)))
							jogCommand = 0;
						else
							jogCommand = jogPacket.J1y;
					}
					break;
				case 4:
					if (!jogPacket.J2_DM)
					{
						if (Convert.ToBoolean(myApp.settings.J2Exclusive) && (Math.Abs(jogPacket.J2y) > Math.Abs(jogPacket.J2x)))
							jogCommand = 0;
						else
							jogCommand = jogPacket.J2x;
					}
					break;
				case 6:
					if (jogPacket.J2_DM)
					{
						if (Convert.ToBoolean(myApp.settings.J2Exclusive) && (Math.Abs(jogPacket.J2y) > Math.Abs(jogPacket.J2x)))
							jogCommand = 0;
						else
							jogCommand = jogPacket.J2x;
					}
					break;
				case 5:
					if (!jogPacket.J2_DM)
					{
						if (Convert.ToBoolean(myApp.settings.J2Exclusive) && (Math.Abs(jogPacket.J2x) >= Math.Abs(jogPacket.J2y)))
							jogCommand = 0;
						else
							jogCommand = jogPacket.J2y;
					}
					break;
				case 7:
					if (jogPacket.J2_DM)
					{
						if (Convert.ToBoolean(myApp.settings.J2Exclusive) && (Math.Abs(jogPacket.J2x) >= Math.Abs(jogPacket.J2y)))
							jogCommand = 0;
						else
							jogCommand = jogPacket.J2y;
					}
					break;
				case 8:
					if (!jogPacket.J3_DM)
					{
						if (Convert.ToBoolean(myApp.settings.J3Exclusive) && (Math.Abs(jogPacket.J3y) > Math.Abs(jogPacket.J3x)))
							jogCommand = 0;
						else
							jogCommand = jogPacket.J3x;
					}
					break;
				// In J3 dead-man mode the x axis must also beat the z component; a larger |J3z|
				// cancels it, as does a larger |J3y|.
				case 11:
					if (jogPacket.J3_DM)
					{
						if (Convert.ToBoolean(myApp.settings.J3Exclusive))
						{
							if ((Math.Abs(jogPacket.J3y) > Math.Abs(jogPacket.J3x)) || (Math.Abs(jogPacket.J3z) > Math.Abs(jogPacket.J3x)))
							{
								jogCommand = 0;
								// This break leaves the switch with jogCommand at 0 and skips the
								// assignment below.
								break;
							}
						}

						jogCommand = jogPacket.J3x;
					}
					break;
				case 9:
					if (!jogPacket.J3_DM)
					{
						if (Convert.ToBoolean(myApp.settings.J3Exclusive) && (Math.Abs(jogPacket.J3x) >= Math.Abs(jogPacket.J3y)))
							jogCommand = 0;
						else
							jogCommand = jogPacket.J3y;
					}
					break;
				// Same as case 11 for y: y loses to x on a tie and to any strictly larger z.
				case 12:
					if (jogPacket.J3_DM)
					{
						if (Convert.ToBoolean(myApp.settings.J3Exclusive))
						{
							if ((Math.Abs(jogPacket.J3x) >= Math.Abs(jogPacket.J3y)) || (Math.Abs(jogPacket.J3z) > Math.Abs(jogPacket.J3y)))
							{
								jogCommand = 0;
								break;
							}
						}

						jogCommand = jogPacket.J3y;
					}
					break;
				// J3z has no *_DM check, so it is read in both modes; in exclusive mode it passes
				// only when strictly larger than both |J3x| and |J3y|, e.g. x=10, y=5, z=10 gives
				// 0.
				case 10:
					if (Convert.ToBoolean(myApp.settings.J3Exclusive))
					{
						if ((Math.Abs(jogPacket.J3x) >= Math.Abs(jogPacket.J3z)) || (Math.Abs(jogPacket.J3y) >= Math.Abs(jogPacket.J3z)))
						{
							jogCommand = 0;
							break;
						}
					}

					jogCommand = jogPacket.J3z;
					break;
				// J4 axes have no *_DM gating; cases 13 and 14 apply only the exclusive rule.
				case 13:
					if (Convert.ToBoolean(myApp.settings.J4Exclusive) && (Math.Abs(jogPacket.J4y) > Math.Abs(jogPacket.J4x)))
						jogCommand = 0;
					else
						jogCommand = jogPacket.J4x;
					break;
				case 14:
					if (Convert.ToBoolean(myApp.settings.J4Exclusive) && (Math.Abs(jogPacket.J4x) >= Math.Abs(jogPacket.J4y)))
						jogCommand = 0;
					else
						jogCommand = jogPacket.J4y;
					break;
			}

			// Negation happens after axis selection, so inversion only flips a value that was
			// actually chosen.
			if (inversion)
				return -jogCommand;
			
			return jogCommand;
		}

		/// <summary>
		/// Sets a value which indicates if the table is aligning.
		/// </summary>
		public void tableIsAligning(bool inProgress)
		{
			// While true, the normal-mode branch of sendJogMovementsPacket forces both scopy and
			// prep to unpressed and raises the WT103 warning on every send while either is held.
			blockAllXRaysDuringAlignement = inProgress;
		}

		/// <summary>
		/// Forbid use of Prep.
		/// </summary>
		public void forbidPrepPress(bool forbid, String cause)
		{
			// The stored joystick packet is re-sent only on a change, so the prep digit is
			// recomputed at once. The cause is stored after that re-send, so a warning raised
			// during the re-send carries the previously stored cause.
			if (forbidPrep != forbid)
			{
				forbidPrep = forbid;
				sendJogMovementsPacket(myLastJogPacket);
			}

			causePrepForbidden = cause;
		}

		/// <summary>
		/// Forbid use of Graphy.
		/// </summary>
		public void forbidGraphyPress(bool forbid)
		{
			// Re-sending the last joystick packet makes the exposure digit drop to unpressed (or
			// come back) without waiting for new joystick input.
			if (forbidGraphy != forbid)
			{
				forbidGraphy = forbid;
				sendJogMovementsPacket(myLastJogPacket);
			}
		}

		/// <summary>
		/// Sets Touchscreen axes commands.
		/// </summary>
		/// <param name="pos">Specifies Touchscreen command position.</param>
		public void setTouchScreenCommands(TouchScreenTableCommands pos)
		{
			// Set only when the new touchscreen command moves the collimator light axis; it
			// decides whether the automatic light check runs after sending.
			bool isCollimatorLightAxisOnly = false;

			// A null argument re-sends the last stored touchscreen command; a non-null one is
			// copied into myLastTouchControls first.
			if (pos != null)
			{
				if (collimatorLightAxisMoved(pos))
					isCollimatorLightAxisOnly = true;

				myLastTouchControls = new TouchScreenTableCommands(pos);
			}

			if (myLastTouchControls != null)
			{
				JogsStructure jogMovements = new JogsStructure();
				// Indices 3, 9, 10 and 11 are always sent as 0 from the touchscreen; only column,
				// tube, focal, lifter, transversal and longitudinal speeds carry values.
				SetPacket packetWithoutButtons = new SetPacket(55, 1);

				packetWithoutButtons.Add(new Data(4, myLastTouchControls.columnSpeed));
				packetWithoutButtons.Add(new Data(5, myLastTouchControls.tubeSpeed));
				packetWithoutButtons.Add(new Data(6, myLastTouchControls.focalSpeed));
				packetWithoutButtons.Add(new Data(3, 0));
				packetWithoutButtons.Add(new Data(2, myLastTouchControls.lifterSpeed));
				packetWithoutButtons.Add(new Data(9, 0));
				packetWithoutButtons.Add(new Data(10, 0));
				packetWithoutButtons.Add(new Data(1, myLastTouchControls.transversalSpeed));
				packetWithoutButtons.Add(new Data(0, myLastTouchControls.longitudinalSpeed));
				packetWithoutButtons.Add(new Data(11, 0));

				// The bytes without buttons are taken before indices 23 and 24 are added, so this
				// snapshot holds only the motion values.
				jogMovements.jogsWithoutButtons = packetWithoutButtons.getBytes();

				SetPacket packetWithButtons = new SetPacket(55, 1);
				// Parses the five-digit string as base 2 to get 31. The joystick path treats a 0
				// digit as pressed, so in that convention this field reports none of the five
				// buttons pressed.
				int jogCommand = Convert.ToInt32("11111", 2);
				Data currentValue1 = new Data(23, jogCommand);
				// The same Data objects go into both packets: the first then holds motions plus
				// buttons, and the second holds only the button fields 23 and 24.
				packetWithoutButtons.Add(currentValue1);
				packetWithButtons.Add(currentValue1);

				Data currentValue2 = new Data(24, 0);
				packetWithoutButtons.Add(currentValue2);
				packetWithButtons.Add(currentValue2);

				jogMovements.jogsWithButtons = packetWithoutButtons.getBytes();
				jogMovements.onlyButtons = packetWithButtons.getBytes();

				jogMovements.isReleased = TableTools.areJoysticksReleased(jogMovements.jogsWithButtons);

                if (packetWithoutButtons.Count != 0)
                {
                    // This path sends even when the socket already holds a released state, unlike
                    // sendJogMovementsPacket, which skips repeated released packets.
                    mySocketConnection.changeJogValues(jogMovements);

                    if (isCollimatorLightAxisOnly)
                        checkAutoCollimatorLight();
                }
			}
		}

		/// <summary>
		/// Sets compression down pressed state.
		/// </summary>
		/// <param name="pressed">Specifies pressed state.</param>
		public void compressionDownPressed(bool pressed)
		{
			// Only a change re-sends, and the UI flag is ORed with the hardware compressor button
			// when the column-down digit is built.
			if (compressionDownUIPressed != pressed)
			{
				compressionDownUIPressed = pressed;
				sendJogMovementsPacket(myLastJogPacket);
			}
		}

		/// <summary>
		/// Sets compression up pressed state.
		/// </summary>
		/// <param name="pressed">Specifies pressed state.</param>
		public void compressionUpPressed(bool pressed)
		{
			// Same as compressionDownPressed, for the column-up digit of the button field.
			if (compressionUpUIPressed != pressed)
			{
				compressionUpUIPressed = pressed;
				sendJogMovementsPacket(myLastJogPacket);
			}
		}

		/// <summary>
		/// Sends table joysticks and buttons informations.
		/// </summary>
		/// <param name="positions">Specifies commands positions.</param>
		public void sendJogMovementsPacket(CommandsPosition positions)
		{
			// Builds the JogsStructure from myLastJogPacket in one of three modes: muted (all jog
			// values zero), calibration (one axis driven by J2x), or normal (mapped axes plus
			// button fields). A null argument re-sends the stored packet with the current flags.
			JogsStructure jogMovements = new JogsStructure();
			bool isCollimatorLightAxisOnly = false;

            if (positions != null)
            {
                if (collimatorLightAxisMoved(positions))
                    isCollimatorLightAxisOnly = true;

                // Only a non-null packet replaces the stored one; the current iris value is
                // recorded with it.
                myLastJogPacket = positions;
                myLastIrisValue = irisValue;
            }

			// Nothing is sent until at least one joystick packet has been stored.
			if (myLastJogPacket != null)
			{
				SetPacket packet = new SetPacket(55, 1);


				// Muted mode writes 0 to every index from getJogMovementsSet and adds no button
				// fields, so onlyButtons is left unset here.
				if (muteJogPackets)
				{
					foreach (int currentKey in getJogMovementsSet())
					{
						ushort currentIndex = (ushort)currentKey;
						packet.Add(new Data(currentIndex, 0));
					}
					
					jogMovements.jogsWithButtons = packet.getBytes();
					jogMovements.jogsWithoutButtons = packet.getBytes();
                    jogMovements.isReleased = TableTools.areJoysticksReleased(jogMovements.jogsWithButtons);
				}
				else if (inCalibrationMode)
				{
					int currentJStickUp = TableTools.ToInt(false);
					int currentJStickDown = TableTools.ToInt(false);

					foreach (int currentKey in getJogMovementsSet())
					{
						ushort currentIndex = (ushort)currentKey;

						if (currentIndex != calibratedAxis)
						{
							packet.Add(new Data(currentIndex, 0));
						}
						else
						{
							packet.Add(new Data(calibratedAxis, myLastJogPacket.J2x));
						}

						if (currentIndex == 8 && myLastJogPacket.J2x > 0)
						{
							currentJStickUp = TableTools.ToInt(true);
						}
						else if (currentIndex == 8 && myLastJogPacket.J2x < 0)
						{
							currentJStickDown = TableTools.ToInt(true);
						}
					}

					// The final up/down digits depend only on whether the calibrated axis is 8 and
					// on the sign of J2x. Any other axis resets both, which overrides what the
					// loop set; for axis 8 with J2x=+30 only the up digit is set to ToInt(true).
					if (8 != calibratedAxis)
					{
						currentJStickUp = TableTools.ToInt(false);
						currentJStickDown = TableTools.ToInt(false);
					}

					else
					{
						if (myLastJogPacket.J2x > 0)
						{
							currentJStickUp = TableTools.ToInt(true);
						}
						else if (myLastJogPacket.J2x < 0)
						{
							currentJStickDown = TableTools.ToInt(true);
						}
					}

					// Builds up, down and then "111" for the three remaining digits; each part
					// must be a single 0 or 1 for the base-2 parse to succeed.
					string binaryAsString = currentJStickUp.ToString() + currentJStickDown.ToString() + "111";
					int currentValue = Convert.ToInt32(binaryAsString, 2);
					Data currentData = new Data(23, currentValue);
					packet.Add(currentData);

					jogMovements.jogsWithButtons = packet.getBytes();
					jogMovements.jogsWithoutButtons = packet.getBytes();
                    jogMovements.isReleased = TableTools.areJoysticksReleased(jogMovements.jogsWithButtons);
				}
				else
				{
					bool hasToSendCenterAlignmentsPacket = false;

					// Handle the collimator light independently, since it always has to work.
					if (myLastJogPacket.J4_DM && !isCollimatorLightPressed)
					{
						collimatorLightPressed();
						isCollimatorLightPressed = true;
					}
					else if (!myLastJogPacket.J4_DM && isCollimatorLightPressed)
						isCollimatorLightPressed = false;

					// A press or a release of any of the three center buttons sets this flag, and
					// all such changes lead to a single sendCenterAlignmentsPacket call below.
					if (myLastJogPacket.centerPanelPressed && !isCenterPanelPressed)
					{
						isCenterPanelPressed = true;
						hasToSendCenterAlignmentsPacket = true;
					}
					else if (!myLastJogPacket.centerPanelPressed && isCenterPanelPressed)
					{
						isCenterPanelPressed = false;
						hasToSendCenterAlignmentsPacket = true;
					}

					if (myLastJogPacket.centerTiltingPressed && !isCenterTiltingPressed)
					{
						isCenterTiltingPressed = true;
						hasToSendCenterAlignmentsPacket = true;
					}
					else if (!myLastJogPacket.centerTiltingPressed && isCenterTiltingPressed)
					{
						isCenterTiltingPressed = false;
						hasToSendCenterAlignmentsPacket = true;
					}

					if (myLastJogPacket.centerTubePressed && !isCenterTubePressed)
					{
						isCenterTubePressed = true;
						hasToSendCenterAlignmentsPacket = true;
					}
					else if (!myLastJogPacket.centerTubePressed && isCenterTubePressed)
					{
						isCenterTubePressed = false;
						hasToSendCenterAlignmentsPacket = true;
					}

					if (hasToSendCenterAlignmentsPacket)
					{
						sendCenterAlignmentsPacket();
					}

					// onMovePressed and onMoveReleased run only on transitions, compared with the
					// stored isMovePressed.
					if (myLastJogPacket.movePressed && !isMovePressed)
					{
						onMovePressed();
						isMovePressed = true;
						
					}
					else if (!myLastJogPacket.movePressed && isMovePressed)
					{
						onMoveReleased();
						isMovePressed = false;
                        
					}

					// RAD, Micro and LIH events are raised only when the state changes, each
					// carrying the new state.
					if (myLastJogPacket.radPressed && !isRadPressed)
					{
						isRadPressed = true;
                        if (RADPressed != null)
                            RADPressed(this, new BoolEventArgs(isRadPressed));
					}
					else if (!myLastJogPacket.radPressed && isRadPressed)
					{
						isRadPressed = false;
                        if (RADPressed != null)
                            RADPressed(this, new BoolEventArgs(isRadPressed));
					}
					if (myLastJogPacket.microPressed && !isMicroPressed)
					{
						isMicroPressed = true;
                        if (MicroPressed != null)
                            MicroPressed(this, new BoolEventArgs(isMicroPressed));
					}
					else if (!myLastJogPacket.microPressed && isMicroPressed)
					{
						isMicroPressed = false;
                        if (MicroPressed != null)
                            MicroPressed(this, new BoolEventArgs(isMicroPressed));
					}
					if (myLastJogPacket.LIHPressed && !isLIHPressed)
					{
						isLIHPressed = true;
                        if (LIHPressed != null)
                            LIHPressed(this, new BoolEventArgs(isLIHPressed));
					}
					else if (!myLastJogPacket.LIHPressed && isLIHPressed)
					{
						isLIHPressed = false;
                        if (LIHPressed != null)
                            LIHPressed(this, new BoolEventArgs(isLIHPressed));
					}

					// Specific code for each joystick axes cases 
					int columnCommand = getCorrectJogValue(myLastJogPacket, myApp.settings.ColumnControlAxis, myApp.settings.ColumnInversion, forbiddenAxis.Contains((ushort)4));
					int tubeCommand = getCorrectJogValue(myLastJogPacket, myApp.settings.TubeControlAxis, myApp.settings.TubeInversion, forbiddenAxis.Contains((ushort)5));
					int focalCommand = getCorrectJogValue(myLastJogPacket, myApp.settings.FocalControlAxis, myApp.settings.FocalInversion, forbiddenAxis.Contains((ushort)6));
					int tiltingCommand = getCorrectJogValue(myLastJogPacket, myApp.settings.TiltingControlAxis, myApp.settings.TiltingInversion, forbiddenAxis.Contains((ushort)3));
					int lifterCommand = getCorrectJogValue(myLastJogPacket, myApp.settings.LifterControlAxis, myApp.settings.LifterInversion, forbiddenAxis.Contains((ushort)2));
					int crossCommand = getCorrectJogValue(myLastJogPacket, myApp.settings.CrossControlAxis, myApp.settings.CrossInversion, forbiddenAxis.Contains((ushort)9));
					int longitudinalCommand = getCorrectJogValue(myLastJogPacket, myApp.settings.LongControlAxis, myApp.settings.LongInversion, forbiddenAxis.Contains((ushort)10));
					int transversalCommand = getCorrectJogValue(myLastJogPacket, myApp.settings.TransversalControlAxis, myApp.settings.TransversalInversion, forbiddenAxis.Contains((ushort)1));
					// The dead-man command is written to index 0 and index 11 carries the iris
					// value, not a joystick value.
					int deadmanCommand = getCorrectJogValue(myLastJogPacket, myApp.settings.LongitudinalControlAxis, myApp.settings.InvertLongitudinal, forbiddenAxis.Contains((ushort)0));

					packet.Add(new Data(4, columnCommand));
					packet.Add(new Data(5, tubeCommand));
					packet.Add(new Data(6, focalCommand));
					packet.Add(new Data(3, tiltingCommand));
					packet.Add(new Data(2, lifterCommand));
					packet.Add(new Data(9, crossCommand));
					packet.Add(new Data(10, longitudinalCommand));
					packet.Add(new Data(1, transversalCommand));
					packet.Add(new Data(0, deadmanCommand));
					packet.Add(new Data(11, irisValue));

					// Snapshot taken before the button fields 23 and 24 are added, so
					// jogsWithoutButtons holds motions and iris only.
					jogMovements.jogsWithoutButtons = packet.getBytes();

					SetPacket packetWithButtons = new SetPacket(55, 1);

					// Buttons which have to be sent with no lost of packet
					int currentScopyPressed = TableTools.ToInt(myLastJogPacket.scopyPressed);

					// Alignment blocking takes priority over blockScopy. The warning is raised
					// only while scopy is held, and it repeats on every send during that time.
					if (blockAllXRaysDuringAlignement)
					{
                        if (currentScopyPressed == 0)
                        {
                            if (TableWarning != null)
                                TableWarning(this, new StringEventArgs("WT103: " + myApp.myLanguageSettings.traductions.forbiddenXRaysDuringAlignment));
                        }

						currentScopyPressed = TableTools.ToInt(false);
					}
					else if (blockScopy)
					{
						if (currentScopyPressed == 0)
						{
							if (TableWarning != null)
								TableWarning(this, new StringEventArgs(causeScopyForbidden));
						}

						currentScopyPressed = TableTools.ToInt(false);
					}

					// The ScopyPressed event follows the value actually sent, after blocking, and
					// not the raw button.
					if (currentScopyPressed == 0 && !isScopyPressed)
					{
						isScopyPressed = true;
                        if (ScopyPressed != null)
                            ScopyPressed(this, new BoolEventArgs(isScopyPressed));
					}
					else if (currentScopyPressed != 0 && isScopyPressed)
					{
						isScopyPressed = false;
                        if (ScopyPressed != null)
                            ScopyPressed(this, new BoolEventArgs(isScopyPressed));
					}
										
					// With && binding tighter than ||, WT87 is raised when both rad and prep were
					// pressed on the previous send and either one is released now.
					if (prepAndRadMustBePressed)
					{
                        if (!myLastJogPacket.radPressed && radLastPressed && prepLastPressed || !myLastJogPacket.prepPressed && radLastPressed && prepLastPressed)
						{
							if (TableWarning != null)
								TableWarning(this, new StringEventArgs("WT87: " + myApp.myLanguageSettings.traductions.tableWarning87));
						}
					}

					// Exposure has no edge event here; it is forced to unpressed while a release
					// is simulated, graphy is forbidden or the workstation disallows exposures.
					int currentExposurePressed = TableTools.ToInt(myLastJogPacket.radPressed);

					if (hasToSimulateRelease || forbidGraphy || !wsAllowsExposures)
					{
						currentExposurePressed = TableTools.ToInt(false);
					}
					
					int currentPrepPressed = TableTools.ToInt(myLastJogPacket.prepPressed);

					// Prep blocking has a fixed priority: alignment first, then forbidPrep, then
					// the workstation flag, which forces unpressed without any warning.
					if (blockAllXRaysDuringAlignement)
					{
                        if (currentPrepPressed == 0)
                        {
                            if (TableWarning != null)
                                TableWarning(this, new StringEventArgs("WT103: " + myApp.myLanguageSettings.traductions.forbiddenXRaysDuringAlignment));
                        }

						currentPrepPressed = TableTools.ToInt(false);
					}

					else if (forbidPrep)
					{
						// The forbidden-prep warning fires only on the press edge, since
						// prepLastPressed still holds the previous raw state, and is suppressed
						// when prep is configured to trigger move.
						if (currentPrepPressed == 0 && !prepLastPressed && !moveWhenPrepPressed)
						{
							if (TableWarning != null)
								TableWarning(this, new StringEventArgs(myApp.myLanguageSettings.traductions.tableWarning5 + causePrepForbidden));
						}

						currentPrepPressed = TableTools.ToInt(false);
					}
					
					else if (!wsAllowsExposures)
					{
						currentPrepPressed = TableTools.ToInt(false);
					}
					
					if (currentPrepPressed == 0 && !isPrepPressed)
					{
						isPrepPressed = true;
                        if (PrepPressed != null)
                            PrepPressed(this, new BoolEventArgs(isPrepPressed));
					}
					else if (currentPrepPressed != 0 && isPrepPressed)
					{
						isPrepPressed = false;
                        if (PrepPressed != null)
                            PrepPressed(this, new BoolEventArgs(isPrepPressed));
					}

					// Memorize previous buttons values to observe transitions.
					prepLastPressed = myLastJogPacket.prepPressed;
					radLastPressed = myLastJogPacket.radPressed;

					int columnCurrentDown = TableTools.ToInt(false);
					
					if (compressionDownUIPressed || myLastJogPacket.compressorDownPressed)
					{
						columnCurrentDown = TableTools.ToInt(true);
					}

					int columnCurrentUp = TableTools.ToInt(false);
					
					if (compressionUpUIPressed || myLastJogPacket.compressorUpPressed)
					{
						columnCurrentUp = TableTools.ToInt(true);
					}
					
					// Digit order, most significant first, is column down, column up, scopy,
					// exposure, prep. Digits 1, 0, 1, 1, 1 give binary 10111 = 23.
					string binaryAsString = columnCurrentDown.ToString() + columnCurrentUp.ToString() + currentScopyPressed.ToString() + currentExposurePressed.ToString() + currentPrepPressed.ToString();
					int value = Convert.ToInt32(binaryAsString, 2);
					Data currentData = new Data(23, value);
					packet.Add(currentData);
					packetWithButtons.Add(currentData);

					// The simulator receives the sent states as booleans, with true meaning
					// pressed.
					JoysticksSimulator2.Instance.prepSent(currentPrepPressed == 0);
					JoysticksSimulator2.Instance.exposureSent(currentExposurePressed == 0);
					JoysticksSimulator2.Instance.scopySent(currentScopyPressed == 0);

					// Unlike the button field, the move field uses 1 for pressed. The checks run
					// in order, so a simulated release, applied last, overrides the real button, a
					// simulated press and prep-triggered move.
					int moveTableCurrent = 0;

					if (myLastJogPacket.movePressed)
					{
						moveTableCurrent = 1;
					}
					else
					{
						moveTableCurrent = 0;
					}

					if (moveSimulated)
					{
						moveTableCurrent = 1;
					}

					// When prep is pressed and moveWhenPrepPressed is set, the table move is also
					// reported as pressed.
					if (TableTools.ToInt(myLastJogPacket.prepPressed) == 0 && moveWhenPrepPressed)
					{
						moveTableCurrent = 1;
					}

					if (moveReleasedSimulated)
					{
						moveTableCurrent = 0;
					}

					lastMovePressedStatusSent = moveTableCurrent == 1;

					Data moveButton = new Data(24, moveTableCurrent);
					packet.Add(moveButton);
					packetWithButtons.Add(moveButton);

					jogMovements.jogsWithButtons = packet.getBytes();
					jogMovements.onlyButtons = packetWithButtons.getBytes();
					jogMovements.isReleased = TableTools.areJoysticksReleased(jogMovements.jogsWithButtons);

					int? collimationX = null;
					int? collimationY = null;

					// Only one collimation preset applies, with max taking priority over med and
					// med over min.
					if (myLastJogPacket.colMaxPressed)
					{
						collimationX = Convert.ToUInt16(myApp.settings.CollimatMaxX);
						collimationY = Convert.ToUInt16(myApp.settings.CollimatMaxY);
					}
					else if (myLastJogPacket.colMedPressed)
					{
						collimationX = Convert.ToUInt16(myApp.settings.CollimatMedX);
						collimationY = Convert.ToUInt16(myApp.settings.CollimatMedY);
					}
					else if (myLastJogPacket.colMinPressed)
					{
						collimationX = Convert.ToUInt16(myApp.settings.CollimatMinX);
						collimationY = Convert.ToUInt16(myApp.settings.CollimatMinY);
					}

					if (collimationX.HasValue && collimationY.HasValue)
					{
						HashSet<AxisPositions> collimatorPositions = new HashSet<AxisPositions>();
						// Collimator X and Y are sent as axes 9 and 10 in millimetres, and only
						// once the hardware connection has been initiated.
						AxisPositions collimatorX = new AxisPositions(Convert.ToInt16(collimationX), Units.Instance.mm, 9);
						collimatorPositions.Add(collimatorX);
						AxisPositions collimatorY = new AxisPositions(Convert.ToInt16(collimationY), Units.Instance.mm, 10);
						collimatorPositions.Add(collimatorY);

						if (myInterface.isHardwareConnectionInitiated())
						{
							setCollimatorPosition(collimatorPositions.ToArray());
						}
					}
				}

                if (packet.Count != 0)
                {
                    // A released packet is skipped when the socket already holds a released state,
                    // so idle joysticks do not produce repeated identical sends.
                    if (!mySocketConnection.areJoysticksReleased() || !jogMovements.isReleased)
                    {
                        mySocketConnection.changeJogValues(jogMovements);
                    }

                    // The automatic light check runs only when the new packet moved the collimator
                    // light axis; a null argument leaves this false.
                    if (isCollimatorLightAxisOnly)
                        checkAutoCollimatorLight();
                }
			}
		}

		void collimatorLightPressed()
		{
			// The light permission is single-use: it must be non-null and true, it is cleared
			// before lighting, and the next light status is ignored until it changes. Something
			// else has to set canLightCollimator back to true.
			if (canLightCollimator.HasValue && Convert.ToBoolean(canLightCollimator))
			{
				canLightCollimator = false;
				ignoreNextLightStatusUntilChanged = true;
				lightCollimator();
			}
		}

		public void checkAutoCollimatorLight()
		{
			try
			{
				// Lights the collimator only in light mode 2, with an interface present and no
				// suspension in use. Failures, including a lightMode that cannot be converted, are
				// logged at level 1 and not rethrown.
				if (Convert.ToUInt16(myApp.settings.lightMode) == 2 && myInterface != null && !myInterface.suspensionUsed)
					collimatorLightPressed();
			}
			catch (Exception ex)
			{
				myLogs.addLogEntry("Unable to light automatically collimator! - " + PlatinumTools.getEntireExceptionMessage(ex), 1);
			}

		}

		/// <summary>
		/// Sets image horizontal and vertical inversions.
		/// </summary>
		/// <param name="horizontalInversion"></param>
		/// <param name="verticalInversion"></param>
		public void setImageFlip(bool horizontalInversion, bool verticalInversion)
		{
			// The flip packet has a single field at address 0, with both inversions combined by
			// getImageFlips; the request methods below also include 128 in every allowed-answer
			// set.
			SetPacket packet = new SetPacket(11, 3);
			ushort address = 0;
			int value = PlatinumTools.getImageFlips(horizontalInversion, verticalInversion);
			packet.Add(new Data(address, value));

			byte[] bytes = packet.getBytes();

            sendPacket(bytes, 128);
		}

		/// <summary>
		/// Specifies if the workstation allow exposures.
		/// </summary>
		/// <param name="allowed">Specifies if the workstation allow exposures.</param>
		public void WSAllowsExposures(bool allowed)
		{
			// Only a change triggers a re-send, which updates the prep and exposure digits of the
			// button field.
			if (wsAllowsExposures != allowed)
			{
				wsAllowsExposures = allowed;
				sendJogMovementsPacket(myLastJogPacket);
			}
		}

		/// <summary>
		/// Sets collimator in automatic mode.
		/// </summary>
		/// <param name="automatic">Specifies if the collimator has to be in automatic mode.</param>
		public void setCollimatorAutomaticMode(bool automatic)
		{
			SetPacket packet = new SetPacket(21, 3);

			// The field value is inverted from the flag: automatic sends 0, manual sends 1.
			int robotMode = 1;
			if (automatic)
				robotMode = 0;

			packet.Add(new Data(35, robotMode));

			// In light mode 2, field 40=1 is added to the same packet and the single-use light
			// permission is consumed, just as collimatorLightPressed does.
			if (Convert.ToUInt16(myApp.settings.lightMode) == 2 && canLightCollimator.HasValue && Convert.ToBoolean(canLightCollimator))
			{
				canLightCollimator = false;
				ignoreNextLightStatusUntilChanged = true;
				packet.Add(new Data(40, 1));
			}

			sendPacket(packet.getBytes(), 128);
		}

		/// <summary>
		/// Sets collimator filter.
		/// </summary>
		/// <param name="filter">Specifies wanted filter.</param>
		public void setCollimatorFilter(int filter)
		{
			// A single field 30 carries the filter value unchanged; it is not range-checked here.
			SetPacket packet = new SetPacket(21, 3);
			packet.Add(new Data(30, filter));
			sendPacket(packet.getBytes(), 128);
		}

        /// <summary>
        /// Gets released axis packet.
        /// </summary>
        /// <returns>Packet to send.</returns>
        public static Byte[] getAxisReleasedPacket()
        {
            // Uses type 56 rather than the jog type 55 and zeroes indices 3, 2, 1, 10 and 11; it
            // is static and reads no instance state.
            SetPacket packet = new SetPacket(56, 1);
            ushort index = 3;
            int value = 0;
            packet.Add(new Data(index, value));
            index = 2;
            value = 0;
            packet.Add(new Data(index, value));
            index = 1;
            value = 0;
            packet.Add(new Data(index, value));
            index = 10;
            value = 0;
            packet.Add(new Data(index, value));
            index = 11;
            value = 0;
            packet.Add(new Data(index, value));

            return packet.getBytes();
        }

		/// <summary>
		/// Sets platinum status.
		/// </summary>
		/// <param name="iMoVerStatus">Specifies the monitoring state of within the workflow.</param>
		/// <param name="imagerType">Specifies Imager type.</param>
		public void SetPlatinumStatus(ushort iMoVerStatus, int? imagerType)
		{
			SetPacket packet = new SetPacket(54, 1);
			// Field 0 always carries the status. The imager type goes into field 1 only when
			// MachineType is 2.
			packet.Add(new Data(0, iMoVerStatus));

			if (imagerType != null)
			{
				if (Convert.ToUInt16(myApp.settings.MachineType) == 2)
				{
					int imagerTypeInt = Convert.ToInt32(imagerType);
					packet.Add(new Data(1, imagerTypeInt));
				}
				else
				{
					// For other machine types the imager type is not sent; it is passed to the
					// interface as a simulated status change instead.
					int currentValueInt = Convert.ToInt32(imagerType);
					myInterface.imagerStatusChangedSimulated(currentValueInt);
				}
			}

			sendPacket(packet.getBytes(), 128);
		}

		/// <summary>
		/// Ask for mover status.
		/// </summary>
		public void AskForMoverStatus()
		{
			// Each get request asks for field 0 and accepts either 128 or its own type (53) as the
			// answer.
			GetPacket packet = new GetPacket(53);
			packet.Add((ushort)0);
			HashSet<int> allowedAnswers = new HashSet<int>();
			allowedAnswers.Add(128);
			allowedAnswers.Add(53);
			sendPacket(packet.getBytes(), allowedAnswers);
		}

		/// <summary>
		/// Ask for table positions.
		/// </summary>
		public void askForTablePositions()
		{
			HashSet<int> allowedAnswers = new HashSet<int>();
			allowedAnswers.Add(128);
			allowedAnswers.Add(3);
			// The positions request packet comes from getAxisPositionsPacket, and answer type 3 or
			// 128 is accepted.
			sendPacket(getAxisPositionsPacket(), allowedAnswers);
		}

		/// <summary>
		/// Ask for IRM image state (zoom and flips).
		/// </summary>
		public void askForIRMImageState()
		{
			GetPacket packet = new GetPacket(10);
			packet.Add((ushort)0);
			HashSet<int> allowedAnswers = new HashSet<int>();
			allowedAnswers.Add(128);
			allowedAnswers.Add(10);
			sendPacket(packet.getBytes(), allowedAnswers);
		}

		/// <summary>
		/// Ask for cassette informations.
		/// </summary>
		public void askForCassetteInformation()
		{
			GetPacket packet = new GetPacket(25);
			// The fields are requested in the order 1, 0, 2, 4, 3.
			packet.Add((ushort)1);
			packet.Add((ushort)0);
			packet.Add((ushort)2);
			packet.Add((ushort)4);
			packet.Add((ushort)3);
			HashSet<int> allowedAnswers = new HashSet<int>();
			allowedAnswers.Add(128);
			allowedAnswers.Add(25);
			sendPacket(packet.getBytes(), allowedAnswers);
		}

		/// <summary>
		/// Ask for detector informations.
		/// </summary>
		public void askForDetectorInformation()
		{
			// Requests fields 0, 2 and 1 and accepts answer type 29 or 128.
			GetPacket packet = new GetPacket(29);
			packet.Add((ushort)0);
			packet.Add((ushort)2);
			packet.Add((ushort)1);
			HashSet<int> allowedAnswers = new HashSet<int>();
			allowedAnswers.Add(128);
			allowedAnswers.Add(29);
			sendPacket(packet.getBytes(), allowedAnswers);
		}

		/// <summary>
		/// Table is not available.
		/// </summary>
		void tableIsNotAvailable()
		{
            // Only raises TableWaiting; unlike the overload below, it queues nothing.
            if (TableWaiting != null)
                TableWaiting(this, new EventArgs());
		}

		/// <summary>
		/// Table is not available.
		/// </summary>
		/// <param name="toRecord">Specifies the packet which has to be sent.</param>
		/// <param name="waitedAnswerTypes">Specifies types wait after sending.</param>
		void tableIsNotAvailable(byte[] toRecord, HashSet<int> waitedAnswerTypes)
		{
            // The queue holds at most 8 packets. Beyond that the packet is dropped and logged with
            // a timestamped trace, and TableWaiting is raised either way, outside the lock.
            lock (atomicSendings)
            {
				if (toSendWhenAvailable.Count() < 8)
				{
					toSendWhenAvailable.Enqueue(new MoverPacket(toRecord, waitedAnswerTypes));
				}
				else
				{
					string log = TableTools.toString(toRecord, toRecord.Count());
					myLogs.addLogEntry("PlatinumView is unable to send to the Mover (max queue size reached!). Packet will be ignored : " + log, 1);
					myLogs.writeTrace("IGNORED : sending  | " + DateTime.Now.ToString("HH:mm:ss.fff") + " | " + log);
				}
            }

            if (TableWaiting != null)
                TableWaiting(this, new EventArgs());
		}
		
		/// <summary>
		/// Type 4 converts each field with the set-positions unit and display mappings; every other
		/// type uses the collimator mappings. Each field's H code selects both.
		/// </summary>
		private static HashSet<AxisPositions> translateToAxisPositions(HashSet<Data> data, int type)
		{
			HashSet<AxisPositions> tmpHashSet = new HashSet<AxisPositions>();
			AxisPositions tmpAxis;

			foreach (Data dataElement in data)
			{
				if (type == 4)
				{
					tmpAxis = new AxisPositions(Convert.ToDouble(dataElement.GetField()), fromSetPositionsToProtocolUnit(dataElement.GetHCode()), fromSetPositionsToIHM(dataElement.GetHCode()));
				}
				else
				{
					tmpAxis = new AxisPositions(Convert.ToDouble(dataElement.GetField()), fromSetCollimatorPositionsToProtocolUnit(dataElement.GetHCode()), fromSetCollimatorPositionsToIHM(dataElement.GetHCode()));
				}

				tmpHashSet.Add(tmpAxis);
			}

			return tmpHashSet;
		}

		/// <summary>
		/// Table is available.
		/// </summary>
		private void tableIsAvailable(object sender, EventArgs e)
		{
			// Under the lock it clears the waiting state, stops the ack timer and sends at most
			// one queued packet per availability event. Events are raised after the lock is
			// released.
			try
			{
				bool tableAvailablePlus = false;
				bool isPositionsPacket = false;

				HashSet<AxisPositions> receivedData = new HashSet<AxisPositions>();

				lock (atomicSendings)
				{
					if (myApp.PlatinumViewSocketVerboseMessages)
						Console.WriteLine("PlatinumView - Table is available!");

					waitingForTableAvailability = false;

					if (myAckTimer.Enabled)
						myAckTimer.Stop();

					// Resets the ack timeout counter so a new wait starts from zero.
					nbAckTimerEnded = 0;

                    if (mySocketConnection != null && toSendWhenAvailable.Count() > 0)
					{
                        MoverPacket toSend = toSendWhenAvailable.Dequeue();

						// The ack timer is started before the send, and only when the packet
						// expects an answer type.
						if (toSend.myWaitedAnswerType != null)
						{
							startAckTimer(toSend.myToSendCmd, toSend.myWaitedAnswerType);
						}

						MoverPacketType packetType = new MoverPacketType(toSend.myToSendCmd, true);
						mySocketConnection.sendImmediatly(packetType);

						try
						{
							// The first byte of the sent packet is read as its type; only type 4
							// packets are decoded so that APRSentToTable reports the positions
							// sent.
							String value = toSend.myToSendCmd[0].ToString();
							int type = Convert.ToInt32(value);

							if (type == 4)
							{
								HashSet<Data> tmpHashSet = SocketConnectionAsync.extractMultipleData(toSend.myToSendCmd, 0);
								receivedData = translateToAxisPositions(tmpHashSet, type);
								isPositionsPacket = true;
							}
						}
						catch (Exception ex)
						{
							myLogs.addLogEntry("Unable to generate setPosition axis values event - " + PlatinumTools.getEntireExceptionMessage(ex), 1);
						}
					}
					else
					{
						// With no socket or an empty queue, AnswerReceived is raised in addition
						// to TableAvailable.
						tableAvailablePlus = true;
					}
				}

                // Order of events: TableAvailable always, then APRSentToTable for a position
                // packet, then AnswerReceived when nothing was dequeued.
                if (TableAvailable != null)
                    TableAvailable(this, new EventArgs());

				if (isPositionsPacket)
                    if (APRSentToTable != null)
                        APRSentToTable(this, new ObjectEventArgs<AxisPositions[]>(receivedData.ToArray()));
				
				if (tableAvailablePlus)
					if (AnswerReceived != null)
						AnswerReceived(this, new System.EventArgs());
			}
			catch (Exception exc)
			{
				myLogs.addLogEntry("Unable to process 'tableIsAvailable' event - " + PlatinumTools.getEntireExceptionMessage(exc), 1);
			}
		}

		/// <summary>
		/// Gets byte array to send to specify protocol is alive.
		/// </summary>
		/// <returns>Returns ping packet to install.</returns>
		public static byte[] getPingPacket()
		{
			// Builds a fresh ping packet on each call from a PingPacket with argument 2; no
			// instance state is used.
			PingPacket packet = new PingPacket(2);
			byte[] bytes = packet.getBytes();

			return bytes;
		}
		#endregion
	}
}
