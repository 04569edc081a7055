using Newtonsoft.Json;
using SharedGenericComponents;
using System;
using System.Collections.Generic;
using System.Net;
using System.Timers;
using System.Windows.Forms;

namespace SpecificComponents
{
    /**
     * 
     * Laedt bei neustart die aktuellen Tipps von der Webseite von Lichtknarre
     * Wenn ein neues Release online geht hiesst die Datei dann "tip"+.Replace(".","_")+.txt
     * Inhalt der Datei ine String Array json
     * etwa so: ["tipp1", "tipp2", "tipp3"]
     * 
     * 
     */
    class TipOfTheDay
    {
        /// <summary>
        /// Lazily created single instance. Every construction starts its own download and, on
        /// success, its own tip timer.
        /// </summary>
        private static TipOfTheDay instance;
        private static int instanceCreateCount = 0;
        public static TipOfTheDay getInstance()
        {
            if (instance == null)
            {
                instance = new TipOfTheDay();
            }
            return instance;
        }

        public delegate void DelegateTipText(string tip);
        public event DelegateTipText onChangeTip;

        public List<string> tips = new List<string>();

        public TipOfTheDay()
        {
            loadTipofTheDays();
        }

        /// <summary>
        /// Loads the tip list asynchronously when the instance is created. On cancellation, a
        /// download error or invalid JSON the list stays empty and no cycle starts.
        /// </summary>
        private void loadTipofTheDays()
        {
            WebClient client = new WebClient();
            client.Headers.Add("user-agent", "Lichtknarre-Client");

            client.DownloadStringCompleted += (object sender, DownloadStringCompletedEventArgs e) =>
            {
                bool onError = e.Cancelled || e.Error != null;

                if (onError == false)
                {
                    string result = e.Result;

                    try
                    {
                        // Only text that looks like a JSON array is parsed. Anything else leaves
                        // tips unchanged, but the cycle still starts.
                        if (result != "" && result.Trim().StartsWith("[") && result.Trim().EndsWith("]"))
                        {
                            tips = JsonConvert.DeserializeObject<List<string>>(result);
                        }
                    } catch (Exception)
                    {
                        return;
                    }

                    startTipOfTheDayCycle();
                }
            };

            // The file name depends on the product version with its dots replaced by underscores,
            // so each release fetches its own tip file.
            // The address is a setting, seeded on the first run, so it can point at another server.
            IniFile settings = IniSettings.getInstance();
            if (!settings.KeyExists("tipOfTheDayUrl", "tipOfTheDay"))
            {
                settings.Write("tipOfTheDayUrl", "https://tips.example/projects/lightgun/", "tipOfTheDay");
            }
            Uri uri = new Uri(settings.Read("tipOfTheDayUrl", "tipOfTheDay") + "tip"+Application.ProductVersion.Replace(".","_")+".txt");
            client.DownloadStringAsync(uri);
        }

        /// <summary>
        /// Shows a tip immediately and then a new random one every 20000 ms, which is 20 s.
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so handlers of onChangeTip
        /// that touch Windows Forms controls must marshal to the UI thread.
        /// </summary>
        private void startTipOfTheDayCycle()
        {
            triggerRandom();
            System.Timers.Timer aTimer = new System.Timers.Timer(20000);

            aTimer.Elapsed += (object source, ElapsedEventArgs e) =>
            {
                triggerRandom();
            };
            aTimer.AutoReset = true;
            aTimer.Enabled = true;
        }

        private void triggerRandom()
        {
            if (tips.Count == 0)
            {
                return;
            }
            // A new Random is created on every call. The upper bound of Next is exclusive, so any
            // index from 0 to tips.Count - 1 can be chosen.
            Random random = new Random();
            int randomIndex = random.Next(0, tips.Count);

            if (onChangeTip != null)
            {
                onChangeTip(tips[randomIndex]);
            }
        }
    }
}
