/*
 * Pings the database named by the typed connection string and database name, and only if it
 * answers stores the client and database in MainWindow's static members for the rest of the tool.
 */
using System;
using System.Windows;
using MongoDB.Bson;
using MongoDB.Driver;

namespace Peldenor.ZALVATIA.Datatool
{
    /// <summary>
    /// Connects to the gateway's MongoDB database (defaults: the gateway's DBConnectionString and DBName) and sets
    /// MainWindow.MongoClient, MongoDB and IsDBConnected.
    /// </summary>
    public partial class DBConnectionWin : Window
    {
        public DBConnectionWin()
        {
            InitializeComponent();
        }

        private void BtnConnect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var settings = MongoClientSettings.FromConnectionString(tbUrl.Text.Trim());
                // The driver's default server wait is 30 seconds, so this makes an unreachable
                // server fail the ping within about 5.
                settings.ServerSelectionTimeout = TimeSpan.FromSeconds(5);
                var client = new MongoClient(settings);
                var db = client.GetDatabase(tbDatabase.Text.Trim());
                // MongoClient and GetDatabase don't contact the server, so the ping is what proves
                // the connection before anything is stored.
                db.RunCommand<BsonDocument>(new BsonDocument("ping", 1));
                MainWindow.MongoClient = client;
                MainWindow.MongoDB = db;
                MainWindow.IsDBConnected = true;
                DialogResult = true;
            }
            catch (Exception ex)
            {
                // On failure only the flag is cleared; any earlier MongoClient and MongoDB values
                // remain.
                MainWindow.IsDBConnected = false;
                MessageBox.Show(ex.Message, "Connect", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
