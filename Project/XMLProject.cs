using System.Xml;

namespace Project
{
    /// <summary>
    /// The project file: a plain XML file. Drivers hold named values and devices, devices hold
    /// named values and their memory points per type (CoilStatus, InputStatus, InputRegister,
    /// HoldingRegister); System and SQL hold the program settings.
    /// <code>
    /// &lt;Project&gt;
    ///   &lt;System&gt;&lt;Value Name="AutoUpdate"&gt;True&lt;/Value&gt;&lt;/System&gt;
    ///   &lt;SQL&gt;&lt;Section Name="mysql"&gt;&lt;Value Name="host"&gt;...&lt;/Value&gt;&lt;/Section&gt;&lt;/SQL&gt;
    ///   &lt;Driver Name="MathCurve"&gt;
    ///     &lt;Value Name="DeviceNum"&gt;1&lt;/Value&gt;
    ///     &lt;Device Name="Dev1" Nickname="First"&gt;
    ///       &lt;Value Name="Mode"&gt;Sin&lt;/Value&gt;
    ///       &lt;Memory Type="InputRegister" Number="1"&gt;&lt;Point Index="0" Name="30001" Description="..." /&gt;&lt;/Memory&gt;
    ///     &lt;/Device&gt;
    ///   &lt;/Driver&gt;
    /// &lt;/Project&gt;
    /// </code>
    /// </summary>
    public class XMLProject
    {
        private XmlDocument document = NewDocument();
        private string _projectFilePath = "";
        private string _driverKey = "";
        private string _deviceKey = "";

        /// <summary>Setting it loads the file when it exists; otherwise the project starts empty.</summary>
        public string ProjectFilePath
        {
            get { return _projectFilePath; }
            set
            {
                _projectFilePath = value;
                document = NewDocument();
                if (System.IO.File.Exists(value))
                    document.Load(value);
            }
        }

        public string DriverKey
        {
            get { return _driverKey; }
            set { _driverKey = value; }
        }

        public string DeviceKey
        {
            get { return _deviceKey; }
            set { _deviceKey = value; }
        }

        /// <summary>The number of devices of the current driver.</summary>
        public int DeviceNum
        {
            get
            {
                XmlElement driver = Child(document.DocumentElement, "Driver", _driverKey, false);
                return driver == null ? 0 : driver.SelectNodes("Device").Count;
            }
        }

        public void Save()
        {
            document.Save(_projectFilePath);
        }

        public string GetDriver(string name)
        {
            return GetValue(Child(document.DocumentElement, "Driver", _driverKey, false), name);
        }

        public string GetDevice(string name)
        {
            return GetValue(Device(false), name);
        }

        public void SetDevice(string name, string value)
        {
            SetValue(Device(true), name, value);
        }

        public void SetDevice(string name, int value)
        {
            SetDevice(name, value.ToString());
        }

        /// <summary>The key of the i-th device of the current driver, "" when there is none.</summary>
        public string GetDeviceKey(int index)
        {
            XmlElement driver = Child(document.DocumentElement, "Driver", _driverKey, false);
            XmlNodeList devices = driver == null ? null : driver.SelectNodes("Device");
            if (devices == null || index < 0 || index >= devices.Count)
                return "";
            return ((XmlElement)devices[index]).GetAttribute("Name");
        }

        /// <summary>Adds a device under the current driver and makes it the current device; false when the key exists.</summary>
        public bool DeviceAdd(string deviceKey, string nickname)
        {
            XmlElement driver = Child(document.DocumentElement, "Driver", _driverKey, true);
            if (Child(driver, "Device", deviceKey, false) != null)
                return false;
            XmlElement device = Child(driver, "Device", deviceKey, true);
            device.SetAttribute("Nickname", nickname);
            _deviceKey = deviceKey;
            SetValue(driver, "DeviceNum", DeviceNum.ToString());
            return true;
        }

        public bool DeviceRemove(string driverKey, string deviceKey)
        {
            XmlElement driver = Child(document.DocumentElement, "Driver", driverKey, false);
            XmlElement device = Child(driver, "Device", deviceKey, false);
            if (device == null)
                return false;
            driver.RemoveChild(device);
            SetValue(driver, "DeviceNum", driver.SelectNodes("Device").Count.ToString());
            return true;
        }

        /// <summary>Sets how many memory points of the type the current device has.</summary>
        public void SetDeviceMemoryNumber(string type, int number)
        {
            XmlElement memory = Memory(type);
            memory.SetAttribute("Number", number.ToString());
            foreach (XmlElement point in memory.SelectNodes("Point"))
                if (int.Parse(point.GetAttribute("Index")) >= number)
                    memory.RemoveChild(point);
        }

        public void SetDeviceMemoryName(string type, int index, string name)
        {
            Point(type, index).SetAttribute("Name", name);
        }

        public void SetDeviceMemoryDescription(string type, int index, string description)
        {
            Point(type, index).SetAttribute("Description", description);
        }

        public string GetSystem(string name)
        {
            return GetValue(Child(document.DocumentElement, "System", null, false), name);
        }

        public void SetSystem(string name, string value)
        {
            SetValue(Child(document.DocumentElement, "System", null, true), name, value);
        }

        public string GetSQLValue(string section, string key)
        {
            XmlElement sql = Child(document.DocumentElement, "SQL", null, false);
            return GetValue(Child(sql, "Section", section, false), key);
        }

        public void SetSQLValue(string section, string key, string value)
        {
            XmlElement sql = Child(document.DocumentElement, "SQL", null, true);
            SetValue(Child(sql, "Section", section, true), key, value);
        }

        private static XmlDocument NewDocument()
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("Project"));
            return doc;
        }

        private XmlElement Device(bool create)
        {
            XmlElement driver = Child(document.DocumentElement, "Driver", _driverKey, create);
            return Child(driver, "Device", _deviceKey, create);
        }

        private XmlElement Memory(string type)
        {
            XmlElement device = Device(true);
            XmlElement memory = Child(device, "Memory", type, false, "Type");
            if (memory == null)
            {
                memory = Child(device, "Memory", type, true, "Type");
                memory.SetAttribute("Number", "0");
            }
            return memory;
        }

        private XmlElement Point(string type, int index)
        {
            return Child(Memory(type), "Point", index.ToString(), true, "Index");
        }

        /// <summary>
        /// The child element of that tag whose attribute (Name unless given) has that value, any
        /// one when the value is null; created when asked.
        /// </summary>
        private XmlElement Child(XmlElement parent, string tag, string name, bool create, string attribute = "Name")
        {
            if (parent == null)
                return null;
            foreach (XmlNode node in parent.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element != null && element.Name == tag && (name == null || element.GetAttribute(attribute) == name))
                    return element;
            }
            if (!create)
                return null;
            XmlElement child = document.CreateElement(tag);
            if (name != null)
                child.SetAttribute(attribute, name);
            return (XmlElement)parent.AppendChild(child);
        }

        private string GetValue(XmlElement parent, string name)
        {
            XmlElement value = Child(parent, "Value", name, false);
            return value == null ? "" : value.InnerText;
        }

        private void SetValue(XmlElement parent, string name, string value)
        {
            Child(parent, "Value", name, true).InnerText = value;
        }
    }
}
