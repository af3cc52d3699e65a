/*
 * Downloads a station list in the background as soon as the window is constructed, shows its
 * progress in a progress bar, and on completion swaps the finished file in for the current list
 * before closing. The progress and completion handlers are attached before the download starts, so
 * no event can arrive unhandled.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Net;
using System.IO;
using System.Windows.Threading;
using System.Xml.XPath;
using TVPlayer;
using Microsoft.Win32;

namespace TVPlayer
{
	/// <summary>
	/// Interaction logic for DownloadProcess.xaml
	/// </summary>
	public partial class DownloadProcess : Window
	{
	    WebClient		webClient=new WebClient();

	    /*Notes:
	     * You cannot WebClient client at the same time.
     	* For this reason, for each instance a WebClient
     	* must be created */

	    public DownloadProcess()
		{
			InitializeComponent();
            try
            {

                WebClient webClient = new WebClient();
                webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(_webClient_DownloadFileCompleted);
               
                 
                webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(this._webClient_DownloadProgressChanged);

                // The transfer writes to a ".part" name, so an unfinished download never
                // overwrites the list in use. Only errors raised while starting the request reach
                // the catch below; transfer failures arrive later through e.Error.
                webClient.DownloadFileAsync(new Uri(@"http://stations.example/update/stationTV.xml"), new RegistryTools().GetMyAppData() + "stationTV.xml.part");
            }
            catch (Exception)
            {
                MessageBox.Show("Application cannot to connect to the server. Please try again later.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
		}

	    void _webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
	    {
            progressDownload.Value = e.ProgressPercentage;
	    }

	    void _webClient_DownloadFileCompleted(object sender,System.ComponentModel.AsyncCompletedEventArgs e)
	    {
             // The list in use is replaced only by a complete download.
             string list = new RegistryTools().GetMyAppData() + "stationTV.xml";
             if (e.Error == null)
             {
                 // File.Move fails when the target exists, and File.Delete is silent when it
                 // doesn't, so deleting first lets the rename succeed in both cases.
                 File.Delete(list);
                 File.Move(list + ".part", list);
             }
             else
                 MessageBox.Show("Application cannot to connect to the server. Please try again later.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
             // The window closes after both success and failure.
             this.Close();
	    }

       
    }
}
