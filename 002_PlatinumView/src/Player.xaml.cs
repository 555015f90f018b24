/*
 * Player page that builds a playlist of mp3 files from an AudioFiles folder beside the application
 * and plays it through the main window's shared MediaElement. The constructor loads the list into
 * both Selection and the scroll control in the same order, so one index, current, addresses a
 * track in both. Selecting an item, reaching the end of a track, or the play and stop buttons all
 * move current or the playing state and then go through loadTrack and play. Two multi-value
 * converters for XAML bindings follow the page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.IO;
using System.Globalization;



namespace PlatinumView
{
    /// <summary>
    /// Logique d'interaction pour Player.xaml
    /// </summary>
    public partial class Player : Page
    {
        /// <summary>
        /// Shared mixer instance; the two sliders read their starting values from it and write back
        /// to it.
        /// </summary>
        PlatinumVolumeMixer myMixer = PlatinumVolumeMixer.Instance;

        private Window1 myMainWindow;
        private string myAudioDirectory = "";
        /// <summary>
        /// Index of the loaded track, valid for both Selection and myScroll.Collection.
        /// </summary>
        private int current;
        /// <summary>
        /// Tracks whether playback is running so loadTrack knows whether to re-enable the play
        /// button.
        /// </summary>
        private bool isPlaying;

        // La liste de l'ensemble de la sélection.
        ObservableCollection<Track> Selection = new ObservableCollection<Track>();
        private Logs myLogs = Logs.Instance;

        private delegate void Refresh();

        public Player(Window1 mainWindow)
        {
            try
            {
                string p = PlatinumTools.getCurrentDirectory();
                this.myAudioDirectory = p + @"\AudioFiles";

                // The page drives playback through the main window's MediaElement, so it cannot
                // work without it.
                if (mainWindow == null) { throw new Exception("The Player page can't find the main window"); }
                this.myMainWindow = mainWindow;

                InitializeComponent();

                this.microVolume.Value = myMixer.getMicroVolume();
                this.audioVolume.Value = myMixer.getWavVolume();
                // Sliders hold fractions and labels show percentages, e.g. 0.456 is shown as 46.
                this.playerVolumeLabel.Content = Math.Round(this.audioVolume.Value * 100, 0);
                this.microVolumeLabel.Content  = Math.Round(this.microVolume.Value * 100, 0);

                // Handlers pour MediaElement.
                myMainWindow.mediaElement.MediaOpened += new RoutedEventHandler(mediaPlaying);
                // Advancing and replaying happen in mediaEnded, so the playlist keeps running
                // without user input.
                myMainWindow.mediaElement.MediaEnded += new RoutedEventHandler(mediaEnded);

                // Gestion des événements sélection de Vocable.
                myScroll.DataContext = this;
                myScroll.ItemSelected += new PlatinumScroll.ItemSelectedHandler(trackSelected);

                // Initialisation de la liste de titres a jouer.
                loadTracks();

            }
            catch (Exception e)
            {
                // Any failure here, such as a missing AudioFiles folder, is only logged, and the
                // page is still created with whatever was set up before it.
                myLogs.addLogEntry("Player page cannot initialize! - " + PlatinumTools.getEntireExceptionMessage(e), 1);
            }


        }

        public void playFirstSong()
        {
            // Plays whatever track is loaded, which after construction is index 0.
            play();
        }

        private void trackSelected(object sender, ObjectEventArgs<ScrollObject> e)
        {
            try
            {
                ScrollObject so = (ScrollObject)e.myParam;
                Track t = (Track)(so.myObject);

                Logs.Instance.writeUITrace(System.DateTime.Now.ToString("HH:mm:ss.fff") + " | Player | Control | trackSelected(" + t.displayName + ")");     //log

                // Linear search for the chosen track; if several entries match, the last one wins,
                // and if none match, current keeps its previous value.
                for (int i = 0; i < Selection.Count; i++)
                {
                    if (Selection[i].Equals(t))
                    {
                        current = i;
                    }
                }
                // Any cast or lookup failure in this handler is swallowed, so a bad selection does
                // nothing.
                loadTrack(current);
            }
            catch (Exception) { }

        }

        /// <summary>
        /// Liste des titres a jouer.
        /// </summary>
        /// 
        private void loadTracks()
        {
            // Collects the files directly in AudioFiles, then appends the files of each immediate
            // subfolder; deeper folders are not scanned.
            LinkedList<string> fichiersMp3 = new LinkedList<string>(Directory.GetFiles(myAudioDirectory));
            LinkedList<string> rep = new LinkedList<string>(Directory.GetDirectories(myAudioDirectory));
            foreach (string s in rep)
            {
                LinkedList<string> fichiersMp3DuRep = new LinkedList<string>(Directory.GetFiles(s));
                IEnumerable<string> liste = fichiersMp3.Concat(fichiersMp3DuRep);
                fichiersMp3 = new LinkedList<string>(liste);
            }

            ObservableCollection<ScrollObject> myItems = new ObservableCollection<ScrollObject>();
            uint i = 1;
            foreach (string s in fichiersMp3)
            {
                // The extension is the text after the last dot, compared in lower case, so "a.MP3"
                // is kept and "a.wav" is skipped.
                String[] path = s.Split('.');
                String format = path.Last<string>().ToLower();
                if (format.Equals("mp3"))
                {
                        Track t = new Track();
                        t.path = s;
                        // The display name is the part after the last backslash, e.g.
                        // "...\AudioFiles\Rock\a.mp3" gives "a.mp3".
                        String[] paths = s.Split('\\');
                        t.displayName = paths.Last<String>();
                        // Items are numbered from 1 and added in the same order as Selection,
                        // which keeps scroll item k and Selection[k] the same track.
                        ScrollObject so = new ScrollObject(t, i, true);
                        myItems.Add(so);
                        Selection.Add(t);
                        i++;
                }
            }
            myScroll.Collection = myItems;
            // Starts on the first track; if no mp3 was found, loadTrack does nothing.
            current = 0;
            this.loadTrack(current);
        }

        /// <summary>
        /// Au chargement de la page (j'imagine que ça se passe à chaque visite)
        /// </summary>
        private void pageLoaded(object sender, RoutedEventArgs e)
        {
        }

        private void pageUnloaded(object sender, RoutedEventArgs e)
        {
            // Store the current volume in settingsconnexion object.
            SettingsConnexion mySettings = new SettingsConnexion();
            // Saves the MediaElement's volume, not the slider values, when leaving the page.
            mySettings.updatePlayerVolume(myMainWindow.mediaElement.Volume);
        }

                    

        /// <summary>
        /// BOUTON PLAY
        /// </summary>
        private void playButton_Click(object sender, RoutedEventArgs e)
        {
            Logs.Instance.writeUITrace(System.DateTime.Now.ToString("HH:mm:ss.fff") + " | Player | Control | playButton_Click");
            play();
        }

        /// <summary>
        /// LES FONCTIONS PLAY DU MEDIABUTTON
        /// </summary>
        private void play()
        {
            // Starting playback disables play and enables stop; stopButton_Click does the reverse.
            myMainWindow.mediaElement.Play();
            this.isPlaying = true;
            // Boutons.
            stopButton.IsEnabled = true;
            stopButton.SetResourceReference(Button.BackgroundProperty, "glassButtonActiveColor");
            playButton.IsEnabled = false;
            playButton.SetResourceReference(Button.BackgroundProperty, "grayColorDynamic");
        }

        // Pour l'instant, pas besoin.
        private void mediaPlaying(object sender, RoutedEventArgs e)
        {
        }

        // Quand la source prends fin.
        private void mediaEnded(object sender, RoutedEventArgs e)
        {
            Logs.Instance.writeUITrace(System.DateTime.Now.ToString("HH:mm:ss.fff") + " | Player | View | mediaEnded");

            // Va jouer la prochaine source.
            if (Selection.Count() == current+1)
            {
                current = 0;
            }
            else {
                current++;
            }
            loadTrack(current);
            // Pour l'instant, on rejoue systematiquement.
            play();
        }

        private void loadTrack(int idx)
        {
            // An empty list leaves the source and the buttons untouched.
            if (myScroll.Collection.Count() > 0)
            {
                // Charge le titre a jouer.
                myMainWindow.mediaElement.Source = new Uri(Selection.ElementAt(idx).path, UriKind.RelativeOrAbsolute);
                // Le met en évidence.
                myScroll.selectItem(myScroll.Collection.ElementAt(idx));

                // While playing, the play button stays disabled; otherwise it is re-enabled so the
                // newly loaded track can be started.
                if (!this.isPlaying)
                {
                    playButton.IsEnabled = true;
                    Logs.Instance.writeUITrace(System.DateTime.Now.ToString("HH:mm:ss.fff") + " | Player | View | playButton.IsEnabled = true (loadTrack)");
                    playButton.SetResourceReference(Button.BackgroundProperty, "glassButtonActiveColor");
                }
            }
        }

        /// <summary>
        /// BOUTON STOP
        /// </summary>
        private void stopButton_Click(object sender, RoutedEventArgs e)
        {
            Logs.Instance.writeUITrace(System.DateTime.Now.ToString("HH:mm:ss.fff") + " | Player | Control | stopButton_Click");    //log

            // Pauses rather than stops, so the next play resumes from the same position.
            myMainWindow.mediaElement.Pause();
            this.isPlaying = false;
            playButton.IsEnabled = true;
            playButton.SetResourceReference(Button.BackgroundProperty, "glassButtonActiveColor");
            stopButton.IsEnabled = false;
            stopButton.SetResourceReference(Button.BackgroundProperty, "grayColorDynamic");
        }

        private void audioVolumeChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double val = e.NewValue;
            Logs.Instance.writeUITrace(System.DateTime.Now.ToString("HH:mm:ss.fff") + " | Player | Control | audioVolumeChanged("+val+")");

            this.playerVolumeLabel.Content = Math.Round(val * 100, 0);
            float v = (float)val;
            // The slider value is passed to the mixer unchanged apart from the cast to float.
            myMixer.setWavVolume(v);
        }

        private void microVolumeChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double val = e.NewValue;
            Logs.Instance.writeUITrace(System.DateTime.Now.ToString("HH:mm:ss.fff") + " | Player | Control | microVolumeChanged("+val+")");

            this.microVolumeLabel.Content = Math.Round(val * 100, 0);
            float v = (float)val;
            myMixer.setMicroVolume(v);
        }

        private void backButton_Click(object sender, RoutedEventArgs e)
        {
            // Returns to the main frame; playback is neither paused nor stopped here.
            myMainWindow.ShowMainFrame();
        }
    }

    /// <summary>
    /// Returns true only when tabs are active, autonomous mode is on, the distraction-free mode is
    /// off, and the id of values[0] is in the active set of values[2]. Flags in values[1],
    /// values[3] and values[4] are read through ToString and bool.Parse, so they must print as
    /// "True" or "False". Any bad cast, bad flag or too-short array is written to the console and
    /// gives false.
    /// </summary>
    public class ABSModeToActiveConverter : IMultiValueConverter
    {
        // Je choisi l'etat de l'icone common en fonction du value[0].
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool output = false;
            try
            {
                StringResource val = (StringResource)values[0];
                string id = val.myId;

                bool tabsActive = bool.Parse(values[1].ToString());
                HashSet<string> actives = (HashSet<string>)values[2];
                bool isAutonomous = bool.Parse(values[3].ToString());

                bool indistractedMode = bool.Parse(values[4].ToString());

                if (tabsActive)
                {
                    if (isAutonomous && !indistractedMode)
                    {
                        foreach (string i in actives)
                        {
                            if (i.Equals(id))
                                output = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ABSModeToActiveConverter : " + PlatinumTools.getEntireExceptionMessage(e));
            }
            return output;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Picks values[1] when values[0] parses as true, else values[2], and converts that string with
    /// BrushConverter or ColorConverter depending on whether the binding wants a Brush or a Color,
    /// e.g. "#FF00FF00". Any other target type gives null, and any parse or conversion failure is
    /// written to the console and also gives null.
    /// </summary>
    public class ActiveToBackgroundConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                bool val = bool.Parse(values[0].ToString());
                string active = values[1].ToString();
                string inactive = values[2].ToString();

                if (targetType == typeof(Brush))
                {
                    BrushConverter bc = new BrushConverter();
                    Brush a = (Brush)bc.ConvertFrom(active);
                    Brush i = (Brush)bc.ConvertFrom(inactive);
                    return ((val) ? a : i);
                }
                if (targetType == typeof(Color))
                {
                    ColorConverter cc = new ColorConverter();
                    Color a = (Color)cc.ConvertFrom(active);
                    Color i = (Color)cc.ConvertFrom(inactive);
                    return ((val) ? a : i);
                }
                return null;
            }
            catch (Exception e)
            {
                Console.WriteLine("ActiveToBackgroundConverter : " + PlatinumTools.getEntireExceptionMessage(e));
                return null;
            }
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
