/*
 * Holds one hub command as a device id, command name and argument, or as a ready path that
 * ToString prefers; otherwise "12", "setLevel", "50" renders as 12/setLevel/50, and a null
 * argument leaves the part after the last slash empty.
 */
namespace SOLNOTEC.Devices {

    public class HubitatCommand {
        string _deviceId;
        string _command;
        string _argument;
        string _path;
        public HubitatCommand() {}

        public string deviceId {
            get => _deviceId;
            set => _deviceId = value;
        }

        public string command {
            get => _command;
            set => _command =  value;
        }

        public string argument {
            get =>  _argument;
            set =>  _argument = value;
        }

        public string path {
            get =>  _path;
            set =>  _path = value;
        }

        public override string ToString() {
            return path ?? $"{deviceId}/{command}/{argument}";
        }
    }
}
