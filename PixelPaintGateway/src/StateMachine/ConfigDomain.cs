/*
 * Owns the gateway's configuration: loads config.txt (JSON) when it is created, or writes one with
 * the defaults when there is none, saves it for the settings window and reloads it to drop unsaved
 * edits. ConfigChanged is set by the settings window when the logon data changed, and the Engine's
 * wait for the controller connection reads and clears it.
 */
using System.IO;
using Newtonsoft.Json;

namespace PixelPaintGateway.StateMachine
{
    class ConfigDomain
    {
        public ConfigDomain()
        {
            LoadConfig();
        }

        public Config Config { get; set; }

        public bool ConfigChanged { get; set; } = false;

        public void LoadConfig()
        {
            if (File.Exists(Path.CFGFILE_PATH))
            {
                Config = JsonConvert.DeserializeObject<Config>(File.ReadAllText(Path.CFGFILE_PATH));
            }
            else
            {
                Config = new Config();
                SaveConfig();
            }
        }

        public void SaveConfig()
        {
            Directory.CreateDirectory(Path.CFG_FOLDER_PATH);
            File.WriteAllText(Path.CFGFILE_PATH, JsonConvert.SerializeObject(Config, Formatting.Indented));
        }
    }
}
