// Stand-in for Unity's SystemInfo: the device's unique identifier. The device here is the save
// folder, so the id is made once and kept in a file there, and a relaunch on it gets the same id.
using System.IO;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "device-id");
                if (!File.Exists(file))
                {
                    File.WriteAllText(file, System.Guid.NewGuid().ToString("N"));
                }
                return File.ReadAllText(file).Trim();
            }
        }
    }
}
