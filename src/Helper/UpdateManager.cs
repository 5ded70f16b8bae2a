/*
 * Starts the update client executable in the given folder and returns at once without waiting for
 * it; a missing file is only logged, so start-up carries on.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace ZentralAudiometer.Helper
{
    /// <summary>
    /// Startet den TrueUpdate-Client, der nach Updates sucht.
    /// </summary>
    public static class UpdateManager
    {
        public static void initialize(string directory)
        {
            string client = Path.Combine(directory, "TrueUpdateClient.exe");
            if (!File.Exists(client))
            {
                Auxiliary.logprintLine("UpdateManager.initialize: " + client + " not found");
                return;
            }
            Auxiliary.logprintLine("UpdateManager.initialize: start " + client);
            Process.Start(client);
        }
    }
}
