/*
 * Validates an XML file or stream against one XSD by reading it to the end with a
 * schema-validating reader. Results are kept in two static fields instead of being returned.
 * SchemaException holds an error that stopped the read, such as a bad schema, a missing file or
 * malformed XML. ValidationException holds the last problem reported by the event handler. Both
 * fields are reset at the start of each call, so callers must read the properties after Validate
 * and before the next call. If both are null, the document passed. Because the fields are static,
 * calls from several threads share them.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace EVVINOR.Framework.Xml
{
    public class Validation
    {
        static System.Exception schemaexception = null;
        static System.Exception validationexception = null;

        public static void Validate(string xml_file, string xsd_file, string xmlnamespace)
        {
            schemaexception = null;
            validationexception = null;

            System.Xml.XmlReader reader = null;

            System.Xml.XmlReaderSettings setting = new System.Xml.XmlReaderSettings();
            Boolean IsfileToValidate;
            try
            {
                // Adding the schema can throw, for example on an unreadable XSD; that error lands
                // in schemaexception before any XML is read.
                setting.Schemas.Add(xmlnamespace, xsd_file);
                setting.ValidationType = System.Xml.ValidationType.Schema;
                // With a handler attached, validation errors arrive as events instead of being
                // thrown, so reading continues past them.
                setting.ValidationEventHandler += new System.Xml.Schema.ValidationEventHandler(xmlreadersettings_ValidationEventHandler);
                reader = System.Xml.XmlReader.Create(xml_file, setting);
                // Read returns false at the end of the document; the loop exists only to drive
                // validation.
                do
                {
                    IsfileToValidate = reader.Read();
                }
                while (IsfileToValidate);
            }
            catch (System.Xml.XmlException xmlexception)
            {
                schemaexception = xmlexception;
            }
            catch (System.Xml.Schema.XmlSchemaException schemaexceptie)
            {
                schemaexception = schemaexceptie;
            }
            catch (System.Exception exception)
            {
                schemaexception = exception;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }
        static void xmlreadersettings_ValidationEventHandler(object sender, System.Xml.Schema.ValidationEventArgs e)
        {
            // Each event overwrites the previous one, so only the last reported problem is kept.
            validationexception = e.Exception;
        }

        /// <summary>
        /// Same steps as the file overload. Closing the reader leaves the caller's stream open,
        /// because CloseInput keeps its default of false.
        /// </summary>
        public static void Validate(System.IO.Stream xml_file, string xsd_file, string xmlnamespace)
        {
            schemaexception = null;
            validationexception = null;

            System.Xml.XmlReader reader = null;

            System.Xml.XmlReaderSettings setting = new System.Xml.XmlReaderSettings();
            Boolean IsfileToValidate;
            try
            {
                setting.Schemas.Add(xmlnamespace, xsd_file);
                setting.ValidationType = System.Xml.ValidationType.Schema;
                setting.ValidationEventHandler += new System.Xml.Schema.ValidationEventHandler(xmlreadersettings_ValidationEventHandler);
                reader = System.Xml.XmlReader.Create(xml_file, setting);
                do
                {
                    IsfileToValidate = reader.Read();
                }
                while (IsfileToValidate);
            }
            catch (System.Xml.XmlException xmlexception)
            {
                schemaexception = xmlexception;
            }
            catch (System.Xml.Schema.XmlSchemaException schemaexceptie)
            {
                schemaexception = schemaexceptie;
            }
            catch (System.Exception exception)
            {
                schemaexception = exception;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        public static System.Exception SchemaException
        {
            get
            {
                return schemaexception;
            }
        }

        public static System.Exception ValidationException
        {
            get
            {
                return validationexception;
            }
        }
    }
}
