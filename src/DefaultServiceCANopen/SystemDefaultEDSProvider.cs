using ArchitectureLayer.Services;
using DD.SysDev.Architecture;

namespace DefaultServiceCANopen
{
    /// <summary>
    /// Synchronous service that returns the absolute path of the drive's EDS file, read from the
    /// EDSProviderConfiguration.xml file kept in the owning device's data folder.
    /// </summary>
    public class SystemDefaultEDSProvider : SynchronousService
    {
        private const string EDS_PROVIDER = "SystemEDSFileProvider";

        private SystemDeviceBrick deviceOwner;

        public SystemDefaultEDSProvider(IServiceOwner serviceOwner)
            : base(EDS_PROVIDER, serviceOwner)
        {
        }

        /// <summary>
        /// The path is resolved twice, first for the configuration file and then for the EDS path
        /// it names, and both are relative to the owner's data folder. The owner must be a
        /// SystemDeviceBrick or the cast throws.
        /// </summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            object[] result = null;

            // Get Device owner of service
            this.deviceOwner = (SystemDeviceBrick)this.owner;
            // Get The path of the Service file used to greab data
            string serviceConfigPath =
                this.kernel.GetFullAbsoluteDataPath(this.deviceOwner, "./EDSProviderConfiguration.xml");
            // XML Reader
            System.Xml.XmlReader reader = Tools.Xml.Reading.CreateXmlReaderFromFile(this.kernel.FilesManager, serviceConfigPath, true, true);
            // Search The balise of service
            reader.ReadToFollowing("EDSProviderServiceConfig");
            // Get the path of the data in Xml File
            string relativeEDSFilePath = reader.GetAttribute("EDSFilePath");
            // Close the xml reader
            reader.Close();
            // Compute path of EDS file
            string edsFilePath = this.kernel.GetFullAbsoluteDataPath(this.deviceOwner, relativeEDSFilePath);

            // A single-element array holding the absolute EDS path.
            result = new object[] { edsFilePath };

            return result;
        }
    }
}
