/*
 * Lets the user browse, filter, edit and delete TV stations kept in two XML files in the
 * application data folder: the downloaded stationTV.xml and the user's userTV.xml. Listing reads
 * both files into the list view, while _indexView keeps each row's Index value in parallel.
 * Selecting a row loads its URL and category, taken from the user file when it holds that Index.
 * Saving writes the edited station into the user file under the same Index after removing the old
 * copy, so user edits replace downloaded entries. Removal deletes the Index from both files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO;
using System.Xml.XPath;
using System.Xml;
using Microsoft.Win32;

namespace TVPlayer
{
    /// <summary>
    /// Interaction logic for EditStations.xaml
    /// </summary>
    public partial class EditStations : Window
    {
        /// <summary>
        /// Category names as passed in; element 0 fills only the search combo, so positions in the
        /// edit combo are one lower than in this list.
        /// </summary>
        List<String> _categoryList = new List<String>();
        /// <summary>
        /// Lower-cased name filter, re-read from textBoxName each time a file is listed.
        /// </summary>
        string _searchwhat = string.Empty;
        /// <summary>
        /// Index of the channel shown in the edit fields, parsed in GetOtherInfo; it is -1 until a
        /// row has been selected.
        /// </summary>
        int _selectedIndex = -1;
        /// <summary>
        /// Index values in the same order as the listViewStations rows, so row n's Index is
        /// _indexView[n]; both are cleared and filled together.
        /// </summary>
        List<String> _indexView = new List<string>();
        RegistryTools reg = new RegistryTools();

        public EditStations()
        {
            InitializeComponent();
        }

        public EditStations(List<String> category,string language)
        {
            InitializeComponent();
            _categoryList = category;
            LoadLanguage(language);
        }

        private void LoadLanguage(string language)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                // The second attempt reads the raw text as ISO-8859-1 and parses it as a string,
                // bypassing the encoding detection that Load uses. If that also fails, the
                // document stays empty.
                doc.Load(reg.GetMyAppData()+ "lang/" + language + ".xml");
            }
            catch (Exception) 
            {
                try
                {
                    System.Text.Encoding enc = System.Text.Encoding.GetEncoding("iso-8859-1");
                    doc.LoadXml(File.ReadAllText(reg.GetMyAppData()+ "lang/" + language + ".xml", enc));
                }
                catch (Exception) { }
            }
            // Every tag read below must exist, because Item(0) returns null for a missing tag.
            // Only the first match of each tag is used.
            XmlNodeList node = doc.GetElementsByTagName("WEdit");
            this.Title = node.Item(0).InnerText;
            node = doc.GetElementsByTagName("GbSearch");
            groupBoxQuickSearch.Header = node.Item(0).InnerText;
            node = doc.GetElementsByTagName("LbCategory");
            this.labelCategory.Content = node.Item(0).InnerText;
            // LbCategory and LbName each label two controls.
            this.lbCategory.Content = node.Item(0).InnerText;
            node = doc.GetElementsByTagName("LbURL");
            this.lbURL.Content = node.Item(0).InnerText;
            node = doc.GetElementsByTagName("LbName");
            this.lbName.Content = node.Item(0).InnerText;
            this.labelName.Content = node.Item(0).InnerText;
            node = doc.GetElementsByTagName("BtnSearch");
            this.btnSearch.Content = node.Item(0).InnerText;
            node = doc.GetElementsByTagName("BtnRemove");
            this.btnRemove.Content = node.Item(0).InnerText;
            node = doc.GetElementsByTagName("BtnSave");
            this.btnSave.Content = node.Item(0).InnerText;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadCategory();
            LoadListStations();
        }

        private void LoadListStations()
        {
            ListStations("All");
            listViewStations.SelectedIndex = 0;
        }

        private void LoadCategory()
        {
            for (int i = 0; i < _categoryList.Count; i++)
            {
                comboBoxCategory.Items.Add(_categoryList[i]);
            }
            comboBoxCategory.SelectedIndex = 0;

            // Starts at 1, so the first category is not offered for editing; GetOtherInfo
            // compensates for the resulting offset.
            for (int i = 1; i < _categoryList.Count; i++)
            {
                comboBoxCategoryEdit.Items.Add(_categoryList[i]);
            }
            comboBoxCategoryEdit.SelectedIndex = 0;
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // Matching ignores case, and each case passes the spelling used in the XML Category
            // values; for example, "lifestyle" becomes "LifeStyle". Unrecognised values fall back
            // to listing all stations.
            switch (comboBoxCategory.SelectedValue.ToString().ToLower())
            {
                case "all":
                    ListStations("All");
                    break;
                case "business":
                    ListStations("Business");
                    break;
                case "community access":
                    ListStations("Community Access");
                    break;
                case "cultural/arts":
                    ListStations("Cultural/Arts");
                    break;
                case "documentary":
                    ListStations("Documentary");
                    break;
                case "lifestyle":
                    ListStations("LifeStyle");
                    break;
                case "kids":
                    ListStations("Kids");
                    break;
                case "media channel":
                    ListStations("Media Channel");
                    break;
                case "movies":
                    ListStations("Movies");
                    break;
                case "music":
                    ListStations("Music");
                    break;
                case "news":
                    ListStations("News");
                    break;
                case "politics":
                    ListStations("Politics");
                    break;
                case "religious":
                    ListStations("Religious");
                    break;
                case "sports":
                    ListStations("Sports");
                    break;
                case "travel":
                    ListStations("Travel");
                    break;
                case "weather":
                    ListStations("Weather");
                    break;
                case "favorites":
                    ListStations("Favorites");
                    break;
                case "cable/web tv":
                    ListStations("Cable/Web TV");
                    break;
                case "general":
                    ListStations("General");
                    break;
                default:
                    ListStations("All");
                    break;

            }
            // Selecting row 0 raises SelectionChanged, which fills the edit fields.
            listViewStations.SelectedIndex = 0;
        }

        public void ListStations(string category)
        {
            listViewStations.Items.Clear();
            _indexView.Clear();
            // Downloaded stations are listed first and user stations are appended after them.
            ListStationFromXml(reg.GetMyAppData()+ "stationTV.xml",category);
            ListStationFromXml(reg.GetMyAppData()+ "userTV.xml", category);
        }

        private void ListStationFromXml(string xmlName, string category)
        {
            _searchwhat = textBoxName.Text.ToLower();
            XPathDocument xmlDocument = new XPathDocument(xmlName);
            XPathNavigator nav = xmlDocument.CreateNavigator();
            nav.MoveToRoot();
            nav.MoveToFirstChild();
            string name = string.Empty;
            string index = string.Empty;
            // The "//" queries search the whole document whatever node the navigator is on.
            if (category == "All")
            {
                do
                {
                    XPathNodeIterator it = nav.Select("//Channel/*");
                    // Children of each Channel come in document order. A Name is remembered, and
                    // the row is added when the following Index arrives, so Name must precede
                    // Index. Example: Name "News 24" then Index "7" with the filter "news" adds
                    // the row "News 24" and the index "7".
                    while (it.MoveNext())
                    {
                        switch (it.Current.Name)
                        {
                            case "Name":
                                name = it.Current.Value;
                                break;
                            case "Index":
                                index = it.Current.Value;
                                if (name.ToLower().Contains(_searchwhat.ToLower()))
                                {
                                    listViewStations.Items.Add(name);
                                    _indexView.Add(index);
                                }
                                break;
                        }

                    }
                }
                while (nav.MoveToNext());
            }
            else
            {
                do
                {
                    // The category is placed into the query as a literal, so it must equal the
                    // Category text exactly.
                    XPathNodeIterator it = nav.Select("//Channel[Category='" + category + "']/*");
                    while (it.MoveNext())
                    {
                        switch (it.Current.Name)
                        {
                            case "Name":
                                name = it.Current.Value;
                                break;
                            case "Index":
                                index = it.Current.Value;
                                if (name.ToLower().Contains(_searchwhat.ToLower()))
                                {
                                    listViewStations.Items.Add(name);
                                    _indexView.Add(index);
                                }
                                break;
                        }

                    }
                }
                while (nav.MoveToNext());
            }
        }

        private void listViewStations_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 while the list is cleared during relisting, and this guard skips
            // that case.
            if (listViewStations.SelectedIndex >= 0)
            {
                textBoxNameEdit.Text = listViewStations.SelectedValue.ToString();
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.Load(reg.GetMyAppData()+ "userTV.xml");
                // If the user file holds a Channel with this row's Index, the details come from
                // there; otherwise they come from the downloaded file.
                if (xmldoc.SelectSingleNode("TV/Channel[Index = '"+_indexView[listViewStations.SelectedIndex]+"']") == null)
                {
                    GetOtherInfo(reg.GetMyAppData()+"stationTV.xml");
                }
                else
                {
                    GetOtherInfo(reg.GetMyAppData()+ "userTV.xml");
                }
            }
        }
        
        
        private void GetOtherInfo(string xmlName)
        {
            XPathDocument xmlDocument = new XPathDocument(xmlName);
            XPathNavigator nav = xmlDocument.CreateNavigator();
            nav.MoveToRoot();
            nav.MoveToFirstChild();
                do
                {
                    XPathNodeIterator it = nav.Select("//Channel[Index='"+_indexView[listViewStations.SelectedIndex]+"']/*");
                    while (it.MoveNext())
                    {
                        switch (it.Current.Name)
                        {
                            case "URL":
                                this.textBoxURL.Text = it.Current.Value;
                                break;
                            case "Category":
                                for (int i = 0; i < _categoryList.Count; i++)
                                {
                                    if (_categoryList[i] == it.Current.Value)
                                    {
                                        // Subtracts one because the edit combo omits
                                        // _categoryList[0]; for example, a category at position 3
                                        // selects edit item 2. A value matching no category leaves
                                        // the previous selection in place.
                                        comboBoxCategoryEdit.SelectedIndex = (i - 1);
                                        break;
                                    }
                                }
                                break;
                                case "Index":
                                // Convert.ToInt32 throws on Index text that is not numeric.
                                _selectedIndex =Convert.ToInt32(it.Current.Value);
                                break;
                                
                        }
                    }
                }
                while (nav.MoveToNext());
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            // The same Index is removed from both files, so a station edited into userTV.xml
            // disappears together with its downloaded original.
            RemoveElement(reg.GetMyAppData() + "stationTV.xml", _selectedIndex.ToString());
            RemoveElement(reg.GetMyAppData() + "userTV.xml", _selectedIndex.ToString());
            // Relisting passes the combo's value as shown, without the case mapping that btnSearch
            // applies.
            ListStations(comboBoxCategory.SelectedValue.ToString());
            listViewStations.SelectedIndex = 0;
        }

        private void RemoveElement(string xmlName,string elementIndex)
        {

            XmlDocument doc = new XmlDocument();
            doc.Load(xmlName);
            // Only Channel elements directly under the root TV can match, and only the first match
            // is removed. The file is rewritten only when a match is found.
            XmlNode node = doc.SelectSingleNode("TV/Channel[Index = '"+elementIndex+"']");
            if (node != null)
            {
                doc.DocumentElement.RemoveChild(node);
                doc.Save(xmlName);
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (listViewStations.SelectedIndex < 0) return;
            string name = string.Empty;  
            string category = string.Empty;   
            string url = string.Empty;
            string index = string.Empty;

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.Load(reg.GetMyAppData() + "userTV.xml");
            // The check uses _selectedIndex from GetOtherInfo, while the removal below uses the
            // Index stored for the selected row; both come from the same selected station.
            if (xmldoc.SelectSingleNode("TV/Channel[Index = '" + _selectedIndex.ToString() + "']") == null)
            {
                name = textBoxNameEdit.Text;
                category = comboBoxCategoryEdit.SelectedValue.ToString();
                url = this.textBoxURL.Text;
                index = _indexView[listViewStations.SelectedIndex];
                
                // A downloaded station edited for the first time is taken out of stationTV.xml and
                // re-added to userTV.xml with the same Index.
                RemoveElement(reg.GetMyAppData() + "stationTV.xml", index);
                AddStationTV(name, category, url, index);
            }
            else
            {
                name = textBoxNameEdit.Text;
                category = comboBoxCategoryEdit.SelectedValue.ToString();
                url = this.textBoxURL.Text;
                index = _indexView[listViewStations.SelectedIndex];
                
                // A station already in the user file is replaced by removing it and then adding it
                // again. This moves it to the end of the file and keeps a single copy of that
                // Index.
                RemoveElement(reg.GetMyAppData() + "userTV.xml", index);
                AddStationTV(name, category, url, index);
            }
            ListStations(comboBoxCategory.SelectedValue.ToString());
        }

        /// <summary>
        /// Reloads userTV.xml from disk, so the removal that RemoveElement has just saved is
        /// included before the new Channel is appended.
        /// </summary>
        private void AddStationTV(string _name, string _category, string _url,string _index)
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.Load(reg.GetMyAppData() + "userTV.xml");
            XmlNode node = xmldoc.CreateElement("Channel");
            
            XmlNode name = xmldoc.CreateElement("Name");
            name.InnerText = _name;
            
            XmlNode url = xmldoc.CreateElement("URL");
            url.InnerText = _url;

            XmlNode category = xmldoc.CreateElement("Category");
            category.InnerText = _category;

            XmlNode index = xmldoc.CreateElement("Index");
            index.InnerText = _index;
            
            // Name is appended before Index, which the listing code relies on to pair them.
            node.AppendChild(name);
            node.AppendChild(category);
            node.AppendChild(url);
            node.AppendChild(index);
            
            xmldoc.DocumentElement.AppendChild(node);
            xmldoc.Save(reg.GetMyAppData() + "userTV.xml");
        }
    }
}
