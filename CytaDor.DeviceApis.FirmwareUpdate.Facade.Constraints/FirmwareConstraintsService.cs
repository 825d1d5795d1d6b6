/*
 * Builds a downgrade validator from an XML constraints file. LoadConstraints resolves the path,
 * loads the whole document and checks that its root element is named FirmwareVersionConstraints.
 * It then hands the document to a new repository, wrapped in a DowngradeValidator that shares this
 * service's logger.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Constraints
{
    public class FirmwareConstraintsService : IFirmwareConstraintsService
    {
        private const string constraintsXmlFilename = "FwVersionConstraints.xml";
        private const string rootElementName = "FirmwareVersionConstraints";
        private readonly ILogger logger;
        private readonly IFirmwareConstraintsConfiguration configuration;

        public FirmwareConstraintsService(ILogger logger, IFirmwareConstraintsConfiguration configuration)
        {
            this.logger = logger;
            this.configuration = configuration;
        }

        public IDowngradeValidator LoadConstraints()
        {
            string filePath = GetConstraintsFilePath();

            string message = "Loading FwVersionConstraints from " + filePath;
            logger.LogDebug(message);
            // XDocument.Load throws if the file is missing or is not well-formed XML, and nothing
            // here catches it.
            XDocument xDoc = XDocument.Load(filePath);
            XElement root = xDoc.Root;
            // Only the local name is compared, so a namespace on the root element is accepted.
            if (root == null || !root.Name.LocalName.Equals(rootElementName))
            {
                throw new XmlException("Invalid root element in FwVersionConstraints.xml");
            }

            var repository = new FwVersionConstraintsRepository(xDoc);
            return new DowngradeValidator(logger, repository);
        }

        /// <summary>
        /// A non-empty configured filename is used as given; otherwise the file is expected beside
        /// the executing assembly.
        /// </summary>
        private string GetConstraintsFilePath()
        {
            if (!string.IsNullOrEmpty(configuration.FwVersionConstraintsXmlFilename))
            {
                return configuration.FwVersionConstraintsXmlFilename;
            }

            string pathToDll = Assembly.GetExecutingAssembly().Location;
            string pathToDir = Path.GetDirectoryName(pathToDll);
            return Path.Combine(pathToDir, constraintsXmlFilename);
        }
    }
}
