/*
 * Runs one Wi-Fi scan at a time and reports the network names it finds. GetWifiNetworks registers
 * this receiver for the scan-results broadcast and starts a scan. OnReceive unregisters, copies
 * each result's SSID into WiFiNetworks, releases the WifiManager and raises OnWifiNetworksFound.
 * The wifi field links the two calls, and Dispose clears it along with the event and the list.
 */
using Android.App;
using Android.Net.Wifi;
using Android.Content;
using System;
using Android.Util;
using System.Collections.Generic;

namespace BravaTra.Droid.Net
{

    public class WifiSniffer : BroadcastReceiver
    {
        public List<string> WiFiNetworks;
        public event EventHandler OnWifiNetworksFound;
        /// <summary>
        /// Kept per instance; a non-null value means this receiver is already registered for a
        /// scan.
        /// </summary>
        private WifiManager wifi;

        public WifiSniffer() : base()
        {
        }

        public void GetWifiNetworks()
        {
            
            // While a scan is pending, further calls only start another scan and do not register
            // the receiver twice.
            if (wifi == null)
            {
                Application.Context.RegisterReceiver(this, new IntentFilter(WifiManager.ScanResultsAvailableAction));
                wifi = (WifiManager)Application.Context.GetSystemService(global::Android.Content.Context.WifiService);
            }
            wifi.StartScan();
        }

        public override void OnReceive(Context context, Intent intent)
        {
            Application.Context.UnregisterReceiver(this);
            // A new list is made for each result. Each ScanResult is one access point, so an SSID
            // broadcast by several access points appears more than once.
            WiFiNetworks = new List<string>();

            IList<Android.Net.Wifi.ScanResult> wiFiResults = wifi.ScanResults;

            foreach (var scanResult in wiFiResults)
            {
                WiFiNetworks.Add(scanResult.Ssid);
            }

            if (wifi != null)
            {
                wifi.Dispose();
                // Resetting to null before the event lets the next GetWifiNetworks call, even
                // from a handler, register again.
                wifi = null;
            }
            if (OnWifiNetworksFound != null)
            {
                // The EventArgs are null; handlers read the names from WiFiNetworks.
                OnWifiNetworksFound(this, null);
            }
        }

        public bool WifiEnabled
        {
            get
            {
                // Gets a fresh WifiManager on each read, independent of the wifi field.
                return ((WifiManager)Application.Context.GetSystemService(Context.WifiService)).IsWifiEnabled;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (wifi != null)
            {
                wifi.Dispose();
            }
            wifi = null;
            OnWifiNetworksFound = null;
            WiFiNetworks = null;
            try
            {
                // UnregisterReceiver throws if the receiver is not registered, as it is after
                // OnReceive. The exception is swallowed so that base.Dispose still runs.
                Application.Context.UnregisterReceiver(this);
            }
            catch (Exception)
            {

            }
            base.Dispose(disposing);
        }
    }
}
