/*
 * Holds one device's settings as ten strings, each exposed through a plain get/set property, plus
 * a combined display name and a short ToString. The [Serializable] attribute marks it for the
 * runtime's serializers, which store these private fields.
 */
using System;

namespace FensaTro
{
    [Serializable]
    public class DeviceConfig
    {
        /// <summary>
        /// These are the backing fields for the properties below; none has an initial value, so
        /// each is null until set.
        /// </summary>
        String name;
        String id;
        String appPath;
        String appVersion;
        String dialcodePath;
        String dialcodeVersion;
        String bootloaderPath;
        String bootloaderVersion;
        String updateMethod;
        String fileFilter;


        /// <summary>
        /// Leaves every field null; each value then has to be set through its property.
        /// </summary>
        public DeviceConfig()
        {
            //Blank intentonally
        }

        /// <summary>
        /// Arguments are stored in the order given with no checks, so null or empty values are kept
        /// as they are.
        /// </summary>
        public DeviceConfig(String name, String id, String appPath, String appVersion, String dialcodePath, String dialcodeVersion, String bootloaderPath, String bootloaderVersion, String updateMethod, String fileFilter)
        {
            this.name = name;
            this.id = id;
            this.appPath = appPath;
            this.appVersion = appVersion;
            this.dialcodePath = dialcodePath;
            this.dialcodeVersion = dialcodeVersion;
            this.bootloaderPath = bootloaderPath;
            this.bootloaderVersion = bootloaderVersion;
            this.updateMethod = updateMethod;
            this.fileFilter = fileFilter;
        }

        /// <summary>
        /// Joins name and id, e.g. Name "Unit" and Id "7" give "Unit(7)"; a null part adds nothing,
        /// so a null Name gives "(7)".
        /// </summary>
        public string DisplayName
        {
            get { return Name + "(" + Id + ")"; }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                this.name = value;
            }
        }

        public string Id
        {
            get
            {
                return id;
            }
            set
            {
                this.id = value;
            }
        }

        public string AppPath
        {
            get
            {
                return appPath;
            }
            set
            {
                this.appPath = value;
            }
        }

        /// <summary>
        /// Read by the serial transfer, which sends at most its first 10 characters with the
        /// start-image command.
        /// </summary>
        public string AppVersion
        {
            get
            {
                return appVersion;
            }
            set
            {
                this.appVersion = value;
            }
        }

        public string DialcodePath
        {
            get
            {
                return dialcodePath;
            }
            set
            {
                this.dialcodePath = value;
            }
        }

        public string DialcodeVersion
        {
            get
            {
                return dialcodeVersion;
            }
            set
            {
                this.dialcodeVersion = value;
            }
        }

        public string BootloaderPath
        {
            get
            {
                return bootloaderPath;
            }
            set
            {
                this.bootloaderPath = value;
            }
        }

        public string BootloaderVersion
        {
            get
            {
                return bootloaderVersion;
            }
            set
            {
                this.bootloaderVersion = value;
            }
        }

        public string UpdateMethod
        {
            get
            {
                return updateMethod;
            }
            set
            {
                this.updateMethod = value;
            }
        }

        public string FileFilter
        {
            get
            {
                return fileFilter;
            }
            set
            {
                this.fileFilter = value;
            }
        }

        /// <summary>
        /// Reports only the name with a "Name=" prefix, e.g. "Name=Unit"; the id appears only in
        /// DisplayName.
        /// </summary>
        public override string ToString()
        {
            return "Name=" + this.name;
        }
    }
}
