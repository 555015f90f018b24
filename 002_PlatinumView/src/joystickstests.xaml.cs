/*
 * Runs buzzer tests for the joysticks against a simulator and colours each test button by its
 * outcome. A click passes the button's Name to a BackgroundWorker. executeTest then disables the
 * page, sets the simulator's reply for packets whose first two bytes read "SL" or "SB", switches
 * the buzzer, waits ten seconds and asserts on the buzzing state. It then clears the simulator
 * replies and turns the buzzer off. executeTestEnded colours the button, re-enables the page and
 * sends answer 0 to myTestsProcess, which runs the queued commands built from all buttons for "run
 * all". While the page is loaded it also listens to simulator packets to signal setQueryReceived.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Threading;
using System.Threading;

namespace PlatinumView
{
    public partial class JoysticksTests : Page, IDisposable
    {
        public App myApp = (App)App.Current;
        /// <summary>
        /// Runs the queued "run all" commands; it is disposed in Dispose(bool).
        /// </summary>
        private PlatinumProcess myTestsProcess = new PlatinumProcess(true);
        private SolidColorBrush green;
        private SolidColorBrush red;
        private SolidColorBrush white;
        /// <summary>
        /// Wraps code that must run on the UI thread through PlatinumTools.UIThreadExecution.
        /// </summary>
        private delegate void Refresh();

        public JoysticksTests()
        {
            InitializeComponent();
            // The casts throw if these application resources are not SolidColorBrush instances.
            green = (SolidColorBrush)myApp.FindResource("greenColorDynamic");
            red = (SolidColorBrush)myApp.FindResource("redErrors");
            white = new SolidColorBrush(Colors.White);
        }

        /// <summary>
        /// Command executed when Dowork call is requested by BackgroundWorker - Actually executes test.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void executeTest(object sender, DoWorkEventArgs e)
        {
            // This runs on the worker thread, so the page is disabled through the dispatcher at
            // Send priority; executeTestEnded re-enables it.
            PlatinumTools.UIThreadExecution(DispatcherPriority.Send, new Refresh(delegate() { IsEnabled = false; }));
            // The argument is the clicked button's Name, compared below with the test names; a
            // name that matches no branch runs no test and goes straight to the result.
            String buttonNumber = Convert.ToString(e.Argument);

            try
            {
                Boolean result = false;
                Console.WriteLine(buttonNumber + " :");

                if (buttonNumber.Equals("TenErrors"))
                {
                    try
                    {
                        JoysticksSimulator2.Instance.setLazy(false);
                        // Clears replies left by an earlier test so that only the reply set below
                        // is active.
                        JoysticksSimulator2.Instance.resetSubstituteAnswers();

                        // Answers will be : NOK (10 times)
                        JoysticksSimulator2.Instance.addSubstituteAnswer(delegate(LinkedList<byte> packet)
                        {
                            // Two bytes are read as characters, so a packet shorter than two bytes
                            // throws inside the simulator's matching.
                            String uid = Convert.ToChar(packet.ElementAt(0)) + "" + Convert.ToChar(packet.ElementAt(1));
                            return (uid.Equals("SL") || uid.Equals("SB"));
                        }, delegate() { JoysticksSimulator2.Instance.sendText("NOK"); });

                        // The value from switchBuzzer is compared with isBuzzing after ten
                        // seconds, which gives the buzzer command time to be answered before the
                        // check.
                        Boolean initialValue = Joysticks.Instance.switchBuzzer();
                        Thread.Sleep(10000);
                        // A failed assertion throws, so the outer catch reports it as a failed
                        // TestResult.
                        Assert.IsFalse(Joysticks.Instance.isBuzzing == initialValue);
                    }
                    finally
                    {
                        // Runs even when the assertion throws, so the next test starts with no
                        // leftover replies and the buzzer off.
                        JoysticksSimulator2.Instance.resetSubstituteAnswers();
                        Joysticks.Instance.setBuzzer(false);
                    }
                }
                else if (buttonNumber.Equals("OneError"))
                {
                    try
                    {
                        // The reply delegate captures this local, so its value carries over
                        // between replies within this test: the first matching packet gets "NOK"
                        // and every later one gets "OK".
                        Boolean alreadyRetried = false;
                        JoysticksSimulator2.Instance.setLazy(false);
                        JoysticksSimulator2.Instance.resetSubstituteAnswers();

                        // Answers will be : NOK (once), then OK
                        JoysticksSimulator2.Instance.addSubstituteAnswer(delegate(LinkedList<byte> packet)
                        {
                            String uid = Convert.ToChar(packet.ElementAt(0)) + "" + Convert.ToChar(packet.ElementAt(1));
                            return (uid.Equals("SL") || uid.Equals("SB"));
                        }, delegate()
                        {
                            if (!alreadyRetried)
                            {
                                alreadyRetried = true;
                                JoysticksSimulator2.Instance.sendText("NOK"); 
                            }
                            else
                            {
                                JoysticksSimulator2.Instance.sendText("OK");
                            }
                        });

                        Boolean initialValue = Joysticks.Instance.switchBuzzer();
                        Thread.Sleep(10000);
                        // Here the check is the opposite of the ten-errors case: isBuzzing must
                        // equal the value returned by switchBuzzer.
                        Assert.IsTrue(Joysticks.Instance.isBuzzing == initialValue);
                    }
                    finally
                    {
                        JoysticksSimulator2.Instance.resetSubstituteAnswers();
                        Joysticks.Instance.setBuzzer(false);
                    }
                }
                else if (buttonNumber.Equals("NoAnswer"))
                {
                    try
                    {
                        JoysticksSimulator2.Instance.setLazy(false);
                        JoysticksSimulator2.Instance.resetSubstituteAnswers();

                        // No answer will be sent
                        JoysticksSimulator2.Instance.addSubstituteAnswer(delegate(LinkedList<byte> packet)
                        {
                            String uid = Convert.ToChar(packet.ElementAt(0)) + "" + Convert.ToChar(packet.ElementAt(1));
                            return (uid.Equals("SL") || uid.Equals("SB"));
                        }, delegate() { });

                        Boolean initialValue = Joysticks.Instance.switchBuzzer();
                        Thread.Sleep(10000);
                        Assert.IsFalse(Joysticks.Instance.isBuzzing == initialValue);
                    }
                    finally
                    {
                        JoysticksSimulator2.Instance.resetSubstituteAnswers();
                        Joysticks.Instance.setBuzzer(false);
                    }
                }

                TestResult tmp = new TestResult((String)e.Argument, null, result);
                e.Result = tmp;
            }
            catch (Exception ex)
            {
                // Any exception, from an assertion or from the simulator, becomes a failed result
                // that carries the exception for executeTestEnded.
                TestResult tmp = new TestResult((String)e.Argument, ex, false);
                e.Result = tmp;
            }
        }

        /// <summary>
        /// Allows to be executed code (update UI stuff) when the test is ended.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void executeTestEnded(object sender, RunWorkerCompletedEventArgs e)
        {
            // WPF raises RunWorkerCompleted on the UI thread that started the worker, so the
            // button can be looked up and coloured here.
            TestResult tmp = (TestResult)e.Result;
            Button tmpButton = (Button)mainLayout.FindName(tmp.button);

            // An error takes priority and gives red; otherwise an inconclusive result gives white
            // and anything else gives green.
            if (tmp.Error != null)
            {
                Console.WriteLine(PlatinumTools.getEntireExceptionMessage(tmp.Error));
                tmpButton.Background = red;
            }
            else if (tmp.isInconclusive)
            {
                tmpButton.Background = white;
            }
            else
            {
                tmpButton.Background = green;
            }

            IsEnabled = true;
            // Sends answer 0, the only answer each run-all command registers, after single clicks
            // as well as queued runs.
            myTestsProcess.newAnswerReceived(0, true, true);
        }

        /// <summary>
        /// Event fired when a test button is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void testClicked(object sender, RoutedEventArgs e)
        {
            statusLabel.Text = "";

            using (BackgroundWorker tmpRefresh = new BackgroundWorker())
            {
                tmpRefresh.DoWork += executeTest;
                tmpRefresh.RunWorkerCompleted += executeTestEnded;
                // The button's Name is the test identifier matched in executeTest.
                tmpRefresh.RunWorkerAsync(((Button)sender).Name);
            }
        }

        private void pageUnloaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes on unload so the simulator singleton stops calling into this page.
            JoysticksSimulator2.Instance.NewPacketReceivedEvent -= newPacketReceived;
        }

        private void pageLoaded(object sender, RoutedEventArgs e)
        {
            JoysticksSimulator2.Instance.NewPacketReceivedEvent += newPacketReceived;
        }

        /// <summary>
        /// Static, so every instance of the page shares it; it starts unsignaled and is set by
        /// newPacketReceived.
        /// </summary>
        private static ManualResetEvent setQueryReceived = new ManualResetEvent(false);

        private void newPacketReceived(object sender, ObjectEventArgs<LinkedList<byte>> e)
        {
            try
            {
                // Uses the same two-character check as the reply predicates; a packet that is too
                // short throws and is logged by the catch.
                String uid = Convert.ToChar(e.myParam.ElementAt(0)) + "" + Convert.ToChar(e.myParam.ElementAt(1));

                if (uid.Equals("SL") || uid.Equals("SB"))
                {
                    // If the packet is for the set query
                    setQueryReceived.Set();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unexpected : " + PlatinumTools.getEntireExceptionMessage(ex));
            }
        }

        /// <summary>
        /// Executes all the tests of the page one after another.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void runAllClicked(object sender, RoutedEventArgs e)
        {
            Queue<PlatinumProcess.Execute> cmd = new Queue<PlatinumProcess.Execute>();
            // Fills the queue with one command per Button found under mainLayout, in layout order.
            addRecursively(ref cmd, mainLayout.Children);
            // The completion callback ignores whether the run was cancelled.
            myTestsProcess.executeCompositeCommands(cmd, "runAllClicked (GeneTests)", delegate(Boolean cancelled) { });
        }

        /// <summary>
        /// Reads all the buttons in mainLayout recursively
        /// </summary>
        private void addRecursively(ref Queue<PlatinumProcess.Execute> cmd, UIElementCollection children)
        {
            // Only Panel children are searched, so a button nested inside a non-Panel container
            // such as a Border is not queued.
            foreach (UIElement elmt in children)
            {
                if (elmt is Button)
                {
                    // Since C# 5 each foreach iteration has its own elmt, so every queued delegate
                    // starts the test for its own button.
                    cmd.Enqueue(delegate()
                    {
                        // Each command declares 0 as the only expected answer, which
                        // executeTestEnded later sends.
                        myTestsProcess.resetPossibleAnswers();
                        myTestsProcess.addPossibleAnswer(0);

                        using (BackgroundWorker tmpRefresh = new BackgroundWorker())
                        {
                            tmpRefresh.DoWork += executeTest;
                            tmpRefresh.RunWorkerCompleted += executeTestEnded;
                            tmpRefresh.RunWorkerAsync(((Button)elmt).Name);
                        }
                    });
                }
                else if (elmt is Panel)
                {
                    Panel p = (Panel)elmt;
                    addRecursively(ref cmd, p.Children);
                }
            }
        }

        /// <summary>
        /// The finalizer passes false, so myTestsProcess is disposed only through the public
        /// Dispose; any failure is logged at level 1 instead of thrown.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (myTestsProcess != null)
                    {
                        myTestsProcess.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                Logs.Instance.addLogEntry("Unable to dispose (JoysticksTests) - " + PlatinumTools.getEntireExceptionMessage(e), 1);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // After explicit disposal the finalizer has nothing left to do, so finalization is
            // suppressed.
            GC.SuppressFinalize(this);
        }

        ~JoysticksTests()
        {
            Dispose(false);
        }
    }
}
