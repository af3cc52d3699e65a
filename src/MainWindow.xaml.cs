/*
 * Runs the main window of a TV player that lists stations from two XML files in the application
 * data folder and plays the chosen stream in an external player process embedded in the window.
 * The stock list lives in stationTV.xml and the user's own and favorite stations in userTV.xml;
 * searches read both files and keep each station's Index beside its list row. Selecting a row
 * resolves its URL, and the play button starts or stops a PlayerRunner whose output and exit
 * events update the status label. Language files supply all captions and status texts, and the
 * registry keeps the language and auto-install choice between runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.XPath;
using Microsoft.Win32;

namespace TVPlayer
{
    public partial class MainWindow : Window
    {

        #region [MPlayer - Parameters]
        static string default_path = @"util\MPlayer.exe";
        /// <summary>
        /// The argument string ends with "-wid ", the option that takes the id of the window to
        /// draw into; the handle of tvdisplay is passed to PlayInfo beside it. -slave lets
        /// SendCommand drive the running player.
        /// </summary>
        static string default_args_play = @"-nofs -noquiet -identify -slave -nomouseinput -sub-fuzziness 1 -vo direct3d, -ao dsound  -wid ";
        #endregion

        #region Parameters
        /// <summary>
        /// Replaced by a new instance when the player reports "exiting...", so its event handlers
        /// are attached on each start rather than once.
        /// </summary>
        private PlayerRunner _playRunner = new PlayerRunner();
        private string outputLogo = string.Empty;
        /// <summary>
        /// URL of the selected station; GetStationInfo sets it and GetPlayInfo reads it at launch
        /// time.
        /// </summary>
        private string _fileurl = string.Empty;      
        private int selectedIndex = -1;
        /// <summary>
        /// Lowest Index found among user stations, or 0 if none is negative; new user stations take
        /// the next value below it, so their indexes run -1, -2 and so on.
        /// </summary>
        private int _index = 0;
        private List<string> _categoryList = new List<string>();
        /// <summary>
        /// Parallel to listViewStations.Items: entry i holds the Index of row i, so both are always
        /// cleared and appended together.
        /// </summary>
        private List<string> _indexView = new List<string>();
        private List<string> _indexModify = new List<string>();
        /// <summary>
        /// Status texts from the language file: [0] is a prefix shown before the station name while
        /// playing, [1] is shown while starting, and [2] when stopped.
        /// </summary>
        private string[] status = new string[3];
        private RegistryTools reg = new RegistryTools();
        private string _errorFill = string.Empty;
        /// <summary>
        /// Set when a new station is picked during playback, so that the completion handler starts
        /// the player again once the old process quits.
        /// </summary>
        private bool _needRestart = false;
        #endregion

        private delegate void myDelegate();

        public MainWindow()
        {
            InitializeComponent();
        }

        #region Form Loaded
        /// <summary>
        /// Order matters: categories must be read before the combo boxes are filled, and
        /// LoadSettings must select a language before LoadLanguage reads
        /// comboBoxLanguage.SelectedValue.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadCategory();
            LoadComboBox();
            LoadListTv();
            LoadIndex();
            LoadSettings();
            LoadLanguage(comboBoxLanguage.SelectedValue.ToString().ToLower());
        }

        /// <summary>
        /// Fills _categoryList with the text of every Name element in category.xml, in file order.
        /// </summary>
        private void LoadCategory()
        {
			XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(reg.GetMyAppData() + "category.xml");
            XmlNodeList nodeList;

            nodeList = xmlDoc.GetElementsByTagName("Name");
            for (int i = 0; i < nodeList.Count; i++)
            {
                _categoryList.Add(nodeList[i].InnerText);
            }
        }

        /// <summary>
        /// Keeps the smallest Index seen in userTV.xml. _index is not reset first, so calling this
        /// again can only lower it; for indexes -1 and -3 it ends at -3.
        /// </summary>
        private void LoadIndex()
        {
			XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(reg.GetMyAppData() + "userTV.xml");
            XmlNodeList nodeList;
            nodeList = xmlDoc.GetElementsByTagName("Index");
            for (int i = 0; i < nodeList.Count; i++)
            {
                if (_index > Convert.ToInt32(nodeList[i].InnerText))
                {
                    _index = Convert.ToInt32(nodeList[i].InnerText);
                }
            }
        }

        private void LoadListTv()
        {
            LoadListTv(comboBoxCategory.SelectedValue.ToString().ToLower());
        }

        /// <summary>
        /// Maps the lowercased combo text to its stored spelling, with anything unknown treated as
        /// "All", then selects the first row.
        /// </summary>
        private void LoadListTv(string category)
        {
            switch (category)
            {
                case "all": ListStations("All"); break;
                case "business": ListStations("Business"); break;
                case "community access": ListStations("Community Access"); break;
                case "cultural/arts": ListStations("Cultural/Arts"); break;
                case "documentary": ListStations("Documentary"); break;
                case "lifestyle": ListStations("LifeStyle"); break;
                case "kids": ListStations("Kids"); break;
                case "media channel": ListStations("Media Channel"); break;
                case "movies": ListStations("Movies"); break;
                case "music": ListStations("Music"); break;
                case "news": ListStations("News"); break;
                case "politics": ListStations("Politics"); break;
                case "religious": ListStations("Religious"); break;
                case "sports": ListStations("Sports"); break;
                case "travel": ListStations("Travel"); break;
                case "weather": ListStations("Weather"); break;
                case "favorites": ListStations("Favorites"); break;
                case "cable/web tv": ListStations("Cable/Web TV"); break;
                case "general": ListStations("General"); break;
                default: ListStations("All"); break;
            }
            listViewStations.SelectedIndex = 0;
        }

        /// <summary>
        /// Rebuilds the list from the stock file first and the user file second, filtering by the
        /// category selected in comboBoxCategory.
        /// </summary>
        public void ListStations(string category)
        {
            listViewStations.Items.Clear();
            _indexView.Clear();

            ShowSearchStation(reg.GetMyAppData() + "stationTV.xml", comboBoxCategory.SelectedValue.ToString());
            ShowSearchStation(reg.GetMyAppData() + "userTV.xml", comboBoxCategory.SelectedValue.ToString());
        }

        /// <summary>
        /// Setting SelectedIndex raises the category SelectionChanged handler, so the station list
        /// is already filled once here.
        /// </summary>
        private void LoadComboBox()
        {
            for (int i = 0; i < _categoryList.Count; i++)
            {
                comboBoxCategory.Items.Add(_categoryList[i]);
            }
            comboBoxCategory.SelectedIndex = 0;

            try
            {
                // Each file in the lang folder becomes one language entry, named by its file name
                // without the folder and ".xml"; a missing folder leaves the list empty.
                string[] langs = Directory.GetFiles(reg.GetMyAppData() + "lang", "*.xml");
                foreach (string lang in langs)
                {
                    comboBoxLanguage.Items.Add(lang.Replace(reg.GetMyAppData() + "lang\\", "").Replace(".xml", ""));
                }
            }
            catch (Exception) { };

            // Starts at 1, so the first category is never offered as a choice for a new station.
            for (int i = 1; i < _categoryList.Count; i++)
            {
                comboBoxCategoryAdd.Items.Add(_categoryList[i]);
            }
            comboBoxCategoryAdd.SelectedIndex = 0;
        }

        /// <summary>
        /// Reads every caption by tag name and takes the first match for each. If normal loading
        /// fails, the file is read again as ISO-8859-1 text and parsed from that string; if that
        /// also fails, the document stays empty.
        /// </summary>
        private void LoadLanguage(string language)
        {
			XmlDocument xmlDoc = new XmlDocument();
            XmlNodeList nodeList;

            try
            {
                xmlDoc.Load(reg.GetMyAppData() + "lang/" + language + ".xml");
            }
            catch (Exception)
            {
                try
                {
                    Encoding enc = System.Text.Encoding.GetEncoding("iso-8859-1");
                    xmlDoc.LoadXml(File.ReadAllText(reg.GetMyAppData() + "lang/" + language + ".xml", enc));
                }
                catch (Exception) { };
            }

            nodeList = xmlDoc.GetElementsByTagName("Status1");
            labelStatus.Content = nodeList[0].InnerText; status[0] = nodeList[0].InnerText;

            nodeList = xmlDoc.GetElementsByTagName("Status2");
            status[1] = nodeList[0].InnerText;

            nodeList = xmlDoc.GetElementsByTagName("Status3");
            status[2] = nodeList[0].InnerText;

            nodeList = xmlDoc.GetElementsByTagName("Favorites");
            btnFav.ToolTip = nodeList[0].InnerText;

            nodeList = xmlDoc.GetElementsByTagName("Play");
            btnPlay.ToolTip = nodeList[0].InnerText;

            nodeList = xmlDoc.GetElementsByTagName("Screen");
            btnScreen.ToolTip = nodeList[0].InnerText;

            nodeList = xmlDoc.GetElementsByTagName("Volume");
            sliderVolume.ToolTip = nodeList[0].InnerText;

            nodeList = xmlDoc.GetElementsByTagName("TabStations");
            tabItem1Text.Text = nodeList[0].InnerText;

            nodeList = xmlDoc.GetElementsByTagName("TabSettings");
            tabItem2Text.Text = nodeList[0].InnerText;

            nodeList = xmlDoc.GetElementsByTagName("TabHelp");
            tabItem3Text.Text = nodeList[0].InnerText;

            nodeList = xmlDoc.GetElementsByTagName("LbCategory");
            labelCategory.Content = nodeList[0].InnerText; LbCategory.Content = nodeList[0].InnerText;

            nodeList = xmlDoc.GetElementsByTagName("BtnEdit");
            BtnEdit.Content = nodeList[0].InnerText;

            nodeList = xmlDoc.GetElementsByTagName("LbLanguage");
            labelLanguage.Content = nodeList[0].InnerText;

            nodeList = xmlDoc.GetElementsByTagName("Install");
            checkBoxAutoInstall.Content = nodeList[0].InnerText;

            nodeList = xmlDoc.GetElementsByTagName("BtnUpdateTV");
            btnUpdateList.Content = nodeList[0].InnerText;

            nodeList = xmlDoc.GetElementsByTagName("BtnAdd");
            btnAdd.Content = nodeList[0].InnerText;

            nodeList = xmlDoc.GetElementsByTagName("LbURL");
            lbUrl.Content = nodeList[0].InnerText;

            nodeList = xmlDoc.GetElementsByTagName("LbName");
            lbName.Content = nodeList[0].InnerText;

            nodeList = xmlDoc.GetElementsByTagName("GbAdd");
            groupBoxAdd.Header = nodeList[0].InnerText;

            nodeList = xmlDoc.GetElementsByTagName("BtnSearch");
            btnSearch.Content = nodeList[0].InnerText;

            nodeList = xmlDoc.GetElementsByTagName("ReadHelp");
            lbHelp.Content = nodeList[0].InnerText;

            nodeList = xmlDoc.GetElementsByTagName("ErrorFill");
            _errorFill = nodeList[0].InnerText;
        }
        #endregion

        #region Player
        /// <summary>
        /// Toggles playback. Stopping detaches both handlers before the runner is reused; starting
        /// attaches them, launches the process, then sends the slider's volume so a new process
        /// matches the slider.
        /// </summary>
        private void btnPlay_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_playRunner.Running)
            {
                _playRunner.StopProcess();

                _playRunner.OutputReceived -= _playRunner_OutputReceived;
                _playRunner.ProcessCompleted -= _playRunner_ProcessCompleted;
                btnPlay.Source = new PngBitmapDecoder(new Uri(@"pack://application:,,,/PlayBOX - TV Player;component/Images/start.png"), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default).Frames[0];
                labelStatus.Content = status[2];
            }
            else {
                _playRunner.KeepProcessAlive = false;
                _playRunner.OutputReceived += _playRunner_OutputReceived;
                _playRunner.ProcessCompleted += _playRunner_ProcessCompleted;

                _playRunner.RunProcess(GetPlayInfo());
                _playRunner.SendCommand("set_property volume " + sliderVolume.Value);
                btnPlay.Source = new PngBitmapDecoder(new Uri(@"pack://application:,,,/PlayBOX - TV Player;component/Images/stop.png"), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default).Frames[0];
                labelStatus.Content = status[1];
            }

        }

        /// <summary>
        /// Double quotes are removed from the URL and the result is wrapped in quotes, so a URL
        /// with spaces stays one argument.
        /// </summary>
        private PlayInfo GetPlayInfo()
        {
            string path = reg.GetMyAppData() + default_path;
            string args = default_args_play;
            return new PlayInfo(path,args," \""+_fileurl.Replace("\"", "")+"\"", tvdisplay.Handle.ToInt32());
        }

        /// <summary>
        /// Runs when the process ends. If a station change was pending, it simulates a left-button
        /// release on btnPlay, which starts playback again with the newly selected URL, then clears
        /// the flag.
        /// </summary>
        void _playRunner_ProcessCompleted()
        {
            labelStatus.Content = status[2];
            btnPlay.Source = new PngBitmapDecoder(new Uri(@"pack://application:,,,/PlayBOX - TV Player;component/Images/start.png"), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default).Frames[0];
            _playRunner.StopProcess();
            if( _needRestart ){
                btnPlay.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left){ RoutedEvent = Mouse.MouseUpEvent, Source = this });
                _needRestart = false;
            }
        }

        /// <summary>
        /// Scans each output line from the player, ignoring case. "starting playback" switches the
        /// status to the playing text plus the selected station's name; "exiting..." resets the
        /// button and replaces the runner with a fresh one.
        /// </summary>
        void _playRunner_OutputReceived(string obj)
        {
			Console.WriteLine(obj);
            if (obj != null)
            {
               
                if (obj.ToLower().Contains("starting playback"))
                {
                    labelStatus.Content = status[0] + listViewStations.SelectedValue.ToString();
                }

                if (obj.ToLower().Contains("exiting..."))
                {
                    labelStatus.Content = status[2];
                    btnPlay.Source = new PngBitmapDecoder(new Uri(@"pack://application:,,,/PlayBOX - TV Player;component/Images/start.png"), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default).Frames[0];
                    _playRunner = new PlayerRunner();
                }
            }
        }      
        #endregion

        #region Screen
        /// <summary>
        /// Full screen only while playing: the window loses its border, maximizes, hides the tabs
        /// and lets the player area fill it.
        /// </summary>
        private void btnScreen_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_playRunner.Running)
            {
                this.WindowStyle = WindowStyle.None;
                this.WindowState = WindowState.Maximized;
                tabControl1.Visibility = Visibility.Hidden;
                GridPlayer.Margin = new Thickness(0, 0, 0, 0);
                windowsFormsHost1.Margin = new Thickness(0, 0, 0, 0);
            }

        }

        /// <summary>
        /// Escape restores the border, the tabs and the player area's normal margins, with the tab
        /// panel taking 295 units on the left.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.ToString() == "Escape")
            {
                this.WindowStyle = WindowStyle.SingleBorderWindow;
                this.WindowState = WindowState.Normal;
                tabControl1.Visibility = Visibility.Visible;
                GridPlayer.Margin = new Thickness(295, 5, 5, 5);
                windowsFormsHost1.Margin = new Thickness(0, 0, 5, 51);
            }
        }
        #endregion

        #region [Combolist]
        private void comboBoxCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LoadListTv();
        }

        private void comboBoxLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LoadLanguage(comboBoxLanguage.SelectedValue.ToString().ToLower());
        }
        #endregion
                        
        #region Show Stations
        /// <summary>
        /// Double-click plays the row. If a stream is already running, it is told to quit and
        /// _needRestart makes the completion handler start the new one; otherwise the play handler
        /// is triggered directly.
        /// </summary>
        private void listViewStations_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (listViewStations.SelectedIndex < 0) return;
            GetStationInfo(_indexView[listViewStations.SelectedIndex]);

            if (_playRunner.Running) {
                _playRunner.SendCommand("quit");
                _needRestart = true;
            } else
                btnPlay.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left){ RoutedEvent = Mouse.MouseUpEvent, Source = this });
        }

        /// <summary>
        /// Looks the index up in userTV.xml first; a station found there is read from that file,
        /// any other from stationTV.xml. Only the URL is kept, in _fileurl.
        /// </summary>
        private void GetStationInfo(string index)
        {

            string _nameStation = string.Empty;
            string _categoryStation = string.Empty;

            string _urlStation = string.Empty;
            selectedIndex = Convert.ToInt32(index);

			XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(reg.GetMyAppData() + "userTV.xml");

            if (xmlDoc.SelectSingleNode("TV/Channel[Index = '" + selectedIndex.ToString() + "']") == null)
            {
                GetOtherInfo(reg.GetMyAppData() + "stationTV.xml", out _nameStation, out _categoryStation, out _urlStation);
            }
            else {
                GetOtherInfo(reg.GetMyAppData() + "userTV.xml", out _nameStation, out _categoryStation, out _urlStation);
            }
            _fileurl = _urlStation;
        }

        /// <summary>
        /// Same rebuild as ListStations, run again so the current search text takes effect.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            listViewStations.Items.Clear();
            _indexView.Clear();
            ShowSearchStation(reg.GetMyAppData() + "stationTV.xml", comboBoxCategory.SelectedValue.ToString());
            ShowSearchStation(reg.GetMyAppData() + "userTV.xml", comboBoxCategory.SelectedValue.ToString());

        }

        /// <summary>
        /// Lists channels whose Name contains the search text, ignoring case; an empty search text
        /// matches every name. A row is added when the Index element is reached, so each Channel
        /// must have Name before Index, as AddTvStation writes them.
        /// </summary>
        private void ShowSearchStation(string xmlName, string category)
        {
            XPathDocument doc = new XPathDocument(xmlName);
            XPathNavigator navigator = doc.CreateNavigator();
            navigator.MoveToRoot();
            navigator.MoveToFirstChild();

            string tempName = string.Empty;
            string tempIndex = string.Empty;

            if (category == "All")
            {
                do
                {
                    // The query starts with "//", so it searches the whole document no matter
                    // where the navigator stands.
                    XPathNodeIterator items = navigator.Select("//Channel/*");
                    while (items.MoveNext())
                    {
                        switch (items.Current.Name)
                        {
                            case "Name":
                                tempName = items.Current.Value;
                                break;
                            case "Index":
                                tempIndex = items.Current.Value;
                                if (tempName.ToLower().Contains(textBoxSearch.Text.ToLower()))
                                {
                                    listViewStations.Items.Add(tempName);
                                    _indexView.Add(tempIndex);
                                }
                                break;
                        }
                    }
                } while (navigator.MoveToNext());
            }
            else {
                do
                {
                    // The category is placed inside single quotes in the XPath, and matching
                    // against the Category element is exact and case-sensitive.
                    XPathNodeIterator items = navigator.Select("//Channel[Category='" + category + "']/*");
                    while (items.MoveNext())
                    {
                        switch (items.Current.Name)
                        {
                            case "Name":
                                tempName = items.Current.Value;
                                break;
                            case "Index":
                                tempIndex = items.Current.Value;
                                if (tempName.ToLower().Contains(textBoxSearch.Text.ToLower()))
                                {
                                    listViewStations.Items.Add(tempName);
                                    _indexView.Add(tempIndex);
                                }
                                break;
                        }
                    }
                } while (navigator.MoveToNext());
            }
        }
        #endregion

        #region [Favorites]
        /// <summary>
        /// Moves the selected station into the Favorites category. It is read from whichever file
        /// holds it, removed there, and written to userTV.xml with the same Index, so a stock
        /// station keeps its positive index after the move.
        /// </summary>
        private void btnFav_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            string _nameStation = string.Empty;
            string _categoryStation = string.Empty;
            string _urlStation = string.Empty;
            string _indexStation = string.Empty;

            if (listViewStations.SelectedIndex < 0) return;
            _indexStation = _indexView[listViewStations.SelectedIndex];

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(reg.GetMyAppData() + "userTV.xml");

            if (xmlDoc.SelectSingleNode("TV/Channel[Index = '" + _indexStation + "']") == null)
            {
                GetOtherInfo(reg.GetMyAppData() + "stationTV.xml", out _nameStation, out _categoryStation, out _urlStation);

                RemoveElement(reg.GetMyAppData() + "stationTV.xml", _indexStation);

                AddTvStation(_nameStation, "Favorites", _urlStation, _indexStation);

            }
            else {
                GetOtherInfo(reg.GetMyAppData() + "userTV.xml", out _nameStation, out _categoryStation, out _urlStation);

                RemoveElement(reg.GetMyAppData() + "userTV.xml", _indexStation);

                AddTvStation(_nameStation, "Favorites", _urlStation, _indexStation);
            }

            LoadListTv();
        }
        #endregion

        #region [GetOtherInfo]
        /// <summary>
        /// Reads URL, Category and Name of the row currently selected in listViewStations, not of
        /// an index given by the caller, so callers must not change the selection first. Outputs
        /// stay empty if no channel matches.
        /// </summary>
        private void GetOtherInfo(string xmlName, out string _nameStation, out string _categoryStation, out string _urlStation)
        {
            _urlStation = _categoryStation = _nameStation = string.Empty;

            XPathDocument doc = new XPathDocument(xmlName);
            XPathNavigator navigator = doc.CreateNavigator();
            navigator.MoveToRoot();
            navigator.MoveToFirstChild();

            do
            {
                XPathNodeIterator items = navigator.Select("//Channel[Index='" + _indexView[listViewStations.SelectedIndex] + "']/*");
                while (items.MoveNext())
                {
                    switch (items.Current.Name)
                    {
                        case "URL":
                            _urlStation = items.Current.Value;
                            break;
                        case "Category":
                            _categoryStation = items.Current.Value;
                            break;
                        case "Name":
                            _nameStation = items.Current.Value;
                            break;
                    }
                }
            } while (navigator.MoveToNext());
        }
        #endregion

        #region [Add/Remove from XML]
        /// <summary>
        /// A new station needs both a name and a URL; it gets the index one below _index, and
        /// _index is lowered to match. With _index at -3 the new station gets -4.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (textBoxNameAdd.Text.Length > 0 && textBoxURLAdd.Text.Length > 0)
            {
                string _nameStation = textBoxNameAdd.Text;
                string _categoryStation = comboBoxCategoryAdd.SelectedValue.ToString();
                string _urlStation = textBoxURLAdd.Text;
                int _indexStation = _index - 1; _index--;

                AddTvStation(_nameStation, _categoryStation, _urlStation, _indexStation.ToString());
            }
            else
            {
                MessageBox.Show(_errorFill, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Runs in both branches, so the list refreshes even after the error message.
            ListStations(comboBoxCategory.SelectedValue.ToString());
        }

        /// <summary>
        /// Appends a Channel under the root of userTV.xml with children in the order Name,
        /// Category, URL, Index, then saves the file at once.
        /// </summary>
        private void AddTvStation(string _name, string _category, string _url, string _indexStation)
        { 
			XmlDocument xmlDoc = new XmlDocument(); 
            xmlDoc.Load(reg.GetMyAppData() + "userTV.xml"); 
 
            XmlNode channel = xmlDoc.CreateElement("Channel");  
            XmlNode name = xmlDoc.CreateElement("Name"); 
            name.InnerText = _name; 
            XmlNode url = xmlDoc.CreateElement("URL"); 
            url.InnerText = _url; 
            XmlNode category = xmlDoc.CreateElement("Category"); 
            category.InnerText = _category; 
            XmlNode index = xmlDoc.CreateElement("Index"); 
            index.InnerText = _indexStation; 
            channel.AppendChild(name); 
            channel.AppendChild(category); 
            channel.AppendChild(url); 
            channel.AppendChild(index); 
  
            xmlDoc.DocumentElement.AppendChild(channel); 
            xmlDoc.Save(reg.GetMyAppData() + "userTV.xml"); 
        } 

        #endregion
          
        /// <summary>
        /// Resolving the URL on every selection change means the play button always plays the
        /// highlighted row.
        /// </summary>
        private void listViewStations_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listViewStations.SelectedIndex >= 0)
            {
                GetStationInfo(_indexView[listViewStations.SelectedIndex]);
            }

        }

        #region [Slider]
        /// <summary>
        /// Sends the slider value as a volume command on each change; the play handler also sends
        /// it right after launch.
        /// </summary>
        private void sliderVolume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            _playRunner.SendCommand("set_property volume " + sliderVolume.Value);
        }
        #endregion

        #region [Download list with TVs]
        /// <summary>
        /// After the download dialog closes, any user station with a positive Index came from the
        /// stock list through favorites, so its copy is removed from stationTV.xml to avoid listing
        /// it twice.
        /// </summary>
        private void btnUpdateList_Click(object sender, RoutedEventArgs e)
        {
            DownloadProcess dlForm = new DownloadProcess();
            dlForm.ShowDialog();

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(reg.GetMyAppData() + "userTV.xml");
            XmlNodeList nodeList;
            nodeList = xmlDoc.GetElementsByTagName("Index");
            for (int i = 0; i < nodeList.Count; i++)
            {
                if (Convert.ToInt32(nodeList[i].InnerText) > 0)
                {
                    RemoveElement(reg.GetMyAppData() + "stationTV.xml", nodeList[i].InnerText);
                }
            }
            ListStations(comboBoxCategory.SelectedValue.ToString());
        }

        /// <summary>
        /// Removes the Channel under the TV root with the given Index and saves only if one was
        /// found, so an unknown index leaves the file untouched.
        /// </summary>
        private void RemoveElement(string xmlName, string index)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(xmlName);
            XmlNode nodeRemove = xmlDoc.SelectSingleNode("TV/Channel[Index = '" + index + "']");

            if (nodeRemove != null)
            {
				xmlDoc.DocumentElement.RemoveChild(nodeRemove); 
                xmlDoc.Save(xmlName); 
            }
        }
        #endregion
        
        #region [Close Form]
        /// <summary>
        /// Stops any running player before saving the language and auto-install choices.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            if (_playRunner.Running)
            {
                _playRunner.StopProcess();
                _playRunner = null;
            }
            SaveSettings();
        }
        #endregion

        #region [Settings]
        private void SaveSettings()
        {
            reg.Write("Language", comboBoxLanguage.SelectedValue.ToString());
            reg.Write("AutoInstall", checkBoxAutoInstall.IsChecked);
        }

        /// <summary>
        /// Language defaults to "english" and auto-install to true when the registry has no value.
        /// The language item whose text matches is selected, which also reloads the captions
        /// through the SelectionChanged handler. Then an updater process is started with the
        /// auto-install flag in lowercase.
        /// </summary>
        private void LoadSettings()
        {
            string lang = reg.Read("Language") != null ? reg.Read("Language").ToString() : "english";
            for (int i = 0; i < comboBoxLanguage.Items.Count; i++)
            { 
                if (comboBoxLanguage.Items.GetItemAt(i).ToString() == lang)
                {
                    comboBoxLanguage.SelectedIndex = i;
                }
            }

            checkBoxAutoInstall.IsChecked = Convert.ToBoolean(reg.Read("AutoInstall") != null ? reg.Read("AutoInstall").ToString() : "true");

            Process.Start("UpdateApp.exe", "\"PlayBOX - TV Player\" \"1\" \"3.5.0\" \"stream-home.example\" \"false\" " + checkBoxAutoInstall.IsChecked.ToString().ToLower());
        }
        #endregion

        #region [Home Site]
        /// <summary>
        /// Opens the home page through the shell, and on failure starts iexplore with the same
        /// address.
        /// </summary>
        private void HomeSite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("http://www.stream-home.example");
            }
            catch (Exception)
            {
                Process.Start(new ProcessStartInfo("iexplore", "http://www.stream-home.example"));
            }
        }
        #endregion

        #region [Edit]
        /// <summary>
        /// After the edit dialog closes, the list and _index are reloaded, since the dialog may
        /// have changed the station files.
        /// </summary>
        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            EditStations edit = new EditStations(_categoryList, comboBoxLanguage.SelectedValue.ToString().ToLower());
            edit.ShowDialog();
            LoadListTv();
            LoadIndex();
        }
        #endregion

        #region [Help]
        /// <summary>
        /// English uses help.chm; any other language uses help_ plus the language name, for example
        /// help_german.chm, with a message if opening the file fails.
        /// </summary>
        private void lbHelp_MouseUp(object sender, MouseButtonEventArgs e)
        {
            string language = comboBoxLanguage.SelectedValue.ToString().ToLower();
            if (language == "english")
            {
                try { Process.Start(reg.GetMyAppData() + "help.chm"); }
                catch (Exception) { MessageBox.Show("File not found!", "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
            }
            else
            {
                 try { Process.Start(reg.GetMyAppData() + "help_" + language + ".chm"); }
                catch (Exception) { MessageBox.Show("File not found!", "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
            }
        }

        /// <summary>
        /// Red on hover and blue on leave make the help label look like a link.
        /// </summary>
        private void lbHelp_MouseEnter(object sender, MouseEventArgs e)
        {
            lbHelp.Foreground = System.Windows.Media.Brushes.Red;
        }

        private void lbHelp_MouseLeave(object sender, MouseEventArgs e)
        {
            lbHelp.Foreground = System.Windows.Media.Brushes.Blue;
        }
        #endregion
    }
}
