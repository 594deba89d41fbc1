namespace MiteVel.Utilities.VCUtilities
{
    using System.IO;
    using System.Xml;
    using System.Xml.Schema;

    /// <summary>
    /// Validate an Xml file using an Xsd file.
    /// </summary>
    public class XsdValidation
    {
        private bool m_success = false;

        public bool Result
        {
            get { return this.m_success; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="xmlFile">Xml file to validate against schema.</param>
        /// <param name="xsdFile">Schema to validate against.</param>
        public XsdValidation(string xmlFile, string xsdFile)
        {
            this.XMLReaderValidate(xmlFile, xsdFile);
        }

        /// <summary>
        /// Method to validate xml.
        /// </summary>
        /// <param name="xmlFile">Xml file.</param>
        /// <param name="xsdFile">Schema file.</param>
        private void XMLReaderValidate(string xmlFile, string xsdFile)
        {
            this.m_success = false;
            if (!string.IsNullOrEmpty(xmlFile) && !string.IsNullOrEmpty(xsdFile))
            {
                if (File.Exists(xmlFile) && File.Exists(xsdFile))
                {
                    try
                    {
                        this.m_success = true;
                        // Declare objects used in this method.
                        // "sc" is a schema collection to
                        // store all the validation schemes.
                        XmlSchemaSet sc = new XmlSchemaSet();

                        // Add all the possible validation methods to the schema collection.
                        sc.Add(string.Empty, xsdFile);

                        XmlReaderSettings settings = new XmlReaderSettings();

                        // XML reader settings.
                        settings.ValidationType = ValidationType.Schema;
                        settings.Schemas = sc;
                        settings.ValidationEventHandler += this.ValidationCallBack;

                        // Open the XML file.
                        using (XmlReader xmlReader = XmlReader.Create(xmlFile, settings))
                        {
                            // Read and parse entire document.
                            // Validation will occur during parsing according to the specified settings.
                            while (xmlReader.Read())
                            {
                            }
                        }
                    }
                    catch
                    {
                        this.m_success = false;
                    }
                }
            }
        }

        /// <summary>
        /// Event handler.
        /// </summary>
        /// <param name="sender">Object.</param>
        /// <param name="args">Event arguments.</param>
        private void ValidationCallBack(object sender, ValidationEventArgs args)
        {
            this.m_success = false;
        }
    }
}
